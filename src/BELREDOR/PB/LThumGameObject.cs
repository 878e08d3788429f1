/*
 * Builds and drives one page thumbnail in the left page list. Creat instantiates the
 * page_icon_item prefab and, when the page has its own icon, requests a narrower copy of it from
 * the texture pool; otherwise the thumbnail shows the live render texture. Show and Hide swap
 * between the render canvas's texture and LpageCtrl's CurrentTexture, toggling the child named
 * RawImage. Clicking a thumbnail either opens the copy/delete menu for the current page or loads
 * the page clicked.
 */
using System.Collections;
using DG.Tweening;
using BELREDOR.Courseware;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PictureBooks.UI;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    public class LThumGameObject
    {
        public Transform parent_transform;
        /// <summary>
        /// 图片文件url
        /// </summary>
        public string page_id, thum_url;
        public GameObject page_thum_gameObect;
        public FilletImage page_thum_rawImage;
        public RectTransform page_thum_rectTransform;

        /// <summary>
        /// Loaded from Resources on the first Creat of this instance and reused after that.
        /// </summary>
        private GameObject prefeb;

        public LThumGameObject(Transform parent)
        {
            parent_transform = parent;
        }

        /// <summary>
        /// Waits one fixed update, then tweens the scroll view to its bottom (normalized position
        /// 0) over 0.3 seconds.
        /// </summary>
        IEnumerator wait(ScrollRect scroll)
        {
            yield return new WaitForFixedUpdate();
            DOTween.To(() => scroll.verticalNormalizedPosition, x => 
                scroll.verticalNormalizedPosition = x, 0, 0.3f).SetEase(Ease.Linear);
        }

        public void Creat(PageModel model)
        {
            if (prefeb == null)
            {
                prefeb = Resources.Load<GameObject>("Prefabs/Left/page_icon_item");
                if (prefeb == null)
                {
                    Debug.LogError("can not find prefeb");
                    return;
                }
            }

            // Instantiated without a parent.
            page_thum_gameObect = Object.Instantiate(prefeb);
            page_thum_rawImage = page_thum_gameObect.GetComponent<FilletImage>();
            page_thum_rectTransform = page_thum_gameObect.GetComponent<RectTransform>();
            page_id = model.page_id;
            // A fixed default icon url is treated like no icon at all.
            if (!string.IsNullOrEmpty(model.icon_url) &&
                !model.icon_url.Equals(
                    "http://media-plat.example/init/courseware_default_log.jpg"))
            {
                // The resize parameter asks the server for an image 128 pixels wide.
                thum_url = model.icon_url + "?x-oss-process=image/resize,w_" + 128;
                if (!string.IsNullOrEmpty(thum_url))
                {
                    // When Get returns false, the live render texture is shown instead; the load
                    // callback skips a thumbnail whose image is gone.
                    if (!SingletonNotMono<LtextureResourePool>.Instance.Get(
                        thum_url,
                        page_id, new LResourceArgs<Texture2D>((Texture2D t2d) =>
                        {
                            if (page_thum_rawImage != null)
                            {
                                page_thum_rawImage.texture = t2d;
                            }
                        }, (string error) =>
                        {
                            Debug.Log("缩略图下载失败: " + model.page_id + " Error ：" + error +
                                      "  " + thum_url);
                        })))
                    {
                        Show();
                    }
                }
            }
            else
            {
                Show();
            }

            // Runs after Show, so the RawImage child ends hidden whichever branch ran.
            var img = page_thum_rectTransform.Find("RawImage");
            img.gameObject.SetActive(false);
        }

        public void Hide()
        {
            // Full UV range, undoing the crop Show applies from MRect.
            page_thum_rawImage.texture = Singleton<LpageCtrl>.Instance.CurrentTexture;
            page_thum_rawImage.UvRect = new Rect(0, 0, 1, 1);
            page_thum_rawImage.uv = new Vector4(0, 0, 1, 1);
            var img = page_thum_rectTransform.Find("RawImage");
            img.gameObject.SetActive(false);
        }

        public void Show()
        {
            // The thumbnail shows the render canvas's texture, cropped to MRect.
            page_thum_rawImage.texture = Singleton<RenderCanvas>.Instance.MRenderTexture;
            page_thum_rawImage.UvRect = Singleton<RenderCanvas>.Instance.MRect;
            page_thum_rawImage.uv = new Vector4(Singleton<RenderCanvas>.Instance.MRect.x,
                Singleton<RenderCanvas>.Instance.MRect.y,
                Singleton<RenderCanvas>.Instance.MRect.width,
                Singleton<RenderCanvas>.Instance.MRect.height);

            var img = page_thum_rectTransform.Find("RawImage");
            img.gameObject.SetActive(true);
        }

        public void OnClick(bool isActive = true)
        {
            //提示
            if (BottomMenuBase.currentOpenMenu is YGuideMenu)
            {
                YGuideMenu.Instance.CloseMenu();
            }

            // Clicking the current page opens the copy/delete menu at the thumbnail's height
            // unless isActive is false; any other page is opened behind a loading dialogue.
            if (SingletonNotMono<LThumManage>.Instance.current_page_thum_gameObect ==
                this)
            {
                if (isActive)
                {
                    PageCopyOrDeleMenu.Instance
                        .ActiveCopyOrDele(page_thum_rectTransform.position.y); //激活页
                }
            }
            else
            {
                PageCopyOrDeleMenu.Instance.OnCloseMenu();
                DialogueManager.Instance.OpenDialogue(EnumDialogue.Loading, null);
                Singleton<LScroll>.Instance.CloseUI();
                Singleton<LpageCtrl>.Instance.OpenPage(page_id, false, true, true);
            }
        }

        public void Delete()
        {
            // thum_url is empty for pages without their own icon, so nothing is released then.
            if (!string.IsNullOrEmpty(thum_url))
            {
                SingletonNotMono<LtextureResourePool>.Instance.Clear(thum_url, page_id);
            }

            page_thum_rawImage.texture = null;
            Object.Destroy(page_thum_gameObect);
        }
    }
}
