/*
 * Controls page switching in the picture-book review scene. ThumClick raises a close event for the
 * current page, then lets LReviewPageManage open the requested page. If the manager cannot, the
 * page is fetched through CoursewareManager and rebuilt, first its background and then its
 * elements in a MEC coroutine. Start wires the two events to EveryBeforeCloseUI and
 * EveryAfterOpenUI, which stop and start per-page effects, sound, filter, scrolling text and
 * music. Clear tears down the scene's state and loads Home.
 */
using MEC;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using LitJson;
using BELREDOR.Net.Json;
using BELREDOR.Misc;
using BELREDOR.Draw;
using BELREDOR.PictureBooks.UI;
using System.Linq;
using BELREDOR.Service;
using DG.Tweening;
using UnityEngine.SceneManagement;
using BELREDOR.Dialogue;
using BELREDOR.Courseware;

namespace BELREDOR.PB {
    /// <summary>
    /// 绘本管理器
    /// </summary>
    public class LReviewpageCtrl : Singleton<LReviewpageCtrl> {

        /// <summary>
        /// ThumClick raises both events directly and relies on Start having added EveryAfterOpenUI
        /// and EveryBeforeCloseUI first.
        /// </summary>
        public event UnityEngine.Events.UnityAction<PageModel> EveryOpenPageUI;
        public event UnityEngine.Events.UnityAction<PageModel> EveryClosePageUI;

        public Texture2D CurrentTexture;

        private int ThumGameIndex;

        /// <summary>
        /// 拿到当前页
        /// </summary>
        public LReviewPageGameObject CurrentPageGameObject {
            // Delegates to LReviewPageManage; this controller keeps no page of its own.
            get {
                return SingletonNotMono<LReviewPageManage>.Instance.current_pageObject;
            }
        }

        //页面RectTransform
        private RectTransform pageRect;

        public RectTransform PageRect {
            get {
                // Looked up on first use and cached.
                if (pageRect == null) {
                    pageRect = GetComponent<RectTransform> ();
                }
                return pageRect;
            }
        }

        /// <summary>
        /// 打开UI时
        /// </summary>
        /// <param name="model"></param>
        void AfterOpenUI(PageModel model) {
        }

        /// <summary>
        /// 打开UI前 关闭释放上一页资源
        /// </summary>
        /// <param name="model"></param>
        void BeforeCloseUI(PageModel model) {

        }

        /// <summary>
        /// Runs as the last step of opening a page: it closes the loading dialogue and mask, starts
        /// the page's effects, applies its filter, shows the scrolling text and switches the music.
        /// </summary>
        public void EveryAfterOpenUI(PageModel model) {
            DialogueManager.Instance.HideDialogue (EnumDialogue.Loading);
            DialogueManager.CloseMask ();
            // 播放默认特效
            if (!string.IsNullOrEmpty (model.effect_ids)) {
                EffectServices.SetEffect (model.effect_ids);
            }
            Singleton<DrawCamverCtrl>.Instance.tempScreenPixelTextureBytesBase64 = string.Empty;
            // 添加默认滤镜
            if (!string.IsNullOrEmpty (model.filter)) {
                // filter is read as name:value, e.g. "abc:0.5" picks the material named abc with a
                // filter value of 0.5; a value that does not parse leaves 0.
                var filterParts = model.filter.Split (":".ToCharArray ());
                if (FilterMenu.Instance != null) {
                    var mat = FilterMenu.Instance.GetMaterial (filterParts[0]);
                    // Copied, so the camera gets its own material instance instead of the one
                    // FilterMenu returns.
                    var newMat = new Material (mat);
                    // The camera is found once by a scene search and cached in the field declared
                    // further down.
                    if (filterCamera == null)
                    {
                        filterCamera = FindObjectOfType<FilterCamera>();
                    }
                    filterCamera.materal = newMat;
                    float sliceValue = 0;
                    float.TryParse (filterParts[1], out sliceValue);
                    filterCamera.SetFilerValue (sliceValue);
                }
            }else
            {
                if (filterCamera == null)
                {
                    filterCamera = FindObjectOfType<FilterCamera>();
                }
                // Without a filter, the camera gets a new material built from the default shader
                // looked up by name.
                filterCamera.materal = new Material(Shader.Find("BELREDOR/UI/Default"));
               
            }
            // 显示[滚动歌词]界面。
            MScrollText.Instance.Show();
            SwitchPageMusic();
        }

        /// <summary>
        /// Undoes per-page state before another page opens: it stops the current page's effect and
        /// any playing dynamic-image sound, resets that sound marker to -1, and hides the scrolling
        /// text.
        /// </summary>
        void EveryBeforeCloseUI(PageModel model) {
            if (!string.IsNullOrEmpty (CoursewareManager.CurrentPageEffect)) {
                EffectServices.CloseEffect (CoursewareManager.CurrentPageEffect, false);
            }
            if (AInterBynamic.currentPlaySound != -1)
            {
                SoundManager.StopSound(SoundType.EffectUI);
                AInterBynamic.currentPlaySound = -1;
            }
            MScrollText.Instance.Hide();

        }

