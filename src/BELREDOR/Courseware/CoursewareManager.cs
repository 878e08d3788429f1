/*
 * Keeps the courseware being edited in static state: a working copy of the courseware record, the
 * page being edited, and a dictionary of every page loaded or created in the session, keyed by
 * page id. Opening a courseware, whether new, fetched, reviewed or copied from a template, ends in
 * the private OpenCourseware. That method clears the old state, installs copies of the courseware
 * and first page, and raises an open or review event. Page edits go through currentPM accessors
 * that set is_alter. Switching pages saves an altered page first, and saving posts the page, then
 * the courseware, then writes a local copy. Several page methods index pageModelDic or currentCM
 * without a null check, so a courseware must be opened first.
 */
using BELREDOR.Net.Json;
using UnityEngine;
using BELREDOR.Net.Http;
using BELREDOR.Misc;
using BELREDOR.Dialogue;
using BestHTTP;
using UnityEngine.Events;
using System;
using BELREDOR.Service;
using System.Collections.Generic;
using System.IO;
using BELREDOR.PictureBooks.UI;
using BELREDOR.PB;
using UniRx;
using UnityEngine.SceneManagement;

namespace BELREDOR.Courseware
{
    public static class CoursewareManager
    {

        #region ===== Data =====
        //Data
        private static CoursewareModel currentCM;
        /// <summary>
        /// The page being edited. Every non-null assignment in this class takes the object from
        /// pageModelDic or puts it there, so edits made through the accessors below also show in
        /// the dictionary entry.
        /// </summary>
        private static PageModel currentPM;

        public static CoursewareModel CurrentCM
        {
            get { return currentCM; }
            private set { }
        }

        public static PageModel CurrentPM
        {
            get { return currentPM; }
            private set { }
        }

        /// <summary>
        /// Created lazily by OpenCourseware or GetPageModelFromDB and emptied, not discarded, by
        /// ClearData. SaveCourseware builds the local copy's page list from it, and page switches
        /// read their target from it.
        /// </summary>
        private static Dictionary<string, PageModel> pageModelDic;

        /// <summary>
        /// Set by OpenCourseware(string, string) and OpenTemplate before the page is fetched.
        /// OpenCoursewareFromDB opens it, and IsLocalPage compares page versions against it.
        /// </summary>
        private static CoursewareModel serverCM;

        /// <summary>
        /// Read by IsLocalPage and GetPageModel as the local copy of the courseware. While it is
        /// null, IsLocalPage returns false and every page comes from the server.
        /// </summary>
        private static CoursewareModel localCM;

        /// <summary>
        /// Raised for non-review opens with the source models passed in, not the copies stored in
        /// CurrentCM and CurrentPM.
        /// </summary>
        public static event UnityAction<CoursewareModel, PageModel> OnOpenedCourseware;

        /// <summary>
        /// Raised only by ReviewCourseware's path, again with the source models rather than the
        /// working copies.
        /// </summary>
        public static event UnityAction<CoursewareModel, PageModel> OnReviewCourseware;
        #endregion

        /// <summary>
        /// Drops the server and local coursewares and all editing state, resets every theme and
        /// category selection to 0, then reloads the Home scene as the only scene.
        /// </summary>
        public static void LoadWeb()
        {
            if (serverCM != null)
            {
                serverCM = null;
            }

            if (localCM != null)
            {
                localCM = null;
            }


            Clear();  //重置配置

            //重置值
            ConstValues.SelectedFirstCategoryId = 0;
            ConstValues.SelectedFirstThemeId = 0;
			ConstValues.SelectedSecondCategoryId = 0;
            ConstValues.SelectedSecThemeId = 0;
			ConstValues.SelectedThirdThemeId = 0;
            // The asset menu is switched to theme assets before Home loads, so the scene starts on
            // that list.
            AssetsMenu.loadAssetsType = AssetsMenu.LoadAssetsType.ThemeAssets;

            OMScenesManager.LoadScene(EnumSceneType.Home, LoadSceneMode.Single);
        }
        
        /// <summary>
        /// 清除数据
        /// </summary>
        public static void ClearData() {
            // The current page's element lists are emptied in place before the reference is
            // dropped. Any caller still holding that page object, for example from an earlier
            // callback, will see empty lists.
            if (currentCM != null)
            {
                currentCM = null;
            }
            if (currentPM != null)
            {
                if (currentPM.image_list != null)
                {
                    currentPM.image_list.Clear();
                }
                if (currentPM.textbox_list != null)
                {
                    currentPM.textbox_list.Clear();
                }
                if (currentPM.line_list != null)
                {
                    currentPM.line_list.Clear();
                }
                if (currentPM.dynamic_list != null)
                {
                    currentPM.dynamic_list.Clear();
                }
                if (currentPM.videos != null)
                {
                    currentPM.videos.Clear();
                }
                if (currentPM.edu_guides != null)
                {
                    currentPM.edu_guides.Clear();
                }
                currentPM = null;
			}

            // The dictionary is kept and only emptied, so later Add calls can use it without
            // recreating it.
            if (pageModelDic != null)
            {
                pageModelDic.Clear();
            }
        }

        /// <summary>
        /// Also resets the LpageCtrl singleton. LoadWeb and OnOpenCoursewareFailed call this rather
        /// than ClearData alone.
        /// </summary>
        public static void Clear()
        {
            ClearData();
            Singleton<LpageCtrl>.Instance.Clear();
        }

