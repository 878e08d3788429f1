/*
 * Shows one paged content list in a three-column vertical GridAndLoop that recycles its tiles. The
 * serialized modelType picks which service loads the pages and which cached list the tiles read.
 * Start wires up the grid and loads page 1, and InitCallBack creates the tiles and sets the item
 * count. As the grid recycles tiles, OnInitializeItem asks for the next 30-item page when a page
 * boundary comes into view. The load callback then refills every tile recorded in shownItems. A
 * user change clears the tiles and the record; only a login reloads page 1.
 */
using System.Collections.Generic;
using BELREDOR.Dialogue;
using BELREDOR.PB;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    public class HomeUserMoreContent : MonoBehaviour
    {
        /// <summary>
        /// Taken from this GameObject in Start, so a GridAndLoop must sit on the same object.
        /// </summary>
        GridAndLoop grid;
        ScrollRect scroll;
        public ScrollRect userSpaceScroll;

        [SerializeField]
        LoadModelType modelType;
        /// <summary>
        /// The highest page number already requested; OnInitializeItem compares against it so that
        /// a page is never requested twice.
        /// </summary>
        int loadPageId = 1;
        // The item each tile was last given, to fill the tiles that came into view before their page.
        readonly Dictionary<GameObject, int> shownItems = new Dictionary<GameObject, int>();

        // Use this for initialization
        void Start()
        {
            grid = GetComponent<GridAndLoop>();
            // The callback is assigned before the first load, so every tile the grid positions is
            // filled through OnInitializeItem.
            grid.onInitializeItem = OnInitializeItem;
            grid.arrangeType = GridAndLoop.ArrangeType.Vertical;
            grid.ConstraintCount = 3;
            // The parent ScrollRect is what OnInitializeItem disables while a page is loading.
            scroll = GetComponentInParent<ScrollRect>();

            UserServices.OnUserChanged += OnUserChange;
            FirstInit();
        }

        private void OnDestroy()
        {
            UserServices.OnUserChanged -= OnUserChange;
        }

        private void FirstInit()
        {
            loadPageId = 1;
            // Page 1 goes through InitCallBack, which creates the tiles; later pages only refill
            // existing tiles.
            LoadNextPageModel(1, InitCallBack);
        }

        private void InitCallBack(EnumLoadState state, int count)
        {
            switch (state)
            {
                case EnumLoadState.OK:
                case EnumLoadState.More:
                    // Activity picture books use their own prefab, and every other type shares the
                    // item prefab.
                    string item_path = @"Prefabs/HomeManager/" + (modelType == LoadModelType.ActivityPB ? "ActivityPBPrefab" : "PBItemPrefab");
                    // At most 21 items are created because the grid recycles them; e.g. 40 results
                    // still create 21 objects, with maxIndex 40, the item count the grid takes.
                    for (int i = 0; i < (count > 21 ? 21 : count); i++)
                    {
                        GameObject obj = Instantiate(Resources.Load<GameObject>(item_path), grid.transform);
                        InitItemModel(obj, i);
                    }
                    // count is the number of results the service reports, which can exceed the 21
                    // tiles created.
                    grid.maxIndex = count;
                    grid.enabled = true;
                    break;
                case EnumLoadState.Fail:
                case EnumLoadState.Error:
                    // On Fail or Error no tiles are created, and an error dialogue is shown with
                    // detail texts at indices -1 and 0.
                    DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowError, null);
                    DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, -1, "获取数据失败！");
                    DialogueManager.Instance.ShowDetail(EnumDialogue.ShowError, 0, "关闭");
                    break;
            }
        }

        public void OnUserChange(bool isLogin)
        {
            // Clearing runs on both login and logout, so a logged-out view is left empty.
            ContentClear();
            if (isLogin)
            {
                FirstInit();
            }
        }

        private void ContentClear()
        {
            int count = grid.transform.childCount;
            for (int i = 0; i < count; i++)
            {
                DestroyImmediate(grid.transform.GetChild(0).gameObject);
            }
            grid.maxIndex = 0;
            // The grid is re-enabled with maxIndex 0 so that the next InitCallBack starts from an
            // empty grid.
            grid.enabled = true;
            shownItems.Clear();
        }

        private void OnInitializeItem(GameObject item, int wrapIndex, int realIndex)
        {
            // Each page holds 30 items, so realIndex 30 gives page index 1. Since loadPageId is 1,
            // page 2 is requested and loadPageId becomes 2. realIndex 60 then requests page 3,
            // while scrolling back to 30 only unloads assets. realIndex 0 never triggers a load.
            int i = realIndex / 30;
            if (realIndex != 0 && realIndex % 30 == 0)
            {
                Resources.UnloadUnusedAssets();
                if (i >= loadPageId)
                {
                    // Scrolling is disabled until the page arrives, whatever state the load
                    // returns, so no more items past the cached data come into view in the
                    // meantime; the tiles already in view are filled when it arrives.
                    scroll.enabled = false;
                    // The callback ignores the state and count it receives, and refills every
                    // recorded tile from the cache.
                    LoadNextPageModel(i + 1, (state, count) =>
                    {
                        scroll.enabled = true;
                        foreach (var shown in shownItems)
                        {
                            InitItemModel(shown.Key, shown.Value);
                        }
                    });
                    // loadPageId is raised as soon as the request is made, so tiles that reach the
                    // same boundary before the reply do not request the page again.
                    loadPageId = i + 1;
                }
            }
            // Items past the cached data are left unchanged by InitItemModel's bounds checks
            // until their page arrives.
            shownItems[item] = realIndex;
            InitItemModel(item, realIndex);
        }

        /// <summary>
        /// Courseware and PictureBooks share one service call, told apart by the last argument -1
        /// or 1. InitItemModel reads the same values as CoursewareDic keys. The activity calls take
        /// the page number after the callback.
        /// </summary>
        private void LoadNextPageModel(int page, UnityAction<EnumLoadState, int> callbalk)
        {
            switch (modelType)
            {
                case LoadModelType.Courseware:
                    HomeServices.LoadCourseware(UserServices.UserId, page, callbalk, -1);
                    break;
                case LoadModelType.PictureBooks:
                    HomeServices.LoadCourseware(UserServices.UserId, page, callbalk, 1);
                    break;
                case LoadModelType.Videos:
                    HomeServices.LoadVideos(UserServices.UserId, page, callbalk);
                    break;
                case LoadModelType.Collect:
                    HomeServices.LoadCollectCourseware(UserServices.UserId, page, callbalk);
                    break;
                case LoadModelType.ActivityPB:
                    ActivityServices.LoadActivityWork(UserServices.UserId, callbalk, page);
                    break;
                case LoadModelType.ActivityVideos:
                    ActivityServices.LoadActivityVideo(UserServices.UserId, callbalk, page);
                    break;
            }
        }

        /// <summary>
        /// Reads from the service caches that LoadNextPageModel fills. Each branch checks the index
        /// against the cached count first, so a tile beyond the loaded data is left untouched.
        /// </summary>
        private void InitItemModel(GameObject item, int realIndex)
        {
            switch (modelType)
            {
                case LoadModelType.Courseware:
                    if (realIndex < HomeServices.CoursewareDic[-1].data.Count)
                    {
                        item.GetComponent<RHomeItemTrigger>().Intialize(scroll, userSpaceScroll, HomeServices.CoursewareDic[-1].data[realIndex], true);
                    }
                    break;
                case LoadModelType.PictureBooks:
                    if (realIndex < HomeServices.CoursewareDic[1].data.Count)
                    {
                        item.GetComponent<RHomeItemTrigger>().Intialize(scroll, userSpaceScroll, HomeServices.CoursewareDic[1].data[realIndex], true);
                    }
                    break;
                case LoadModelType.Videos:
                    if (realIndex < HomeServices.VideoList.data.Count)
                    {
                        item.GetComponent<RHomeItemTrigger>().Intialize(scroll, userSpaceScroll, HomeServices.VideoList.data[realIndex]);
                    }
                    break;
                case LoadModelType.Collect:
                    if (realIndex < HomeServices.CollectList.data.Count)
                    {
                        item.GetComponent<RHomeItemTrigger>().Intialize(scroll, userSpaceScroll, HomeServices.CollectList.data[realIndex], true);
                    }
                    break;
                case LoadModelType.ActivityPB:
                    // Activity data is cached per user id, so the list read here belongs to the
                    // current user.
                    if (realIndex < ActivityServices.ActivityWork[UserServices.UserId].data.Count)
                    {
                        item.GetComponent<RHomeItemTrigger>().Intialize(scroll, userSpaceScroll, ActivityServices.ActivityWork[UserServices.UserId].data[realIndex]);
                    }
                    break;
                case LoadModelType.ActivityVideos:
                    if (realIndex < ActivityServices.ActivityVideos[UserServices.UserId].data.Count)
                    {
                        item.GetComponent<RHomeItemTrigger>().Intialize(scroll, userSpaceScroll, ActivityServices.ActivityVideos[UserServices.UserId].data[realIndex]);
                    }
                    break;
            }
        }

        /// <summary>
        /// modelType is serialized, so each list instance picks its content type in the inspector.
        /// </summary>
        enum LoadModelType
        {
            Courseware, PictureBooks, Videos, Collect, ActivityPB, ActivityVideos
        }
    }
}