        /// <summary>
        /// Wires the open and close handlers; ThumClick depends on this having run.
        /// </summary>
        void Start() {
            EveryOpenPageUI += this.EveryAfterOpenUI;
            EveryClosePageUI += this.EveryBeforeCloseUI;

           
        }

      
        /// <summary>
        /// 首页点击缩略图打开绘本页面（公共部分处理）
        /// </summary>
        /// <param name="pageID"></param>
        public void ThumClick(string pageID) {
            //1、关闭当前UI内容
            EveryClosePageUI (CoursewareManager.CurrentPM);//全局关闭当前
            // When OpenUI returns false, the page is fetched and rebuilt below; the callback
            // passed here sets and refreshes the current page before raising the open event.
            var isComplete = SingletonNotMono<LReviewPageManage>.Instance.OpenUI(pageID, () =>
            {
                CoursewareManager.SetCurrentPage(pageID);//设置当前页

                //刷新当前页
                var model = CoursewareManager.RefreshPage(pageID);

                EveryOpenPageUI(model);//打开当前页

            });

            //如果没有打开则拉取数据
            if (!isComplete)
            {
                DialogueManager.Instance.OpenDialogue(EnumDialogue.Loading, null);
                // 关闭现有绘本页面
                SingletonNotMono<LReviewPageManage>.Instance.current_pageObject?.Hide();
                // Reset before fetching; SetFilter sets it back to true when the filter changes.
                CoursewareManager.IsAlter = false;
                CoursewareManager.OpenPage(pageID, (newPageModel, isWait) =>
                {
                    // The page background is rebuilt first, then its elements, and the open event
                    // fires only after both have finished.
                    SingletonNotMono<LReviewPageManage>.Instance.Recover(newPageModel, () =>
                    {
                        //开启协程播放元素
                        Timing.RunCoroutine(SingletonNotMono<LReviewElementManage>.Instance.RecoverElement (newPageModel,()=> {
                            EveryOpenPageUI (newPageModel);//打开当前页
                        } ));
                    });
                }, (string error) =>
                {
                    Debug.LogError("打开页错误：" + error);
                    // No other page opened, so the page that was shown comes back.
                    SingletonNotMono<LReviewPageManage>.Instance.current_pageObject?.Show(null);
                    EveryOpenPageUI(CoursewareManager.CurrentPM);
                }, null);
            }

        }

        /// <summary>
        /// 切换绘本页音乐
        /// </summary>
        private void SwitchPageMusic() {
            // All four values come from CoursewareManager's current page, so they follow whichever
            // page was made current last.
            Singleton<CoursewareMusic>.Instance.ResetMusic(CoursewareManager.CurrentPageSoundId, CoursewareManager.CurrentPageSoundUrl, CoursewareManager.CurrentVolume, CoursewareManager.CurrentIsPlay);

        }

        //清空
        public void Clear() {
            // Does nothing outside the review scene.
            if (OMScenesManager.CurrentScene != EnumSceneType.PBReview)
            {
                return;
            }
            // Teardown runs from pages and thumbnails down to shared pools and data, and the Home
            // scene loads last.
            SingletonNotMono<LReviewPageManage>.Instance.Clear();

            SingletonNotMono<LReviewThumManage>.Instance.Clear();
            //清除特效
            EffectServices.CloseEffect();
            SoundManager.Instance.StopAllPlayingSound();
            //清除bundle数据
            SingletonNotMono<LtextureResourePool>.Instance.ClearMemery();

            

            //清理命令管理器
            CommandManager.Instance.Clear();
            
            // 清除课件数据
            CoursewareManager.ClearData();

            // 返回Home
            OMScenesManager.LoadScene(EnumSceneType.Home, LoadSceneMode.Single);
        }
        
        /// <summary>
        /// 当前页的元素数量
        /// </summary>
        public int CurrentPageChildernCount {
            get {
                // Counts the children of the current page's Element node, which can differ from
                // that page's GetElementCount.
                return SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.GetChildernCount ();
            }
        }

        /// <summary>
        /// Filled lazily by EveryAfterOpenUI through a scene search.
        /// </summary>
        FilterCamera filterCamera;

        /// <summary>
        /// 设置滤镜
        /// </summary>
        /// <param name="id"></param>
        public void SetFilter(string id) {
            // Only records the filter on the current page model and marks it altered;
            // EveryAfterOpenUI is where a filter string is turned into a material.
            CoursewareManager.CurrentPM.filter = id;
            CoursewareManager.IsAlter = true;
        }
    }
}