        /// <summary>
        /// Builds a page with a fresh id from GenerateID and the given theme fields. It is not
        /// registered anywhere, so callers add it to page_ids or pageModelDic themselves.
        /// </summary>
        private static PageModel CreatePageModel(int themeId, string themeUrl = null, string themeColor = null)
        {
            return new PageModel(ConstValues.GenerateID()) { theme_id = themeId, theme_url = themeUrl, theme_color = themeColor };
        }


        /// <summary>
        /// True only when both coursewares are present, both list the page, and the local version
        /// is not older. For example, local 3 and server 2 gives true, and local 2 and server 3
        /// gives false. If either list lacks the page, Find returns null and reading version
        /// throws, which the catch turns into false.
        /// </summary>
        private static bool IsLocalPage(string pageId)
        {
            try
            {
                if (localCM != null && serverCM != null)
                {
                    int localVersion = localCM.page_list.data.Find((item)=> { return item.page_id == pageId; }).version;

                    int serVersion = serverCM.page_list.data.Find((item) => { return item.page_id == pageId; }).version;

                    if (localVersion >= serVersion)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region ===== Open、Save 功能 =====
        /// <summary>
        /// Clears all editing state, then shows the error dialog with msg as its text. Closing that
        /// dialog returns to the Home scene.
        /// </summary>
        public static void OnOpenCoursewareFailed(string msg)
        {
            Clear();
            DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowError, (result) =>
            {
                if (result == EnumDialogueResult.Close)
                {
                    OMScenesManager.LoadScene(EnumSceneType.Home, LoadSceneMode.Single);
                }
            });
            DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, -1, msg);
            DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, 0, "关闭");
        }
        #endregion

        #region === 操作 CurrentPM 的方法 ===

