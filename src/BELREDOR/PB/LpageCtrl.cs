/*
 * Drives page-level editing of a courseware: changing the current page's background, adding,
 * opening, copying, deleting and saving pages, and clearing the editor. Opening runs in a fixed
 * order. The close events fire first, capturing a screenshot and saving the outgoing page.
 * CoursewareManager.OpenPage then loads the new page with those screenshot bytes, and the page,
 * thumbnail and elements are rebuilt before the open events fire. Start wires one handler to each
 * of the four events, and the flags of OpenPage decide whether the one-off handlers run besides
 * the every-time ones.
 */
using DG.Tweening;
using MEC;
using BELREDOR;
using BELREDOR.Courseware;
using BELREDOR.Dialogue;
using BELREDOR.Draw;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    public class LpageCtrl : Singleton<LpageCtrl>
    {

        /// <summary>
        /// Falls back to ConstValues.DefaultTexture on read whenever the stored texture is null, so
        /// assigning null makes the next read return the default.
        /// </summary>
        public Texture SmallTexture
        {
            get
            {
                if (smallTexture == null)
                {
                    smallTexture = ConstValues.DefaultTexture;
                }
                return smallTexture;
            }
            set
            {
                smallTexture = value;
            }
        }
        Texture smallTexture;

        FilterCamera filterCamera;
        public event UnityAction<PageModel> OpenPageUI;
        public event UnityAction<PageModel> ClosePageUI;
        public event UnityAction<PageModel> EveryOpenPageUI;
        public event UnityAction<PageModel> EveryClosePageUI;
        public LPageGameObject CurrentPageGameObject
        {
            get { return LPageManage.Instance.current_pageObject; }
        }

        RectTransform pageRect;
        /// <summary>
        /// Looked up once with GetComponent on first read and cached afterwards.
        /// </summary>
        public RectTransform PageRect
        {
            get
            {
                if (pageRect == null)
                {
                    pageRect = GetComponent<RectTransform>();
                }
                return pageRect;
            }
        }
        public Texture2D CurrentTexture;
        /// <summary>
        /// Sibling index of the outgoing page's thumbnail, saved by EveryBeforeCloseUI and read by
        /// AfterOpenUI to place a new thumbnail right after it.
        /// </summary>
        int ThumGameIndex;
        /// <summary>
        /// PNG of the last screenshot, set by EveryBeforeCloseUI and handed to
        /// CoursewareManager.OpenPage.
        /// </summary>
        byte[] TextureBytes;
        #region change background
        /// <summary>
        /// 修改当前背景
        /// </summary>
        /// <param name="model"></param>
        public void ChangeCurrentBackgroud(AssetModel model, UnityAction complete, UnityAction<string> error)
        {
            DialogueManager dialogue_manager = DialogueManager.Instance;
            // The mask closes when the change ends, failed or not. Model types other than theme or
            // colour close it at once.
            UnityAction<string> fail = delegate (string err)
            {
                DialogueManager.CloseMask();
                if (error != null)
                {
                    error(err);
                }
            };
            DialogueManager.OpenMask();
            if (model is ThemeModel)
            {
                ThemeModel theme = model as ThemeModel;
                // The completion callback runs before the mask closes, and IsAlter marks the
                // courseware as changed only on success.
                CurrentPageGameObject.ChangeTexture(theme, delegate
                {
                    if (complete != null)
                    {
                        complete();
                    }
                    DialogueManager.CloseMask();
                    CoursewareManager.IsAlter = true;
                }, fail);
            }
            else if (model is ColorModel)
            {
                ColorModel color = model as ColorModel;
                CurrentPageGameObject.ChangeColor(color, delegate
                {
                    if (complete != null)
                    {
                        complete();
                    }
                    DialogueManager.CloseMask();
                    CoursewareManager.IsAlter = true;
                }, fail);
            }
            else
            {
                DialogueManager.CloseMask();
            }
        }
        #endregion

        #region 添加页，打开页，保存页和删除页
        /// <summary>
        /// 添加新页
        /// 只有换背景的时候才加
        /// </summary>
        public void AddNewPage(AssetModel model, UnityAction<String> error)
        {
            //如果此时页大于max个
            if (LThumManage.Instance.ThumObjectCount >= ConstValues.MaxPageCount)
            {
                LeftPageMenu.Instance.UnableAddBtn();
                DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowError, null);
                DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, -1, "课件页创建超过最大限制");
                // The error callback is invoked directly, so callers must pass a non-null one.
                error.Invoke("课件页创建超过最大限制");
            }
            else
            {
                // The note scroll is closed before the model type is checked. A model that is
                // neither theme nor colour creates no page and opens nothing.
                LScroll.Instance.CloseUI();
                PageModel page = null;
                if (model is ThemeModel)
                {
                    ThemeModel theme = model as ThemeModel;
                    page = CoursewareManager.IncreasePage(theme.theme_id, theme.url, null);
                }
                else if (model is ColorModel)
                {
                    ColorModel color = model as ColorModel;
                    // A colour page has no theme, passes -1 as its id, and stores the top and
                    // bottom colour values joined into one string.
                    page = CoursewareManager.IncreasePage(-1, null, color.top_color_value + color.bottom_color_value);
                }
                if (page != null)
                {
                    // isEveryOpenOne is false, so the one-off AfterOpenUI runs and inserts the new
                    // thumbnail after the page that was showing.
                    OpenPage(page.page_id, false, false);
                }
            }
        }

        /// <summary>
        /// 打开某页
        /// </summary>
        /// <param name="padeId">要打开的页的id</param>
        public void OpenPage(string padeId, bool wait = false, bool isEveryOpenOne = true, bool isEveryCloseOne = true)
        {
            // The close events are invoked without a null check, so this relies on Start having
            // subscribed handlers first. The close handlers run before CoursewareManager.OpenPage
            // because they fill TextureBytes, which is passed as its last argument.
            if (!isEveryCloseOne)
                ClosePageUI(CoursewareManager.CurrentPM);
            EveryClosePageUI(CoursewareManager.CurrentPM);

            CoursewareManager.OpenPage(padeId, delegate (PageModel newPageModel, bool isWait) {
                // The rebuild path is taken when the caller asks to wait or the manager reports
                // isWait. Otherwise LPageManage.Creat builds the page directly.
                if (isWait || wait)
                {
                    LThumManage.Instance.HideCurrentThum();
                    LPageManage.Instance.HideCurrentPage();
                    if (wait)
                    {
                        // Only a caller-requested wait, as from CopyPage, also recovers a
                        // thumbnail for the new page before the page itself.
                        LThumManage.Instance.Recover(newPageModel, null);
                    }
                    LPageManage.Instance.Recover(newPageModel, delegate ()
                    {
                        LThumManage.Instance.ActiveThum(newPageModel);
                        // Elements are restored in a MEC coroutine, and the open events fire only
                        // when it calls back, so the page is fully rebuilt before the UI handlers
                        // run.
                        Timing.RunCoroutine(LElementManage.Instance.RecoverElement(newPageModel,delegate (){
                            if (!isEveryOpenOne)
                                OpenPageUI(newPageModel);
                            EveryOpenPageUI(newPageModel);
                        }));
                    });
                }
                else
                {
                    LPageManage.Instance.Creat(newPageModel,delegate ()
                    {
                        if (!isEveryOpenOne)
                            OpenPageUI(newPageModel);
                        EveryOpenPageUI(newPageModel);
                    });
                }
            }, delegate (string error) {
                Debug.LogError("打开页错误：" + error);
                // The close handlers have run: the loading dialogue and mask go and the note
                // scroll comes back, as after an opened page.
                DialogueManager.Instance.HideDialogue(EnumDialogue.Loading);
                LScroll.Instance.OpenUI();
            },TextureBytes);
        }

        /// <summary>
        /// 每一次交换背景时切换声音
        /// </summary>
        void SwitchPageMusic()
        {
            // Replays the music with the current page's sound id, url, volume and play flag as
            // held by CoursewareManager.
            Singleton<CoursewareMusic>.Instance.ResetMusic(CoursewareManager.CurrentPageSoundId, CoursewareManager.CurrentPageSoundUrl, CoursewareManager.CurrentVolume,CoursewareManager.CurrentIsPlay);
        }
        /// <summary>
        /// 删除当前页
        /// </summary>
        public void DeletePage()
        {
            // The current page is saved before it is deleted.
            Save();
            CoursewareManager.DeletePage(SingletonNotMono<LPageManage>.Instance.current_pageObject.page_id, delegate ()
            {
                SingletonNotMono<LPageManage>.Instance.DeletePageCurrentPage();
                // DeleteCurrent removes the thumbnail and returns the id of the page to show next.
                // That page is opened with isEveryCloseOne false, so BeforeCloseUI runs as well.
                string nextPageId = SingletonNotMono<LThumManage>.Instance.DeleteCurrent();
                OpenPage(nextPageId, false, true, false);
            }, delegate (String err){
                // on error
            });
        }

        /// <summary>
        /// 复制当前页
        /// </summary>
        public void CopyPage()
        {
            // The loading dialogue opened here is hidden by EveryAfterOpenUI once the copy has
            // opened.
            DialogueManager.Instance.OpenDialogue(EnumDialogue.Loading, null);
            SingletonNotMono<LPageManage>.Instance.current_pageObject.Save();
            PageModel copy = CoursewareManager.CopyPage();
            if (copy != null)
            {
                // wait is true, so the copy takes the rebuild path with its thumbnail recovered,
                // and the one-off open handler places that thumbnail after the source page.
                OpenPage(copy.page_id, true, false, true);
            }

        }
        /// <summary>
        /// 保存
        /// </summary>
        public void Save()
        {
            SingletonNotMono<LPageManage>.Instance.SaveCurrentPage();
            SingletonNotMono<LThumManage>.Instance.Save();
        }
        #endregion
        #region 编辑本内容的函数
        public void Clear()
        {
            // Clearing happens only in the main scene. Frames, effects and sounds are stopped
            // before the page and thumbnail managers and the pools are emptied.
            if (OMScenesManager.CurrentScene != EnumSceneType.Main)
            { return; }
            LFram.Instance.Clear();
            EffectServices.CloseEffect();

            SoundManager.Instance.StopAllPlayingSound();
            if (SingletonNotMono<LPageManage>.Instance != null)
            {
                SingletonNotMono<LPageManage>.Instance.Clear();
            }
            if (SingletonNotMono<LThumManage>.Instance != null)
            {
                SingletonNotMono<LThumManage>.Instance.Clear();
            }
            LGameobjectPool.Instance.Clear();
            SingletonNotMono<LtextureResourePool>.Instance.ClearMemery();
        }
        /// <summary>
        /// 获取当前页有多少个物体
        /// </summary>
        public int CurrentPageChildernCount
        {
            get
            {
                return SingletonNotMono<LPageManage>.Instance.current_pageObject.GetChildernCount();
            }
        }
        public void OpenOverViewMenu()
        {
            // The screen capture is stored in CurrentTexture while the current thumbnail is hidden
            // for the overview.
            CurrentTexture = RenderCanvas.Instance.GetScreenPixe();
            SingletonNotMono<LThumManage>.Instance.current_page_thum_gameObect.Hide();
        }
        public void CloseOverViewMenu()
        {
            SingletonNotMono<LThumManage>.Instance.current_page_thum_gameObect.Show();
        }
        #endregion
        #region 移动部分
        /// <summary>
        /// Converts pos into the page's local space and builds a rect of the given size there, with
        /// pos as its minimum corner. For a local page rect from -50 to 50 on each axis, a point
        /// mapping to (40, 40) with size (20, 20) overlaps and gives true. Any exception gives
        /// false.
        /// </summary>
        public bool InEnter(Vector2 pos, Vector2 size)
        {
            try
            {
                Rect rect = new Rect(Singleton<LpageCtrl>.Instance.PageRect.InverseTransformPoint(pos), size);
                return Singleton<LpageCtrl>.Instance.PageRect.rect.Overlaps(rect);
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region 打开页某次调用
        /// <summary>
        /// 打开某页时对UI的调用
        /// </summary>
        /// <param name="model"></param>
        void AfterOpenUI(PageModel model)
        {
            // Inserts the current thumbnail one place after the index saved on close. For example,
            // if the old thumbnail sat at sibling index 2, the new one goes to index 3.
            LeftPageLayoutMenu.Instance.AddChild(SingletonNotMono<LThumManage>.Instance.current_page_thum_gameObect.page_thum_rectTransform, ThumGameIndex + 1, false);
        }

        void BeforeCloseUI(PageModel model)
        {
        }
        void EveryAfterOpenUI(PageModel model)
        { 
            // Drawing is switched on or off on every open to match the global drawing flag.
            if (LDrawParameter.isDrawIng)
            {
                SingletonNotMono<LElementManage>.Instance.StartDraw();
            }
            else
            {
                SingletonNotMono<LElementManage>.Instance.StopDraw();
            }
            AssetsMenu.Instance.OpenMenu();

            SwitchPageMusic();
            DialogueManager.Instance.HideDialogue(EnumDialogue.Loading);
            DialogueManager.CloseMask();

            // The add button is disabled on every page open.
            LeftPageMenu.Instance.UnableAddBtn();
            CommandManager.Instance.SetCurrentComment(model.page_id);

            if (!string.IsNullOrEmpty(model.effect_ids))
            {
                EffectServices.SetEffect(model.effect_ids);
            }
            AssetsOperateManager.Instance.activeTranform = null;
            LScroll.Instance.OpenUI();
            DrawCamverCtrl.Instance.tempScreenPixelTextureBytesBase64 = string.Empty;

            // The thumbnail's "Music" child is shown only when the page has a sound id other than
            // 0.
            if (model.sound_id != 0)
            {
                SingletonNotMono<LThumManage>.Instance.current_page_thum_gameObect.page_thum_rectTransform.Find("Music").gameObject.SetActive(true);
            }
            else
            {
                SingletonNotMono<LThumManage>.Instance.current_page_thum_gameObect.page_thum_rectTransform.Find("Music").gameObject.SetActive(false);
            }

            if (!string.IsNullOrEmpty(model.filter))
            {
                // The filter is stored as "name:value", for example "blur:0.5", which gives
                // material "blur" and strength 0.5. A value that fails to parse leaves strength
                // at 0.
                string[] filterParts = model.filter.Split(":".ToCharArray());
                if (FilterMenu.Instance != null)
                {
                    Material material = FilterMenu.Instance.GetMaterial(filterParts[0]);
                    // The menu's material is copied so that setting the strength changes only this
                    // page's filter.
                    Material pageMaterial = new Material(material);
                    if (filterCamera == null)
                    {
                        filterCamera = GameObject.FindObjectOfType<FilterCamera>();
                    }
                    filterCamera.materal = pageMaterial;

                    float strength;



                    float.TryParse(filterParts[1], out strength);
                    filterCamera.SetFilerValue(strength);
                }
            }
            else
            {
                if (filterCamera == null)
                {
                    filterCamera = GameObject.FindObjectOfType<FilterCamera>();
                }
                // A page without a filter gets a fresh material with the default UI shader, which
                // replaces any filter left from the previous page.
                filterCamera.materal = new Material(Shader.Find("BELREDOR/UI/Default"));
            }
        }
        /// <summary>
        /// 每一次将要关闭UI后之前的操作
        /// </summary>
        /// <param name="model"></param>
        void EveryBeforeCloseUI(PageModel model)
        {
            LScroll.Instance.CloseUI();
            // The sibling index is saved only when a current thumbnail exists. Otherwise the
            // previous value stays.
            if (SingletonNotMono<LThumManage>.Instance.current_page_thum_gameObect != null)
                ThumGameIndex = SingletonNotMono<LThumManage>.Instance.current_page_thum_gameObect.page_thum_rectTransform.GetSiblingIndex();
            //截图
            CurrentTexture = RenderCanvas.Instance.GetScreenPixe();

            // Without a capture there are no bytes, so no earlier page's screenshot is uploaded.
            TextureBytes = null;
            if (CurrentTexture != null)
            {
                // The PNG is encoded before the Bilinear call, so the bytes hold the capture as it
                // was taken, not the 200 by 200 version.
                TextureBytes = CurrentTexture.EncodeToPNG();
                TextureScale.Bilinear(CurrentTexture, 200, 200);
            }

            //同步页数据
            if (SingletonNotMono<LPageManage>.Instance != null)
            {
                SingletonNotMono<LPageManage>.Instance.SaveCurrentPage();
            }
            //关闭当前特效音乐
            if (!string.IsNullOrEmpty(CoursewareManager.CurrentPageEffect))
            {
                EffectServices.CloseEffect(CoursewareManager.CurrentPageEffect, false);
            }
            // -1 marks that no interactive sound is playing. The marker is reset after stopping
            // the sound so that the next close skips this step.
            if (AInterBynamic.currentPlaySound != -1)
            {
                SoundManager.StopSound(SoundType.EffectUI);
                AInterBynamic.currentPlaySound = -1;
            }
        }
        #endregion

        /// <summary>
        /// 初始化时调用
        /// </summary>
        void Start()
        {
            // OpenPageUI and ClosePageUI fire only when OpenPage gets isEveryOpenOne or
            // isEveryCloseOne as false, while the two Every events fire on each call.
            OpenPageUI += AfterOpenUI;  //开启某页后对UI的影响
            ClosePageUI += BeforeCloseUI;   //关闭某页前对UI的影响
            EveryOpenPageUI += EveryAfterOpenUI;    //每一次打开某页对UI的影响
            EveryClosePageUI += EveryBeforeCloseUI; //每一次关闭某页对UI的影响
        }

        /// <summary>
        /// Only the model is updated and marked as altered. The filter camera reads model.filter
        /// when EveryAfterOpenUI next runs for this page.
        /// </summary>
        public void SetFilter(string id)
        {
            CoursewareManager.CurrentPM.filter = id;
            CoursewareManager.IsAlter = true;
        }
    }
}
