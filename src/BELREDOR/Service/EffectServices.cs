/*
 * Keeps the list of effect definitions fetched from the effect-list API and switches effects on
 * and off by id. SetEffect and CloseEffect go from an id string (ids joined by '|') to single ids
 * and then to EffectModel lookups. Type 2 models go to ParticleEffect and type 1 models to
 * SpecialEffectCameraMange; the effect sound is played or stopped, and the active ids are recorded
 * in CoursewareManager.CurrentPageEffect. Lookups need the list loaded first; before then they
 * return null and the call does nothing.
 */
using BELREDOR.Courseware;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.Net.Http;
using System.Collections.Generic;
using UnityEngine.Events;

namespace BELREDOR.Service
{
    public static class EffectServices
    {
        /// <summary>
        /// A missing or empty list starts a load and returns a new empty list at once. The loaded
        /// data later replaces the field with another list, so a reference taken before then stays
        /// empty.
        /// </summary>
        public static List<EffectModel> EffectModels
        {
            get
            {
                if (effectModels == null || effectModels.Count == 0)
                {
                    effectModels = new List<EffectModel>();
                    InitializeEffect((code, msg) =>
                    {
                        UnityEngine.Debug.Log(code + "/" + msg);
                    });
                }
                return effectModels;
            }
        }

        static List<EffectModel> effectModels;

        /// <summary>
        /// Callback codes are 0 when the data is already held or arrives, -2 when the response has
        /// no items, and -1 with the error text when the request fails. Each call made while there
        /// is no data sends its own request.
        /// </summary>
        public static void InitializeEffect(UnityAction<int, string> callback)
        {
            if (effectModels != null && effectModels.Count > 0)
            {
                callback(0, "Initialized");
            }
            else if (effectModels == null || effectModels.Count == 0)
            {
                HttpHelper.SendRequestPageList<EffectModel>(Config.Url(Config.API.effectList),
                    jsonModel =>
                     {
                         if (jsonModel.result != null && jsonModel.result.data != null && jsonModel.result.data.Count > 0)
                         {
                             effectModels = jsonModel.result.data;
                             callback(0, "Initialized");
                         }
                         else callback(-2, "Data is Null");
                     },
                    (string error) =>
                     {
                         callback(-1, error);
                     });
            }
        }

        public static void SetEffect(string effectIds)
        {
            if (!string.IsNullOrEmpty(effectIds))
            {
                string[] ids = effectIds.Split(new char[] { '|' },System.StringSplitOptions.RemoveEmptyEntries);//效果id可以是一库的，所以要支持多个id输入
                for (int i = 0; i < ids.Length; i++)
                {
                    // int.Parse throws on any piece that is not a whole number, for example x in
                    // 3|x, after the effects before it have already been set.
                    SetEffect(int.Parse(ids[i]));
                }
                // Each SetEffect above records only its own id; the page keeps them all, so that
                // closing the page's effects closes every one.
                CoursewareManager.CurrentPageEffect = string.Join("|", ids);
            }
        }
        
        public static void SetEffect(int effectId)
        {
            EffectModel model = GetEffectModel(effectId);
            SetEffect(model);
        }

        /// <summary>
        /// Types other than 1 and 2 still become the active id and play the sound, but show
        /// nothing.
        /// </summary>
        public static void SetEffect(EffectModel model)
        {
            if (model == null) return;
            if (model.type == 2)//现实世界
                Singleton<ParticleEffect>.Instance.SetParticleEffect(model);
            else if (model.type == 1)  //虚幻现界
                Singleton<SpecialEffectCameraMange>.Instance.SetSpecialEffect(model.lens_type);
            // Refresh then writes this single id into CurrentPageEffect, replacing what was there.
            activeEffectID = model.effect_id;
            Refresh();
            if (ConstValues.SoundEnable)
            {
                Singleton<PB.SoundManager>.Instance.PlaySound(PB.SoundType.Effect, model.effect_id, model.sound_url);
            }
        }

        public static int activeEffectID = -1;

        /// <summary>
        /// The page's recorded ids come first; activeEffectID is used only when none are recorded.
        /// </summary>
        public static void CloseEffect()
        {
            if (!string.IsNullOrEmpty(CoursewareManager.CurrentPageEffect))
                CloseEffect(CoursewareManager.CurrentPageEffect);
            else if (activeEffectID != -1)
                CloseEffect(activeEffectID);
        }

        public static void CloseEffect(string effectIds, bool isRefresh = true)
        {
            if (!string.IsNullOrEmpty(effectIds))
            {
                string[] ids = effectIds.Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < ids.Length; i++)
                {
                    // Each close sets activeEffectID to -1 and, with isRefresh, empties
                    // CurrentPageEffect, but the ids were split beforehand, so the remaining ones
                    // still close.
                    CloseEffect(int.Parse(ids[i]),isRefresh);
                }
            }
        }

        public static void CloseEffect(int effectId, bool isRefresh = true)
        {
            EffectModel model = GetEffectModel(effectId);
            CloseEffect(model,isRefresh);
        }

        public static void CloseEffect(EffectModel model, bool isRefresh = true)
        {
            if (model == null) return;
            if (model.type == 2)//现实世界
                Singleton<ParticleEffect>.Instance.CloseParticleEffect(model);
            else if (model.type == 1)  //虚幻现界
                Singleton<SpecialEffectCameraMange>.Instance.StopSpecialEffect(model.lens_type);
            activeEffectID = -1;
            if (isRefresh)
                Refresh();
            if (ConstValues.SoundEnable)
            {
                // Stopping takes only the sound type, while PlaySound also gets the effect id.
                PB.SoundManager.StopSound(PB.SoundType.Effect);
            }
        }

        /// <summary>
        /// Linear search by effect_id. Only a null list starts a load; an empty one does not, and
        /// both cases return null.
        /// </summary>
        public static EffectModel GetEffectModel(int effectId)
        {
            if (effectModels != null)
            {
                for (int i = 0; i < effectModels.Count; i++)
                {
                    if (effectId == effectModels[i].effect_id)
                    {
                        return effectModels[i];
                    }
                }
            }
            else InitializeEffect((int code, string msg) => { });
            return null;
        }

        /// <summary>
        /// -1 means no active effect and maps to an empty string, which CloseEffect() reads as
        /// nothing recorded.
        /// </summary>
        static void Refresh()
        {
            CoursewareManager.CurrentPageEffect = (activeEffectID == -1) ? string.Empty : activeEffectID.ToString();
        }
    }
}