        /// <summary>
        /// Tries each ElementType in turn, casting indices 0 through the enum's member count minus
        /// one. It returns the first hit, so an id found in two lists resolves to the type that
        /// comes earlier. Returns null when there is no current page.
        /// </summary>
        public static ElementBaseModel GetElement(int eid)
        {
            if (currentPM != null)
            {
                ElementBaseModel elementBaseModel = null;
                for (int i = 0; i < Enum.GetNames(typeof(ElementType)).Length; i++)
                {
                    elementBaseModel = GetElement((ElementType)i, eid);
                    if (elementBaseModel != null)
                    {
                        return elementBaseModel;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Searches only the list for the given type. Returns null when that list is null, when
        /// nothing matches, or for ThreeDimensional and Group, which only log a warning.
        /// </summary>
        public static ElementBaseModel GetElement(ElementType elementType, int eid)
        {
            if (currentPM != null)
            {
                switch (elementType)
                {
                    case ElementType.Image:
                        if (currentPM.image_list != null)
                        {
                            return currentPM.image_list.Find((item) => { return item.element_id == eid; });
                        }
                        break;
                    case ElementType.TextBox:
                        if (currentPM.textbox_list != null)
                        {
                            return currentPM.textbox_list.Find((item) => { return item.element_id == eid; });
                        }
                        break;
                    case ElementType.Line:
                        if (currentPM.line_list != null)
                        {
                            return currentPM.line_list.Find((item) => { return item.element_id == eid; });
                        }
                        break;
                    case ElementType.ThreeDimensional:
                    case ElementType.Group:
                        Debug.LogWarning("暂不支持");
                        break;
                    case ElementType.RecordVideo:
                        if (currentPM.videos != null)
                        {
                            return currentPM.videos.Find((item) => { return item.element_id == eid; });
                        }
                        break;
                    case ElementType.EduGuide:
                        if (currentPM.edu_guides != null)
                        {
                            return currentPM.edu_guides.Find((item) => { return item.element_id == eid; });
                        }
                        break;
                    case ElementType.Dynamic:
                        if (currentPM.dynamic_list != null)
                        {
                            return currentPM.dynamic_list.Find((item) => { return item.element_id == eid; });
                        }
                        break;
                }
            }
            return null;
        }

        /// <summary>
        /// Takes a new element id from GetID and creates the target list on demand. The new element
        /// carries the current page id and the logged-in user's id and is appended to that list.
        /// Returns null with no current page, or for ThreeDimensional and Group.
        /// </summary>
        public static ElementBaseModel AddElement(ElementType elementType)
        {
            if (currentPM != null)
            {
                int eid = ConstValues.GetID();
                switch (elementType)
                {
                    case ElementType.Image:
                        if (currentPM.image_list == null)
                        {
                            currentPM.image_list = new List<EImageModel>();
                        }
                        EImageModel eImageModel = new EImageModel(eid, currentPM.page_id) { user_id = UserServices.UserId };
                        currentPM.image_list.Add(eImageModel);
                        return eImageModel;
                    case ElementType.TextBox:
                        if (currentPM.textbox_list == null)
                        {
                            currentPM.textbox_list = new List<ETextBoxModel>();
                        }
                        ETextBoxModel eTextBoxModel = new ETextBoxModel(eid, currentPM.page_id) { user_id = UserServices.UserId };
                        currentPM.textbox_list.Add(eTextBoxModel);
                        return eTextBoxModel;
                    case ElementType.Line:
                        if (currentPM.line_list == null)
                        {
                            currentPM.line_list = new List<ELineModel>();
                        }
                        // A page holds at most one line element. If one already exists, it is
                        // returned unchanged and the id taken above goes unused.
                        if (currentPM.line_list.Count == 0)
                        {
                            ELineModel eLineModel = new ELineModel(eid, currentPM.page_id) { user_id = UserServices.UserId };
                            currentPM.line_list.Add(eLineModel);
                        }
                        return currentPM.line_list[0];
                    case ElementType.RecordVideo:
                        if (currentPM.videos == null)
                        {
                            currentPM.videos = new List<ERecordVideoModel>();
                        }
                        ERecordVideoModel eVideoModel = new ERecordVideoModel(eid, currentPM.page_id) { user_id = UserServices.UserId };
                        currentPM.videos.Add(eVideoModel);
                        return eVideoModel;
                    case ElementType.EduGuide:
                        if (currentPM.edu_guides == null)
                        {
                            currentPM.edu_guides = new List<EduGuideModel>();
                        }
                        EduGuideModel eEduGuideModel = new EduGuideModel(eid, currentPM.page_id) { user_id = UserServices.UserId };
                        currentPM.edu_guides.Add(eEduGuideModel);
                        return eEduGuideModel;
                    case ElementType.ThreeDimensional:
                    case ElementType.Group:
                        Debug.LogWarning("暂不支持");
                        break;
                    case ElementType.Dynamic:
                        if (currentPM.dynamic_list == null)
                        {
                            currentPM.dynamic_list = new List<EDynamicModel>();
                        }
                        EDynamicModel dynamicModel = new EDynamicModel(eid, currentPM.page_id) { user_id = UserServices.UserId };
                        currentPM.dynamic_list.Add(dynamicModel);
                        return dynamicModel;
                }
            }
            return null;
        }

        /// <summary>
        /// Calls the typed overload for each ElementType in enum order and stops at the first true.
        /// False means no list removed the id, or a video's files could not both be deleted.
        /// </summary>
        public static bool DeleteElement(int eid)
        {
            if (currentPM != null)
            {
                bool deleted = false;
                for (int i = 0; i < Enum.GetNames(typeof(ElementType)).Length; i++)
                {
                    deleted = DeleteElement((ElementType)i, eid);
                    if (deleted)
                    {
                        break;
                    }
                }
                return deleted;
            }
            return false;
        }

        public static bool DeleteElement(ElementType elementType, int eid)
        {
            if (currentPM != null)
            {
                // The page is marked altered before the lookup, so is_alter becomes 1 even when
                // nothing matches. Because the overload above calls this for each type, any call
                // with a current page marks it.
                currentPM.is_alter = 1;
                switch (elementType)
                {
                    case ElementType.Image:
                        EImageModel eImage = (EImageModel)GetElement(elementType, eid);
                        if (eImage != null)
                        {
                            currentPM.image_list.Remove(eImage);
                            return true;
                        }
                        break;
                    case ElementType.TextBox:
                        ETextBoxModel eTextBox = (ETextBoxModel)GetElement(elementType, eid);
                        if (eTextBox != null)
                        {
                            currentPM.textbox_list.Remove(eTextBox);
                            return true;
                        }
                        break;
                    case ElementType.RecordVideo:
                        ERecordVideoModel eVideo = (ERecordVideoModel)GetElement(elementType, eid);
                        if (eVideo != null)
                        {
                            currentPM.videos.Remove(eVideo);
                            // The video is already out of the list at this point. A false result
                            // here only means its cover or video file was not deleted.
                            return DeleteLocalRecord(eVideo);
                        }
                        break;
                    case ElementType.EduGuide:
                        EduGuideModel eEduGuide = (EduGuideModel)GetElement(elementType, eid);
                        if (eEduGuide != null)
                        {
                            currentPM.edu_guides.Remove(eEduGuide);
                            return true;
                        }
                        break;
                    case ElementType.Line:
                        // Line elements can't be deleted by id; AddElement keeps a single shared
                        // line per page.
                        Debug.LogWarning("画笔不支持此操作");
                        break;
                    case ElementType.ThreeDimensional:
                    case ElementType.Group:
                        Debug.LogWarning("暂不支持");
                        break;
                    case ElementType.Dynamic:
                        EDynamicModel eDynamic = (EDynamicModel)GetElement(elementType, eid);
                        if (eDynamic != null)
                        {
                            currentPM.dynamic_list.Remove(eDynamic);
                            return true;
                        }
                        break;
                }
            }
            return false;

        }

        /// <summary>
        /// The cover is deleted first. Because of &amp;&amp;, the video file is only tried when the
        /// cover deletion returned true.
        /// </summary>
        private static bool DeleteLocalRecord(ERecordVideoModel videoModel)
        {
            if (videoModel != null)
            {
                return DeleteLocalFile(videoModel.local_cover_path) && DeleteLocalFile(videoModel.local_path);
            }
            return false;
        }

        /// <summary>
        /// True only when the file existed and File.Delete did not throw. A missing file, a null
        /// path or an exception all give false.
        /// </summary>
        private static bool DeleteLocalFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        #endregion

        #region === 操作 CurrentCM 的方法 ===
        /// <summary>
        /// Reads 0 with no courseware open. The setter ignores values of 0 or below, so a platform
        /// can't be cleared through it.
        /// </summary>
        public static int CoursewarePlatform
        {
            get
            {
                if (currentCM != null)
                {
                    return currentCM.platform_type;
                }
                return 0;
            }
            set
            {
                if (currentCM != null && value > 0)
                {
                    currentCM.platform_type = value;
                }
            }
        }
        public static int CoursewareType
        {
            get
            {
                if (currentCM != null)
                {
                    return currentCM.courseware_type;
                }
                return 0;
            }
            set
            {
                if (currentCM != null)
                {
                    currentCM.courseware_type = value;
                }
            }
        }

        /// <summary>
        /// A courseware counts as saved when temp is 0, which SaveCourseware sets after a
        /// successful post. Returns false when none is open.
        /// </summary>
        public static bool IsSaved
        {
            get
            {
                if (currentCM != null)
                {
                    return currentCM.temp == 0;
                }
                return false;
            }
        }

        public static string CoursewareId
        {
            get
            {
                if (currentCM != null)
                {
                    return currentCM.courseware_id;
                }
                return null;
            }
        }

        /// <summary>
        /// Null or empty names are ignored, so the existing name stays.
        /// </summary>
        public static string CoursewareName
        {
            get
            {
                if (currentCM != null)
                {
                    return currentCM.courseware_name;
                }
                return null;
            }
            set
            {
                if (!string.IsNullOrEmpty(value) && currentCM != null)
                {
                    currentCM.courseware_name = value;
                }
            }
        }

        /// <summary>
        /// Write-only. Null or empty URLs are ignored.
        /// </summary>
        public static string CoursewareThumUrl { set { if (currentCM != null && !string.IsNullOrEmpty(value)) { currentCM.thum_url = value; } } }

        /// <summary>
        /// Reading this also writes the page id count into currentCM.total, so the model's total
        /// tracks page_ids. For example, with 4 ids, total becomes 4 and 4 is returned.
        /// </summary>
        public static int PageTotal
        {
            get
            {
                if (currentCM != null && PageIdList != null)
                {
                    currentCM.total = PageIdList.Count;
                    return currentCM.total;
                }
                return 0;
            }
        }

        /// <summary>
        /// -1 is returned when no courseware is open; the setter does nothing in that case.
        /// </summary>
        public static int CoursewareUserId
        {
            get
            {
                if (currentCM != null)
                {
                    return currentCM.user_id;
                }
                return -1;
            }
            set
            {
                if (currentCM != null)
                {
                    currentCM.user_id = value;
                }
            }
        }

        /// <summary>
        /// The getter returns the courseware's own list, so changes a caller makes to it change the
        /// courseware directly. Returns null with no courseware or no ids.
        /// </summary>
        public static List<string> PageIdList
        {
            get
            {
                if (currentCM != null && currentCM.page_ids != null)
                {
                    return currentCM.page_ids;
                }
                return null;
            }
            set
            {
                if (currentCM != null)
                {
                    // Entries are copied into the existing list, so the deck never shares the
                    // caller's list; they are taken first, as value may be that list itself. A
                    // null value throws.
                    List<string> ids = new List<string>(value);
                    currentCM.page_ids.Clear();
                    for (int i = 0; i < ids.Count; i++)
                    {
                        currentCM.page_ids.Add(ids[i]);
                    }
                }
            }
        }

        public static bool IsCreateOrOpeningCM { get; set; }
        #endregion

        #region === CRUD Courseware ===


        /// <summary>
        /// Uses the theme's id and url for the first page.
        /// </summary>
        public static void CreateCourseware(ThemeModel model)
        {
            CreateCourseware(model.theme_id, model.url);
        }

        /// <summary>
        /// Builds a new courseware locally with one page and opens it for editing; the server is
        /// not contacted. The page goes into page_list.data and page_ids. OpenCourseware then
        /// empties page_list.data on its copy and keeps the page in pageModelDic instead.
        /// </summary>
        public static void CreateCourseware(int themeId, string themeUrl)
        {
            CoursewareModel newCM = new CoursewareModel(ConstValues.GenerateID());
            newCM.user_id = UserServices.UserId;

            PageModel pageModel = CreatePageModel(themeId, themeUrl);
            newCM.page_ids.Add(pageModel.page_id);
            newCM.page_list.data.Add(pageModel);

            OpenCourseware(newCM, pageModel, false);
        }

        /// <summary>
        /// Fetches the courseware record, keeps it as serverCM, then fetches and opens the
        /// requested page. Any failure goes through OnOpenCoursewareFailed, which also returns to
        /// Home.
        /// </summary>
        public static void OpenCourseware(string cmId, string pageId)
        {
            DialogueManager.Instance.OpenDialogue(EnumDialogue.Loading);  //开启加载窗

            string url = Config.Url(Config.API.coursewareInfo) + "/" + cmId;
            HttpHelper.SendRequest<CoursewareModel>(url, (cJsonModel) =>
            {
                if (cJsonModel != null && cJsonModel.result != null)
                {
                    serverCM = cJsonModel.result;
                    OpenCoursewareFromDB(pageId);
                }
                else
                {
                    OnOpenCoursewareFailed("Courseware: Data is Null");
                }


            }, (error) =>
            {
                OnOpenCoursewareFailed("Courseware: " + error);
            }, HTTPMethods.Get);
        }

        /// <summary>
        /// Same fetches as OpenCourseware(string, string), but the record is kept in a local rather
        /// than serverCM, and the open raises OnReviewCourseware.
        /// </summary>
        public static void ReviewCourseware(string cmId, string pageId)
        {
            DialogueManager.Instance.OpenDialogue(EnumDialogue.Loading);  //开启加载窗

            string url = Config.Url(Config.API.coursewareInfo) + "/" + cmId;
            HttpHelper.SendRequest<CoursewareModel>(url, (cJsonModel) =>
            {
                if (cJsonModel != null && cJsonModel.result != null)
                {
                    CoursewareModel cwModel = cJsonModel.result;
                    GetPageModelFromDB(pageId, (pageModel) =>
                    {
                        OpenCourseware(cwModel, pageModel, true);
                    }, (error) =>
                    {
                        OnOpenCoursewareFailed("Page: " + error);
                    });
                }
                else
                {
                    OnOpenCoursewareFailed("Courseware: Data is Null");
                }
            }, (error) =>
            {
                OnOpenCoursewareFailed("Courseware: " + error);
            }, HTTPMethods.Get);
        }

        /// <summary>
        /// Copies the template courseware for userId, then opens the copy at pageIndex.
        /// </summary>
        public static void OpenTemplate(string cmId, int pageIndex, int userId)
        {
            DialogueManager.Instance.OpenDialogue(EnumDialogue.Loading);  //开启加载窗

            CoursewareHelper.CopyCourseware(cmId, userId, (cwModel) =>
            {
                // Index 2 needs at least 3 page ids. With too few ids, the new copy is deleted
                // from the server and the open fails; the delete's outcome is only logged.
                if (cwModel.page_ids != null && cwModel.page_ids.Count > pageIndex)
                {
                    serverCM = cwModel;
                    string pageId = cwModel.page_ids[pageIndex];
                    OpenCoursewareFromDB(pageId);
                }
                else
                {
                    CoursewareHelper.DeleteCourseware(cwModel.courseware_id, (code, msg) =>
                    {
                        Debug.LogWarning(code + msg);
                    });
                    OnOpenCoursewareFailed("Courseware: Index out of PageList ");
                }

            }, (error) =>
            {
                OnOpenCoursewareFailed("Courseware: " + error);
            });
        }

        /// <summary>
        /// serverCM is read when the page arrives, not when this is called, so it must not change
        /// in between.
        /// </summary>
        private static void OpenCoursewareFromDB(string pageId)
        {
            GetPageModelFromDB(pageId, (pageModel) =>
            {
                OpenCourseware(serverCM, pageModel);
            }, error =>
            {
                OnOpenCoursewareFailed("Page: " + error);
            });
        }

        /// <summary>
        /// Every successful open ends here. ClearData has already emptied pageModelDic, including
        /// the entry GetPageModelFromDB just added, so the Add below does not meet that key again.
        /// </summary>
        private static void OpenCourseware(CoursewareModel sourceCM, PageModel targetPage, bool isReview = false)
        {
            ClearData();
            if (sourceCM != null && targetPage != null)
            {
                currentCM = JsonUtil.Copy(sourceCM);
                if (currentCM.page_list != null)
                {
                    // The working courseware keeps only page ids; page objects live in
                    // pageModelDic.
                    currentCM.page_list.data.Clear();
                }

                currentPM = JsonUtil.Copy(targetPage);
                if (pageModelDic == null)
                {
                    pageModelDic = new Dictionary<string, PageModel>();
                }
                pageModelDic.Add(currentPM.page_id, currentPM);

                if (!isReview)
                {
                    OnOpenedCourseware?.Invoke(sourceCM, targetPage);
                }
                else
                {
                    OnReviewCourseware?.Invoke(sourceCM, targetPage);
                }
            }
            else
            {
                // Each part is True when that argument is null. For example, a missing page gives
                // "Courseware: False Page: True".
                OnOpenCoursewareFailed("Courseware: " + (sourceCM == null) + " Page: " + (targetPage == null));
            }
        }

        /// <summary>
        /// Stamps the platform and the current user on the courseware, then posts it. On success,
        /// it builds a local copy whose pages come from pageModelDic in the order of the returned
        /// page ids, all marked temp 0.
        /// </summary>
        public static void SaveCourseware(UnityAction<int, string> onComple)
        {
            CoursewarePlatform = (int)Config.Platform;
            CoursewareUserId = UserServices.UserId;
            CoursewareHelper.Courseware(Config.Url(Config.API.courseware), currentCM, (tempCM) =>
            {
                currentCM.temp = 0;
                tempCM.page_list = new Result<PageModel>()
                {
                    data = new List<PageModel>()
                };
                tempCM.temp = 0;

                // Ids with no dictionary entry are left out of the local copy's page list.
                for (int i = 0; i < tempCM.page_ids.Count; i++)
                {
                    string pageId = tempCM.page_ids[i];
                    if (pageModelDic.ContainsKey(pageId))
                    {
                        PageModel pm = pageModelDic[pageId];
                        pm.temp = 0;
                        tempCM.page_list.data.Add(pm);
                    }
                }


                CoursewareHelper.SaveCoursewareToLocal(tempCM, (state, msg) =>
                {
                    if (state)
                    {
                        Debug.Log("写入本地成功：" + msg);
                    }
                    else
                    {
                        Debug.Log("写入本地失败：" + msg);
                    }
                });

                // Success is reported right after the local write is started and does not depend
                // on its result.
                onComple(1, "OK");
            }, (error) =>
            {
                Debug.LogError("Sava Failed : " + error);
                onComple(-1, "Sava Failed : " + error);
            });
        }

        /// <summary>
        /// Saves the current page first and clears its altered flag, then saves the courseware. If
        /// the page save fails, the courseware is not saved and onComple gets -1.
        /// </summary>
        public static void SaveCoursewareWithPage(UnityAction<int, string> onComple)
        {
            CoursewareHelper.SavePage(currentPM, (savedPage) =>
            {
                currentPM.is_alter = 0;
                SaveCourseware(onComple);
            }, (error) =>
            {
                Debug.LogError("Sava Failed : " + error);
                onComple(-1, "Sava Failed : " + error);
            });
        }
        #endregion

        #region === CRUD Page ===
        /// <summary>
        /// Reads 0 with no page. Values of 0 or below are ignored by the setter.
        /// </summary>
        public static int CurrentPagePlatform
        {
            get
            {
                if (currentPM != null)
                {
                    return currentPM.platform_type;
                }
                return 0;
            }
            set
            {
                if (currentPM != null && value > 0)
                {
                    currentPM.platform_type = value;
                }
            }
        }

        /// <summary>
        /// Null or empty versions are ignored.
        /// </summary>
        public static string CurrentPagePlatformVersion
        {
            get
            {
                if (currentPM != null)
                {
                    return currentPM.platform_version;
                }
                return null;
            }
            set
            {
                if (currentPM != null && !string.IsNullOrEmpty(value))
                {
                    currentPM.platform_version = value;
                }
            }
        }

        /// <summary>
        /// Only a real change marks the page altered. string.Equals also handles null on either
        /// side.
        /// </summary>
        public static string CurrentPageNote
        {
            get
            {
                return currentPM == null ? null : currentPM.note;
            }
            set
            {
                if (currentPM != null && !string.Equals(currentPM.note, value))
                {
                    IsAlter = true;
                    currentPM.note = value;
                }
            }
        }

        public static int CurrentPageSoundId
        {
            get
            {
                return currentPM == null ? 0 : currentPM.sound_id;
            }
            // Unlike the note, this and the setters below mark the page altered even when the
            // value is the same.
            set
            {
                if (CurrentPM != null)
                {
                    IsAlter = true;
                    currentPM.sound_id = value;
                }
            }
        }

        public static string CurrentPageSoundUrl
        {
            get
            {
                return currentPM == null ? null : currentPM.sound_url;
            }
            set
            {
                if (currentPM != null)
                {
                    IsAlter = true;
                    currentPM.sound_url = value;
                }
            }
        }

        /// <summary>
        /// is_play is inverted: 0 means play. For example, setting true stores 0, and reading
        /// is_play 1 gives false.
        /// </summary>
        public static bool CurrentIsPlay
        {
            get
            {
                return currentPM == null ? false : currentPM.is_play == 0;
            }
            set
            {
                if (currentPM != null)
                {
                    IsAlter = true;
                    currentPM.is_play = value ? 0 : 1;
                }
            }
        }

        public static int CurrentVolume
        {
            get
            {
                return currentPM == null ? 0 : currentPM.volume;
            }
            set
            {
                if (currentPM != null)
                {
                    IsAlter = true;
                    currentPM.volume = value;
                }
            }
        }


        public static string CurrentPageEffect
        {
            get
            {
                return currentPM == null ? null : currentPM.effect_ids;
            }
            set
            {
                if (currentPM != null)
                {
                    currentPM.effect_ids = value;
                    IsAlter = true;
                }
            }
        }

        /// <summary>
        /// Only is_alter 1 reads as true; any other stored value reads as false.
        /// </summary>
        public static bool IsAlter
        {
            get
            {
                return currentPM != null && currentPM.is_alter == 1;
            }
            set
            {
                if (currentPM != null)
                {
                    currentPM.is_alter = value ? 1 : 0;
                }
            }
        }


        /// <summary>
        /// Updates the stored page with the incoming one's single line URL and clears its altered
        /// flag. The stored page must already have a line element, and pageModelDic must exist.
        /// </summary>
        public static void ChangePage(PageModel page)
        {
            string pageId = page.page_id;
            if (pageModelDic.ContainsKey(pageId))
            {
                PageModel pm = pageModelDic[pageId];

                if (page.line_list != null && page.line_list.Count == 1)
                {
                    pm.line_list[0].url = page.line_list[0].url;
                }
                pm.is_alter = 0;
            }
        }

        /// <summary>
        /// Fetches a page from the server and fills any null element list with an empty one, so
        /// later code such as CopyPage can loop over them. Both errors are logged and passed to
        /// errorCallback.
        /// </summary>
        public static void GetPageModelFromDB(string pageId, UnityAction<PageModel> callback,
            UnityAction<string> errorCallback)
        {
            string url = Config.Url(Config.API.page) + "/" + pageId;
            HttpHelper.SendRequest<PageModel>(url, (jsonModel) =>
            {
                if (jsonModel != null && jsonModel.result != null)
                {
                    PageModel pageModel = jsonModel.result;
                    if (pageModel.image_list == null)
                    {
                        pageModel.image_list = new List<EImageModel>();
                    }
                    if (pageModel.line_list == null)
                    {
                        pageModel.line_list = new List<ELineModel>();
                    }
                    if (pageModel.textbox_list == null)
                    {
                        pageModel.textbox_list = new List<ETextBoxModel>();
                    }
                    if (pageModel.videos == null)
                    {
                        pageModel.videos = new List<ERecordVideoModel>();
                    }
                    if (pageModel.edu_guides == null)
                    {
                        pageModel.edu_guides = new List<EduGuideModel>();
                    }
                    if (pageModel.dynamic_list == null)
                    {
                        pageModel.dynamic_list = new List<EDynamicModel>();
                    }

                    if (pageModelDic == null)
                    {
                        pageModelDic = new Dictionary<string, PageModel>();
                    }

                    // An existing entry is kept, so the callback may receive a different object
                    // from the one stored under that id.
                    if (!pageModelDic.ContainsKey(pageModel.page_id))
                    {
                        pageModelDic.Add(pageModel.page_id, pageModel);
                    }
                    callback(pageModel);
                }
                else
                {
                    Debug.LogError("Page Data is Null");
                    errorCallback("Page Data is Null");
                }
            }, (error) =>
            {
                Debug.LogError("Page：" + error);
                errorCallback("Page：" + error);
            }, HTTPMethods.Get);
        }

        /// <summary>
        /// Uses the local copy's page when its version is at least the server's and the page is
        /// found there; otherwise the server is asked. The local path needs pageModelDic to exist
        /// already.
        /// </summary>
        public static void GetPageModel(string pageId, UnityAction<PageModel> callback,
            UnityAction<string> errorCallback)
        {
            if (IsLocalPage(pageId))
            {
                PageModel pageModel = localCM.page_list.data.Find((item) => { return pageId == item.page_id; });

                if (pageModel != null)
                {
                    if (!pageModelDic.ContainsKey(pageId))
                    {
                        pageModelDic.Add(pageId, pageModel);
                    }
                    callback(pageModel);
                    return;
                }
            }

            GetPageModelFromDB(pageId, callback, errorCallback);
        }


        /// <summary>
        /// Set Current Page ，如果成功切换当前页返回 true ； 如果 CM是本身，返回 False
        /// </summary>
        public static bool SetCurrentPage(string pageId)
        {
            // Unlike the private overload, this switches without saving an altered page. It
            // returns false when the page isn't in the dictionary.
            if (pageModelDic.ContainsKey(pageId))
            {
                if (currentPM == null)
                {
                    currentPM = pageModelDic[pageId];
                    return true;
                }
                else
                {
                    if (!currentPM.page_id.Equals(pageId))
                    {
                        currentPM = pageModelDic[pageId];
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Stores a copy, so the object passed in is not tracked. An existing dictionary entry for
        /// that id is replaced.
        /// </summary>
        public static void SetCurrentPage(PageModel pageModel)
        {
            currentPM = JsonUtil.Copy(pageModel);
            string pageId = currentPM.page_id;
            if (pageModelDic.ContainsKey(pageId))
            {
                pageModelDic[pageId] = currentPM;
            }
            else
            {
                pageModelDic.Add(pageId, currentPM);
            }
        }

        /// <summary>
        /// The callback's bool is true when the page had to be fetched first, and false when it was
        /// already loaded.
        /// </summary>
        public static void OpenPage(string pageId, UnityAction<PageModel, bool> callback, UnityAction<string> errorCallback,
            byte[] textureBytes)
        {
            if (pageModelDic != null && pageModelDic.ContainsKey(pageId))
            {
                SetCurrentPage(pageId, (pModel) =>
                {
                    callback(pModel, false);
                }, errorCallback, textureBytes);
            }
            else
            {
                GetPageModel(pageId, (tempPage) =>
                {
                    SetCurrentPage(pageId, (pModel) =>
                    {
                        callback(pModel, true);
                    }, errorCallback, textureBytes);
                }, errorCallback);
            }
        }

        /// <summary>
        /// When there is no current page, or the current page is unaltered, the switch is
        /// immediate. pageModelDic must hold pageId by now.
        /// </summary>
        private static void SetCurrentPage(string pageId, UnityAction<PageModel> callback,
            UnityAction<string> errorCallback, byte[] textureBytes)
        {
            if (currentPM != null)
            {
                // Asking for the current page returns it as it is, with no save.
                if (pageId.Equals(currentPM.page_id))
                {
                    callback(currentPM);
                }
                else
                {
                    // An altered page is saved before the switch, after its new thumbnail is
                    // uploaded when there are thumbnail bytes; without them it keeps its icon.
                    // currentPM moves to the new page only inside the save callback, so on a
                    // failure the old page stays current with is_alter still 1.
                    if (currentPM.is_alter == 1)
                    {
                        // The target is read from the dictionary only after the save succeeds.
                        void SaveAndSwitch()
                        {
                            CoursewareHelper.SavePage(currentPM, (savedPage) =>
                            {
                                currentPM.is_alter = 0;
                                currentPM = pageModelDic[pageId];
                                callback(currentPM);
                            }, errorCallback);
                        }
                        if (textureBytes != null && textureBytes.Length > 0)
                        {
                            OssServices.RxPutObjectFromBytesInThread(textureBytes, ".png").Subscribe(url =>
                            {
                                currentPM.icon_url = url;
                                SaveAndSwitch();
                            }, error =>
                            {
                                // If the thumbnail upload fails, the page is neither saved nor
                                // switched.
                                errorCallback(error.Message);
                            });
                        }
                        else
                        {
                            SaveAndSwitch();
                        }
                    }
                    else
                    {
                        currentPM = pageModelDic[pageId];
                        callback(currentPM);
                    }
                }
            }
            else
            {
                currentPM = pageModelDic[pageId];
                callback(currentPM);
            }
        }

        /// <summary>
        /// Returns the stored page object, or null when the id isn't loaded.
        /// </summary>
        public static PageModel RefreshPage(string pageId)
        {
            if (pageModelDic != null && pageModelDic.ContainsKey(pageId))
            {
                return pageModelDic[pageId];
            }
            return null;
        }

        /// <summary>
        /// Appends a new page at the end of the page id list without making it current. It is added
        /// to the dictionary only if the dictionary already exists. Returns null with no courseware
        /// open.
        /// </summary>
        public static PageModel IncreasePage(int themeId, string themeUrl = null, string themeColor = null)
        {
            if (currentCM != null)
            {
                PageModel pageModel = CreatePageModel(themeId, themeUrl, themeColor);

                if (pageModelDic != null)
                {
                    pageModelDic.Add(pageModel.page_id, pageModel);
                }

                currentCM.page_ids.Add(pageModel.page_id);
                return pageModel;
            }

            return null;
        }


        /// <summary>
        /// Duplicates the current page under a new id and appends it to the end of the page list;
        /// the current page stays current. All six element lists must be non-null, as
        /// GetPageModelFromDB makes them.
        /// </summary>
        public static PageModel CopyPage()
        {
            if (currentPM != null)
            {
                PageModel copyPageModel = JsonUtil.Copy(currentPM);

                string pageId = ConstValues.GenerateID();
                copyPageModel.page_id = pageId;
                // The copy is marked altered and temp 1 so it is saved as a new page. Its replay
                // path is cleared.
                copyPageModel.is_alter = 1;
				copyPageModel.temp = 1;
                copyPageModel.replay_path = string.Empty;

                // Every element gets a fresh id and the new page id, so no element is shared with
                // the source page.
                for (int i = 0; i < copyPageModel.image_list.Count; i++)
                {
                    copyPageModel.image_list[i].element_id = ConstValues.GetID();
                    copyPageModel.image_list[i].page_id = pageId;
                }

                for (int i = 0; i < copyPageModel.textbox_list.Count; i++)
                {
                    copyPageModel.textbox_list[i].element_id = ConstValues.GetID();
                    copyPageModel.textbox_list[i].page_id = pageId;
                }

                for (int i = 0; i < copyPageModel.line_list.Count; i++)
                {
                    copyPageModel.line_list[i].element_id = ConstValues.GetID();
                    copyPageModel.line_list[i].page_id = pageId;
                }


                for (int i = 0; i < copyPageModel.dynamic_list.Count; i++)
                {
                    copyPageModel.dynamic_list[i].element_id = ConstValues.GetID();
                    copyPageModel.dynamic_list[i].page_id = pageId;
                }


                for (int i = 0; i < copyPageModel.edu_guides.Count; i++)
                {
                    copyPageModel.edu_guides[i].element_id = ConstValues.GetID();
                    copyPageModel.edu_guides[i].page_id = pageId;
                }


                for (int i = 0; i < copyPageModel.videos.Count; i++)
                {
                    copyPageModel.videos[i].element_id = ConstValues.GetID();
                    copyPageModel.videos[i].page_id = pageId;
                }

                // Returns null when there is no current page.
                pageModelDic.Add(copyPageModel.page_id, copyPageModel);
                currentCM.page_ids.Add(copyPageModel.page_id);
                return copyPageModel;
            }

            return null;
        }

        /// <summary>
        /// Before removing a page locally, records its deletion on the server, except when the page
        /// was never saved. If the page isn't loaded, it only logs, and neither callback runs.
        /// </summary>
        public static void DeletePage(string pageId, UnityAction callback, UnityAction<string> errorCallback)
        {
            if (pageModelDic != null && pageModelDic.ContainsKey(pageId))
            {
                PageModel pm = pageModelDic[pageId];
                // temp 0 (saved) becomes 2, and temp 1 with is_alter 0 becomes -1; both are then
                // sent with SavePage. Other temp values are sent unchanged.
                switch (pm.temp)
                {
                    case 0:
                        pm.temp = 2;
                        break;
                    case 1:
                        switch (pm.is_alter)
                        {
                            case 0:
                                pm.temp = -1;
                                break;
                            case 1:
                                // A temp 1 page that is still altered is removed locally with no
                                // server call.
                                DeletePage(pageId);
                                callback();
                                return;
                        }
                        break;
                }
                // The page is removed locally only when the save returns a model. A null model or
                // a failure reports an error and leaves the page in place.
                CoursewareHelper.SavePage(pm, model =>
                {
                    if (model != null)
                    {
                        DeletePage(pageId);
                        callback();
                    }
                    else
                    {
                        errorCallback("Delete Page is Not Found !");
                    }
                }, error =>
                {
                    errorCallback(error);
                });
            }
            else
            {
                Debug.LogError("Delete Page is Not Found !");
            }
        }

        /// <summary>
        /// Removes the id from the dictionary and the page id list but leaves currentPM as is, even
        /// if it is this page. A courseware must be open.
        /// </summary>
        private static void DeletePage(string pageId)
        {
            if (pageModelDic.ContainsKey(pageId))
            {
                pageModelDic.Remove(pageId);
            }
            if (currentCM.page_ids.Contains(pageId))
            {
                currentCM.page_ids.Remove(pageId);
            }
        }
        #endregion
    }
}
