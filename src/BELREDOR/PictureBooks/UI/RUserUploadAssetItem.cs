/*
 * Shows one user-uploaded asset as a touchable icon and loads its thumbnail into the RawImage on
 * this object, either over HTTP or from a local path. Initialize stores the model, adds the
 * owner's delete callback and hooks the trigger's select and long-press callbacks. Selecting
 * passes the model, drop position and texture to the element manager. A long press opens the
 * collect panel, and a click there or on the delete button passes this GameObject to the delete
 * callback.
 */
using LitJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;
using BELREDOR.Misc;
using BELREDOR.PB;
using MEC;
using BELREDOR.Net.Json;
using BELREDOR.Dialogue;
using BELREDOR.Net.Http;

namespace BELREDOR.PictureBooks.UI
{
    public class RUserUploadAssetItem : MonoBehaviour, IIconItem
    {
        [SerializeField]
        public UserUploadModel model;
        UnityAction<GameObject> photosDelete;
        [SerializeField]
        private Asset_Collect asset_Collect;
        [SerializeField]
        private CategoryThreeItemTrigger trigger;

        public Texture Asset_Collect;
        public Color Asset_Collect_Color;
        public void Initialize(UserUploadModel model, ScrollRect scrollRect, UnityAction<GameObject> onPhotosDelete = null)
        {
            gameObject.SetActive(true);
            this.model = model;
            // Uses +=, so every Initialize call adds onPhotosDelete to the handlers already
            // attached; a null argument adds nothing.
            this.photosDelete += onPhotosDelete;
            trigger.Intialize(scrollRect, OnSelected, OnLongPress);
            // Only a thumbnail URL beginning with "http" is fetched over the network; any other
            // value goes to the local loader, and thum_url must not be null because StartsWith is
            // called on it.
            if (model.thum_url.StartsWith("http"))
            {
                HttpHelper.LoadTexture(model.thum_url, (tex) =>
                {
                    GetComponent<RawImage>().texture = tex;
                },
                (err) =>
                    {
                        Debug.LogWarning("图片加载失败！");
                        // A failed download falls back to the default texture, so the icon does
                        // not stay blank.
                        GetComponent<RawImage>().texture = ConstValues.DefaultTexture;
                    });
            }
            else
            {
                Timing.RunCoroutine(LoadImageFormLocal(model.thum_url, GetComponent<RawImage>()));
            }
        }

        public void OnSelected(Vector3 pos, Texture t2d)
        {
            SingletonNotMono<LElementManage>.Instance.AddElement(this.model, pos, t2d);
        }

        public void OnLongPress()
        {
            AssetCollectShowUI();
        }
        public void PhotostHideUI(RawImage image, Text text)
        {
            // Clearing the current panel and re-enabling the trigger lets this icon respond to
            // touches again.
            MiddleManage.Instance.Current_Asset_Collect = null;
            trigger.enabled = true;
        }

        public void OnDeleteClick()
        {
            // The panel is hidden before the delete handlers run, and nothing is invoked when none
            // are attached.
            asset_Collect.HideUI();
            if (photosDelete != null)
            {
                photosDelete(this.gameObject);
            }
        }

        public void DestroyImg()
        {
            GetComponent<RawImage>().texture = null;
        }
        /// <summary>
        /// 加载本地图片
        /// </summary>
        public IEnumerator<float> LoadImageFormLocal(string path, RawImage rawImge)
        {
            WWW www = new WWW(path);
            yield return Timing.WaitUntilDone(www);
            // On error the RawImage is left as it was; on success the color is set to white so the
            // texture shows untinted.
            if (www.isDone && string.IsNullOrEmpty(www.error))
            {
                rawImge.texture = www.texture;
                rawImge.color = Color.white;
            }
        }
        public void AssetCollectShowUI()
        {
            // Clearing OnClick before adding drops any earlier handler, so repeated long presses
            // do not stack the delete callback.
            asset_Collect.OnClick = null;
            asset_Collect.OnClick += Asset_CollectedOnclick;
            asset_Collect.rawImage.texture = Asset_Collect;
            asset_Collect.titleText.text = "点击删除";
            asset_Collect.ShowUI();
        }

        public void Asset_CollectedOnclick()
        {
            if (photosDelete != null)
            {
                photosDelete(this.gameObject);
            }
        }
    }

}
