/*
 * Caches textures by name and hands them to callbacks, loading missing ones over HTTP
 * (LoadResource) or from an asset bundle (LoadResourceABTexture, run as a MEC coroutine). Get and
 * GetABTexture first look the name up through GetResource. A hit invokes SuccessAction at once
 * with the cached texture; a miss starts a load that adds the entry and then calls back. Entries
 * are released one at a time by Clear(name, pageId) when their references run out, in bulk by
 * ClearMemery for zero-count entries, or all together by Clear().
 */
using System;
using System.Collections.Generic;
using MEC;
using BELREDOR.Misc;
using BELREDOR.Net.Http;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace BELREDOR.PB
{
    public class LtextureResourePool : SingletonNotMono<LtextureResourePool>
    {
        protected readonly List<LTextureResource> resourcePool = new List<LTextureResource>();
        /// <summary>
        /// Scratch list used by ClearMemery; it is empty between calls.
        /// </summary>
        List<LTextureResource> dateMemery = new List<LTextureResource>();
        public LtextureResourePool()
        {

        }

        /// <summary>
        /// Linear search by exact name. Null slots seen on the way are removed, but only on a miss,
        /// because a hit returns before the cleanup. Returns null when nothing matches.
        /// </summary>
        LTextureResource GetResource(string name)
        {
            List<LTextureResource> nullSlots = new List<LTextureResource>();
            foreach (var item in resourcePool)
            {
                if (item == null)
                {
                    nullSlots.Add(item);
                }
                else
                {
                    if (item.Name.Equals(name))
                    {
                        return item;
                    }
                }
            }
            foreach (var item in nullSlots)
            {
                resourcePool.Remove(item);
            }
            nullSlots.Clear();
            return null;
        }
        public bool Get(string name, string pageid, LResourceArgs<Texture2D> Parameter)
        {
            // One fixed URL is refused with false, with no load and no callback. Every other name
            // returns true, including ones that later fail URL validation.
            if (name.Equals("http://courseware-cdn.example/init/courseware_default_log.jpg"))
            {
                return false;
            }
            LTextureResource resource = GetResource(name);
            if (resource != null)
            {
                if (Parameter != null && Parameter.SuccessAction != null)
                {
                    Parameter.SuccessAction.Invoke(resource.Data);
                }
            }
            else
            {
                LoadResource(name, pageid, Parameter);
            }
            return true;
        }

        public void GetABTexture(string name, string pageid, LResourceArgs<Texture2D> Parameter)
        {
            // Same lookup as Get, but a miss loads from an asset bundle in a coroutine, so the
            // callback arrives on a later frame.
            LTextureResource resource = GetResource(name);
            if (resource != null)
            {
                if (Parameter != null && Parameter.SuccessAction != null)
                {
                    Parameter.SuccessAction.Invoke(resource.Data);
                }
            }
            else
            {
                Timing.RunCoroutine(LoadResourceABTexture(name, pageid, Parameter));
            }
        }

        public void Clear(string name, string pageId)
        {
            LTextureResource resource = resourcePool.Find((res) =>
            {
                return res.Name.Equals(name);
            });
            if (resource != null)
            {
                // The entry is cleared and dropped only when ClearReference reports no remaining
                // references; UnloadUnusedAssets runs whenever the name was found.
                if (resource.ClearReference() <= 0)
                {
                    resource.Clear();
                    resourcePool.Remove(resource);
                }
                Resources.UnloadUnusedAssets();
            }
        }
        public void Clear()
        {
            foreach (var res in resourcePool)
            {
                if (res != null)
                {
                    res.Clear();
                }
            }
            resourcePool.Clear();
        }
        /// <summary>
        /// Puts the texture into the pool under name: a new entry, or the existing one updated.
        /// </summary>
        public void AddPoolResoure(string name, string pageId, Texture2D lTexture)
        {
            LTextureResource resource = GetResource(name);
            if (resource == null)
            {
                resource = new LTextureResource(name, pageId);
                resource.Data = lTexture;
                resourcePool.Add(resource);
            }
            else
            {
                resource.Data = lTexture;
            }
        }
        public void ClearMemery()
        {
            // Zero-count entries are collected first and removed in a second pass, because
            // removing inside this indexed loop would shift later entries past the index and skip
            // them.
            for (int i = 0; i < resourcePool.Count; i++)
            {
                LTextureResource resource = resourcePool[i];
                if (resource.ReferenceCount == 0)
                {
                    dateMemery.Add(resource);
                }
            }
            for (int i = 0; i < dateMemery.Count; i++)
            {
                LTextureResource resource = dateMemery[i];
                resourcePool.Remove(resource);
                resource.Clear();
            }
            dateMemery.Clear();
        }
        public void LoadResource(string name, string pageid, LResourceArgs<Texture2D> Parameter)
        {
            if (BELREDOR.Net.NetUtil.CheckURLValid(name))
            {
                // On success a non-null texture is cached under the URL and passed to
                // SuccessAction; a null texture adds nothing and calls neither callback.
                BELREDOR.Net.Http.HttpHelper.LoadTexture(name, (Texture2D t2d) =>
                {
                    if (t2d != null)
                    {
                        LTextureResource resource = new LTextureResource(name, pageid, t2d);
                        resourcePool.Add(resource);
                        if (Parameter != null && Parameter.SuccessAction != null)
                        {
                            Parameter.SuccessAction.Invoke(resource.Data);
                        }
                    }
                }, (string error) =>
                {
                    // On failure ErrorAction runs first, then the default texture is cached under
                    // the URL. Later Get calls for it therefore succeed at once with that default
                    // instead of retrying.
                    if (Parameter != null && Parameter.ErrorAction != null)
                    {
                        Parameter.ErrorAction.Invoke(error);
                    }
                    LTextureResource resource = new LTextureResource(name, pageid, ConstValues.DefaultTexture);
                    resourcePool.Add(resource);
                });

            }

            else
            {
                // An invalid URL only reports an error message to ErrorAction; nothing is cached.
                if (Parameter != null && Parameter.ErrorAction != null)
                {
                    Parameter.ErrorAction.Invoke("传入url错误！");
                }
            }
        }
        IEnumerator<float> LoadResourceABTexture(string name, string pageid, LResourceArgs<Texture2D> Parameter)
        {
            string idPart = string.Empty;
            string textureName = string.Empty;
            // The name has the form "id+textureName": "12+bg" gives id 12 and texture "bg", while
            // "12" gives id 12 and no texture name. An id that does not parse as an integer leaves
            // id at 0.
            if (name.Contains("+"))
            {
                string[] parts = name.Split("+".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                idPart = parts[0];
                if (parts.Length > 1)
                {
                    textureName = parts[1];
                }
                else
                {
                    textureName = string.Empty;
                }
            }
            else
            {
                idPart = name;
            }
            int id = 0;
            int.TryParse(idPart, out id);
            yield return Timing.WaitUntilDone(ABHelper.MECLoaaAssetBuncle<Texture2D>(id, (Texture2D[] list) =>
            {
                // Picks the texture whose name matches textureName and falls back to the first one
                // when the name is empty or not found. The entry is cached under the full name,
                // including the "+" part.
                if (list != null && list[0] != null)
                {
                    LTextureResource resource = new LTextureResource(name, pageid);
                    if (string.IsNullOrEmpty(textureName))
                    {
                        resource.Data = list[0];
                    }
                    else
                    {
                        for (int i = 0; i < list.Length; i++)
                        {
                            if (list[i].name.Equals(textureName))
                            {
                                resource.Data = list[i];
                                break;
                            }
                        }

                        if (resource.Data == null)
                        {
                            resource.Data = list[0];
                        }
                    }

                    if (resource.Data != null)
                    {
                        resourcePool.Add(resource);
                        if (Parameter != null && Parameter.SuccessAction != null)
                        {
                            Parameter.SuccessAction.Invoke(resource.Data);
                        }
                    }

                    // The array slots are nulled after use, so this list no longer references the
                    // textures.
                    for (int i = 0; i < list.Length; i++)
                    {
                        list[i] = null;
                    }
                }

            }, (error) =>
            {
                if (Parameter != null && Parameter.ErrorAction != null)
                {
                    Parameter.ErrorAction.Invoke(error.ToString());
                }
            }));
            // After the bundle load finishes, unused assets are unloaded before the coroutine
            // ends.
            yield return Timing.WaitUntilDone(Resources.UnloadUnusedAssets());
        }
    }
}
