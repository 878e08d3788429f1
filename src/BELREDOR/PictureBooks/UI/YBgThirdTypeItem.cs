/*
 * Shows one theme as a clickable tile. Initialie loads a larger thumbnail over HTTP into rawImage
 * and sets the name, and a click then acts according to the current scene. In the theme scene the
 * click plays a loading transition and then creates a courseware from the tile's ThemeModel. In
 * the main scene it shows the loading indicator and a mask, finds YThemeManager and LpageCtrl, and
 * either adds a page or changes the current page's background, depending on the manager's operate
 * value. The callback that ends that operation hides the mask and indicator again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using BELREDOR.Misc;
using BELREDOR.PB;
using BELREDOR.Dialogue;
using BELREDOR.Courseware;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using UnityEngine.EventSystems;

namespace BELREDOR.PictureBooks.UI
{
    public class YBgThirdTypeItem : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private GameObject loading;//背景加载资源指示器

        public ThemeModel themeModel;
        public FilletImage rawImage;
        public Text themeName;
        YThemeManager themeManager;
        LpageCtrl lpageCtrl;
        public void Initialie(ThemeModel model)
        {
            gameObject.SetActive(true);
            themeModel = model;
            string url = model.thum_url;
            // A URL that carries the 128-pixel resize parameter is switched to the 256-pixel one,
            // so "...resize,w_128" becomes "...resize,w_256". Any other URL is used unchanged.
            if (url.Contains("resize,w_128"))
            {
                url = url.Replace("resize,w_128", "resize,w_256");
            }
            HttpHelper.LoadTexture(url, (tex) =>
            {
                // The texture arrives later, and DestroyImg may have released the image by then.
                // The null check skips the assignment in that case.
                if (rawImage != null)
                {
                    rawImage.texture = tex;
                    rawImage.color = Color.white;
                }
            }, (err) =>
            {
                Debug.LogWarning("图片加载失败！");
                if (rawImage != null)
                {
                    rawImage.texture = ConstValues.DefaultTexture;
                    rawImage.color = Color.white;
                }
            }, 0);
            themeName.text = model.name;
        }
        public void DestroyImg()
        {
            // With the reference cleared, both texture callbacks in Initialie skip this tile.
            rawImage = null;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (OMScenesManager.CurrentScene == EnumSceneType.Theme)
            {
                // The loading dialog receives the click position, the tile's size and its texture.
                // Courseware creation runs only in the callback handed to it.
                LoadingScene loadingScene = DialogueManager.Instance.GetDialogue(EnumDialogue.LoadingScene) as LoadingScene;
                loadingScene.SetDetail(eventData.position, GetComponent<RectTransform>().sizeDelta, rawImage.texture, () =>
                {
                    if (!CoursewareManager.IsCreateOrOpeningCM)
                    {
                        // The flag is set before creating the courseware. A second click that
                        // arrives before creation ends finds it true and does nothing.
                        CoursewareManager.IsCreateOrOpeningCM = true;
                        CoursewareManager.CreateCourseware(themeModel);
                    }
                });
            }
            else if (OMScenesManager.CurrentScene == EnumSceneType.Main)
            {
                loading.gameObject.SetActive(true);
                DialogueManager.Instance.GetDialogue(EnumDialogue.MaskDialogue).Show();
                // Both lookups run once and are cached for later clicks. LoadThemeContent runs
                // only when an LpageCtrl is found.
                if (themeManager == null)
                {
                    themeManager = FindObjectOfType<YThemeManager>();
                }
                if (lpageCtrl == null)
                {
                    lpageCtrl = FindObjectOfType<LpageCtrl>();
                }
                if (lpageCtrl != null)
                {
                    LoadThemeContent();
                }
            }
        }
        void LoadThemeContent()
        {
            switch (themeManager.operate)
            {
                case ThemeOperate.AddThemeBg:
                    lpageCtrl.SmallTexture = rawImage.texture;
                    // The handler removes itself the first time it fires, so one click leaves no
                    // lasting subscription once the page UI opens.
                    lpageCtrl.OpenPageUI += LpageCtrl_OpenPageUI;
                    // Both the error callback passed here and the OpenPageUI handler take down the
                    // indicator and the mask.
                    lpageCtrl.AddNewPage(themeModel, (err) =>
                     {
                         loading.gameObject.SetActive(false);
                         DialogueManager.Instance.GetDialogue(EnumDialogue.MaskDialogue).Hide();
                     });//切换到新的绘本
                    break;
                case ThemeOperate.ChangeThemeBg:
                    // On failure the error is logged and the mask and indicator are taken down,
                    // as on success.
                    lpageCtrl.ChangeCurrentBackgroud(themeModel, () =>
                    {
                        DialogueManager.Instance.GetDialogue(EnumDialogue.MaskDialogue).Hide();
                        loading.gameObject.SetActive(false);
                    }, (error) =>
                     {
                         Debug.LogError(error);
                         DialogueManager.Instance.GetDialogue(EnumDialogue.MaskDialogue).Hide();
                         loading.gameObject.SetActive(false);
                     });
                    break;
            }
        }
        //弹窗成功执行回调
        void LpageCtrl_OpenPageUI(PageModel page)
        {
            lpageCtrl.OpenPageUI -= LpageCtrl_OpenPageUI;
            loading.gameObject.SetActive(false);
            DialogueManager.Instance.GetDialogue(EnumDialogue.MaskDialogue).Hide();
        }
    }
}
