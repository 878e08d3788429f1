/*
 * Exercises the home screens (daily, user, activity, cover picker, title edit, video player,
 * sharing and the home manager) against the backend by building each component in code, providing
 * the prefabs it loads from Resources and calling its own handlers. Wire and Part stand in for the
 * scene editor: they walk a component's fields by reflection and give each empty reference field a
 * fresh object, going down into the app's own components to a fixed depth, so start-up code finds
 * the references it expects. Built and Provide make components inactive and wired, and Row makes
 * the scroll grids the screens fill. Tests that change shared state (API paths, store rows, static
 * flags) put it back in finally blocks, and Dispose resets Time.timeScale.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using BELREDOR.Courseware;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using cn.sharesdk.unity3d;
using RenderHeads.Media.AVProVideo.Demos;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PictureBooks.Tests
{
    /// <summary>The home screens (jobs H1..H9) driven through their own handlers against the backend stand-in.</summary>
    public class HomeScreenTests : ServiceTest
    {
        /// <summary>
        /// Wires a component as the scene's editor would: each reference field the scene sets (public
        /// or [SerializeField], still empty) gets an object of its own under the component, an array
        /// five of them; a button or other control gets a label as its first child, and a component
        /// of the app other than a picture is wired in turn.
        /// </summary>
        internal static T Wire<T>(T component, int depth = 2) where T : Component
        {
            // Walks from the concrete type up to, but not including, MonoBehaviour; DeclaredOnly
            // makes each level report only its own fields, so none is handled twice.
            for (Type type = component.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // For an array field the element type decides whether it is wired.
                    Type part = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
                    // Only fields Unity would serialize count: public or marked SerializeField,
                    // and not NonSerialized.
                    bool wired = field.IsPublic || field.IsDefined(typeof(SerializeField));
                    // References are textures, GameObjects and component types that can be
                    // instantiated; abstract component types are skipped since AddComponent cannot
                    // create them.
                    bool reference = typeof(Texture).IsAssignableFrom(part) || part == typeof(GameObject) || (typeof(Component).IsAssignableFrom(part) && !part.IsAbstract);
                    // A field that already holds a value, set by the component or by an earlier
                    // Wire, is left alone, which lets callers set fields before wiring.
                    if (!wired || field.IsDefined(typeof(NonSerializedAttribute)) || !reference || field.GetValue(component) != null)
                    {
                        continue;
                    }
                    // Arrays get five elements, single fields one; both go through the same loop
                    // and a single field takes element 0.
                    Array parts = Array.CreateInstance(part, field.FieldType.IsArray ? 5 : 1);
                    for (int i = 0; i < parts.Length; i++)
                    {
                        // Each object is named after the field plus its index, so a field slots
                        // gets slots0 to slots4.
                        parts.SetValue(Part(component.transform, field.Name + i, part, depth), i);
                    }
                    field.SetValue(component, field.FieldType.IsArray ? parts : parts.GetValue(0));
                }
            }
            return component;
        }

        /// <summary>
        /// Makes one value for Wire: a new 2×2 texture for texture fields, otherwise a child object
        /// with a RectTransform under parent carrying the requested component.
        /// </summary>
        private static object Part(Transform parent, string name, Type type, int depth)
        {
            if (typeof(Texture).IsAssignableFrom(type))
            {
                return new Texture2D(2, 2);
            }
            var go = new GameObject(name, typeof(RectTransform));
            // worldPositionStays false keeps the child's local values, so it sits at the parent's
            // origin.
            go.transform.SetParent(parent, false);
            if (type == typeof(GameObject))
            {
                return go;
            }
            // Controls get a Text child before the component is added, so an InputField's
            // textComponent or a Dropdown's captionText can point at it; other types get null.
            Text label = typeof(Selectable).IsAssignableFrom(type) ? Ui("label", go.transform, typeof(Text)).GetComponent<Text>() : null;
            // GetComponent first: a RectTransform field gets the one the object was made with, as
            // a second one cannot be added.
            Component component = go.GetComponent(type) ?? go.AddComponent(type);
            if (component is InputField input)
            {
                input.textComponent = label;
            }
            if (component is Dropdown dropdown)
            {
                dropdown.captionText = label;
                // Two options give code that picks or reads a choice something to find.
                dropdown.options.Add(new Dropdown.OptionData("男"));
                dropdown.options.Add(new Dropdown.OptionData("女"));
            }
            // Components from the app's own assembly, other than graphics, are wired in turn one
            // level shallower; from the default depth 2 the parts and their parts are wired, and
            // the third level is created but left unwired.
            if (depth > 0 && type.Assembly == typeof(HomeManager).Assembly && !(component is Graphic))
            {
                Wire(component, depth - 1);
            }
            return component;
        }

        /// <summary>An inactive component of type T on its own object, wired, for the test to finish and show.</summary>
        internal static T Built<T>(Transform parent = null) where T : Component
        {
            RectTransform rect = Ui(typeof(T).Name, parent);
            rect.gameObject.SetActive(false);
            // Wire runs while the object is inactive, before any of the component's start-up code.
            return Wire(rect.gameObject.AddComponent<T>());
        }

        /// <summary>
        /// Provides the prefab the code loads from Resources: a component of type T, wired, 100 by
        /// 100; a dialog's stays hidden until shown.
        /// </summary>
        internal static T Provide<T>(string path, params Type[] more) where T : Component
        {
            T prefab = Built<T>();
            foreach (Type type in more)
            {
                // Extra components are added alongside those Wire made, still before activation.
                prefab.gameObject.AddComponent(type);
            }
            ((RectTransform)prefab.transform).sizeDelta = new Vector2(100, 100);
            // Registered while inactive; the object is activated afterwards unless it is a dialog.
            Resources.Provide(path, prefab.gameObject);
            prefab.gameObject.SetActive(!(prefab is Dialogue));
            return prefab;
        }

        /// <summary>A row: a grid on the content of its own scroll view.</summary>
        private static GridAndLoop Row(Transform parent, string name)
        {
            var scroll = Ui(name, parent, typeof(ScrollRect)).GetComponent<ScrollRect>();
            ((RectTransform)scroll.transform).sizeDelta = new Vector2(400, 100);
            scroll.content = Ui("content", scroll.transform);
            // Anchored to the top and stretched across, with the pivot top-left, so tiles lay out
            // from the top-left corner.
            scroll.content.anchorMin = scroll.content.pivot = new Vector2(0, 1);
            scroll.content.anchorMax = Vector2.one;
            // Content starts inactive; the screens under test turn it on, and several tests wait
            // for that.
            scroll.content.gameObject.SetActive(false);
            // The grid sits on the content object, so its children are the tiles.
            return scroll.content.gameObject.AddComponent<GridAndLoop>();
        }

        /// <summary>
        /// Resources path of the home tile prefab loaded by the daily and user rows.
        /// </summary>
        private const string ItemPrefab = "Prefabs/HomeManager/PBItemPrefab";

        /// <summary>Decks of the user on the server, named name01, name02 ...; their ids.</summary>
        private static string[] Decks(int userId, int type, string name, int count)
        {
            // 32 hex digit GUIDs, so decks made by different tests do not clash.
            string[] ids = Enumerable.Range(1, count).Select(i => Guid.NewGuid().ToString("N")).ToArray();
            // Every touch of Backend.Store in these tests takes its lock, as the backend reads it
            // too.
            lock (Backend.Store)
            {
                for (int i = 0; i < count; i++)
                {
                    Backend.Store.Coursewares.Add(new JsonObject
                    {
                        ["courseware_id"] = ids[i], ["user_id"] = userId, ["courseware_type"] = type,
                        ["courseware_name"] = name + (i + 1).ToString("00"), ["page_ids"] = new JsonArray(),
                    });
                }
            }
            return ids;
        }

        /// <summary>
        /// Includes inactive tiles, so hidden ones are counted.
        /// </summary>
        private static RHomeItemTrigger[] Tiles(GridAndLoop grid) => grid.GetComponentsInChildren<RHomeItemTrigger>(true);

        private static string[] Names(GridAndLoop grid) => Tiles(grid).Select(t => t.nameText.text).ToArray();

        /// <summary>
        /// True once each tile has its thumbnail; for a grid with no tiles All is true at once.
        /// </summary>
        private static bool Shown(GridAndLoop grid) => Tiles(grid).All(t => t.thumImage.texture != null);

        /// <summary>H1: the daily space fills its book, course and video rows from the recommendation the first time it shows.</summary>
        [Fact]
        public void H1_DailySpaceFillsItsRowsOnceWithTheRecommendation()
        {
            UseBackend();
            Provide<RHomeItemTrigger>(ItemPrefab);
            HomeEverydayContent daily = Built<HomeEverydayContent>();
            daily.everydayPB = Row(daily.transform, "books");
            daily.everydayCW = Row(daily.transform, "courses");
            daily.everydayVideos = Row(daily.transform, "videos");
            // Built left it inactive; activating it now, with the rows set, starts its loading.
            daily.gameObject.SetActive(true);
            // The video row's activation shows it has been filled; the book and course rows are
            // waited on for their thumbnails.
            RunUntil(() => daily.everydayVideos.gameObject.activeSelf && Shown(daily.everydayPB) && Shown(daily.everydayCW));

            Assert.Equal(new[] { "小猫钓鱼", "森林音乐会" }, Names(daily.everydayPB));
            Assert.Equal(new[] { "认识颜色", "数一数" }, Names(daily.everydayCW));
            // maxIndex counts the items a row holds, two each here.
            Assert.Equal((2, 2), (daily.everydayPB.maxIndex, daily.everydayCW.maxIndex));
            // The number of videos is not fixed here, only that the count matches the tiles.
            Assert.Equal(daily.everydayVideos.transform.childCount, daily.everydayVideos.maxIndex);

            // Hiding and showing again does not fill the rows a second time: still two book tiles.
            daily.gameObject.SetActive(false);
            daily.gameObject.SetActive(true);
            EngineLoop.RunFrames(3);
            Assert.Equal(2, Tiles(daily.everydayPB).Length);
        }

        private static HomeUserContent UserRows()
        {
            HomeUserContent rows = Built<HomeUserContent>();
            rows.userPB = Row(rows.transform, "books");
            rows.userCW = Row(rows.transform, "courses");
            rows.userVideos = Row(rows.transform, "videos");
            rows.userCollect = Row(rows.transform, "collect");
            rows.gameObject.SetActive(true);
            return rows;
        }

        /// <summary>H2: the signed-in user's rows, with "more" past four items; they empty on sign-out and refill on sign-in.</summary>
        [Fact]
        public void H2_UserRowsFollowTheSignedInUser()
        {
            UseBackend();
            Provide<RHomeItemTrigger>(ItemPrefab);
            string phone = NewPhone();
            int userId = SignIn(phone).user_id;
            Decks(userId, 1, "绘本", 5);
            string course = Decks(userId, 0, "课件", 1)[0];
            // Selects the course for the user so it appears in userCollect; finally reverses it so
            // the shared store does not carry it into other tests.
            Assert.Equal(0, Call<int, string>(cb => HomeServices.SetMySelectedCM(course, cb)).Item1);
            try
            {
                HomeUserContent rows = UserRows();
                RunUntil(() => rows.userCW.transform.childCount == 1 && Shown(rows.userPB));
                Assert.Equal(new[] { "绘本01", "绘本02", "绘本03", "绘本04", "绘本05" }, Names(rows.userPB));
                Assert.Contains("课件01", Names(rows.userCollect));
                // Five books pass the four-item threshold, so only the book row shows more; one
                // course and no videos do not.
                Assert.Equal((true, false, false), (rows.pbMoreBtn.activeSelf, rows.cwMoreBtn.activeSelf, rows.videosMoreBtn.activeSelf));
                Assert.Equal((5, 1), (rows.userPB.maxIndex, rows.userCW.maxIndex));

                // Sign-out empties the rows and resets the count at once, with no wait.
                UserServices.SignOut();
                Assert.Equal(0, rows.userPB.transform.childCount + rows.userCW.transform.childCount + rows.userCollect.transform.childCount);
                Assert.Equal(0, rows.userPB.maxIndex);

                // Signing in again refetches: five book tiles, not ten.
                SignIn(phone);
                RunUntil(() => rows.userCW.transform.childCount == 1);
                Assert.Equal(5, rows.userPB.transform.childCount);
            }
            finally
            {
                HomeServices.SetMySelectedCM(course, (c, m) => { }, 0);
            }
        }

        /// <summary>H2: a user without books: signing in again refills the other rows in place of adding to them.</summary>
        [Fact]
        public void H2_UserRowsWithoutBooksRefillOnSignIn()
        {
            UseBackend();
            Provide<RHomeItemTrigger>(ItemPrefab);
            string phone = NewPhone();
            Decks(SignIn(phone).user_id, 0, "课件", 1);
            HomeUserContent rows = UserRows();
            RunUntil(() => rows.userCW.transform.childCount == 1);
            // Keeps the tile shown; after sign-in the wait is for a different tile, and the single
            // name proves the old tile was replaced rather than added to.
            Transform shown = rows.userCW.transform.GetChild(0);

            SignIn(phone);
            RunUntil(() => rows.userCW.transform.Cast<Transform>().Any(t => t != shown));
            Assert.Equal(new[] { "课件01" }, Names(rows.userCW));
        }

        /// <summary>H2: a failed load of the rows asks the user, and their go-ahead loads them again.</summary>
        [Fact]
        public void H2_FailedUserRowsRetryOnTheDialogsGoAhead()
        {
            UseBackend();
            Provide<RHomeItemTrigger>(ItemPrefab);
            Provide<UserDeleteDialogue>("Prefabs/Dialogues/UserDelete");
            int userId = SignIn().user_id;
            Decks(userId, 1, "绘本", 2);
            string path = Config.API.homeUserSpace;
            // A path the backend does not serve makes the load fail; it is restored in finally
            // even if the dialog never appears.
            Config.API.homeUserSpace = "api/v2/nothing";
            HomeUserContent rows;
            try
            {
                rows = UserRows();
                RunUntil(() => UnityEngine.Object.FindObjectOfType<UserDeleteDialogue>() != null);
            }
            finally
            {
                Config.API.homeUserSpace = path;
            }
            // The failure is reported through the UserDelete dialog.
            Dialogue dialog = DialogueManager.Instance.GetDialogue(EnumDialogue.UserDelete);
            Assert.Equal("用户课件请求失败，请重试", dialog.GetComponentInChildren<Text>().text);
            Assert.Equal(0, rows.userPB.transform.childCount);

            // Operate is the dialog's go-ahead; with the path back, the retry loads both books and
            // the dialog closes.
            dialog.Operate();
            RunUntil(() => rows.userPB.transform.childCount == 2);
            Assert.False(dialog.gameObject.activeSelf);
        }

        /// <summary>
        /// H2: the "more" list makes at most 21 tiles for all the user's courseware and loads the next
        /// page of 30 when scrolled to it, filling the tiles that came into view before it arrived;
        /// the user's videos page in the same way.
        /// </summary>
        [Fact]
        public void H2_MoreListPagesInAsItScrolls()
        {
            UseBackend();
            Provide<RHomeItemTrigger>(ItemPrefab);
            HomeServices.OnUserChange(true);
            int userId = SignIn().user_id;
            string first = Decks(userId, 0, "课件", 35)[0];
            GridAndLoop grid = Row(null, "more");
            var scroll = grid.GetComponentInParent<ScrollRect>();
            ((RectTransform)scroll.transform).sizeDelta = new Vector2(300, 400);
            // Added while the grid's object is inactive, so its start-up waits for the SetActive
            // below, after modelType is set.
            var more = grid.gameObject.AddComponent<HomeUserMoreContent>();
            // modelType is private, so it is set by reflection with its enum value parsed from the
            // name Courseware.
            FieldInfo type = typeof(HomeUserMoreContent).GetField("modelType", BindingFlags.Instance | BindingFlags.NonPublic);
            type.SetValue(more, Enum.Parse(type.FieldType, "Courseware"));
            grid.gameObject.SetActive(true);
            // maxIndex reaches the full 35 while only the first page of 30 has arrived and 21
            // tiles exist.
            RunUntil(() => grid.maxIndex == 35);
            Assert.Equal(21, grid.transform.childCount);
            Assert.Equal("课件21", Names(grid)[20]);
            // The list stored under key -1 holds the 30 items of the first page.
            Assert.Equal(30, HomeServices.CoursewareDic[-1].data.Count);

            // Scrolling the content 800 down brings tiles past the first page into view and starts
            // the next load.
            scroll.content.anchoredPosition = new Vector2(0, 800);
            // Waits for all 35 items and for the ScrollRect to be enabled again.
            RunUntil(() => HomeServices.CoursewareDic[-1].data.Count == 35 && scroll.enabled);
            EngineLoop.RunFrames(2);
            // Sorted top to bottom, then left to right: after the scroll the 21 reused tiles show
            // items 15 to 35.
            var shown = Tiles(grid).OrderBy(t => -t.transform.localPosition.y).ThenBy(t => t.transform.localPosition.x).Select(t => t.nameText.text);
            Assert.Equal(Enumerable.Range(15, 21).Select(i => "课件" + i.ToString("00")), shown);

            // The user's videos come thirty a page too, the second page after the first.
            lock (Backend.Store)
            {
                // Gives the first deck a page with 35 videos, so the user has more than one page
                // of them.
                Backend.Store.Pages[first] = new JsonObject { ["videos"] = new JsonArray(Enumerable.Range(0, 35).Select(i => (JsonNode)new JsonObject { ["oss_url"] = "v" + i }).ToArray()) };
                Backend.Store.FindCourseware(first)["page_ids"].AsArray().Add(first);
            }
            // A failed first load of the videos leaves them to the next load.
            string videos = Config.API.homeVideoList;
            Config.API.homeVideoList = "api/v2/nothing";
            try
            {
                // The first load fails.
                Assert.Equal(EnumLoadState.Fail, Call<EnumLoadState, int>(cb => HomeServices.LoadVideos(userId, 1, cb)).Item1);
            }
            finally
            {
                Config.API.homeVideoList = videos;
            }
            // The next load of page 1 succeeds: total 35, with 30 kept.
            Assert.Equal((EnumLoadState.OK, 35), Call<EnumLoadState, int>(cb => HomeServices.LoadVideos(userId, 1, cb)));
            Assert.Equal(30, HomeServices.VideoList.data.Count);
            // Page 2 adds the last five; 35 distinct links show page 1 was not added twice.
            Assert.Equal((EnumLoadState.OK, 35), Call<EnumLoadState, int>(cb => HomeServices.LoadVideos(userId, 2, cb)));
            Assert.Equal(35, HomeServices.VideoList.data.Select(v => v.oss_url).Distinct().Count());
        }

        /// <summary>The activity space with its rows and tabs, the tabs each a toggle.</summary>
        private static HomeActivityContent ActivitySpace()
        {
            // The activity space loads two tile prefabs, one for templates and one for entries.
            Provide<RHomeItemTrigger>("Prefabs/HomeManager/TemplatePBPrefab");
            Provide<RHomeItemTrigger>("Prefabs/HomeManager/ActivityPBPrefab");
            HomeActivityContent activity = Built<HomeActivityContent>();
            activity.templatePB = Row(activity.transform, "templates");
            activity.activityPB = Row(activity.transform, "works");
            activity.videoPB = Row(activity.transform, "videos");
            // Wire made the tabs plain objects; each gets a Toggle so the space can switch them.
            foreach (GameObject tab in new[] { activity.activityBtn, activity.everydayBtn, activity.userBtn })
            {
                tab.AddComponent<Toggle>();
            }
            // Both more buttons start hidden, so the checks see what the space turns on.
            activity.moreBtn.SetActive(false);
            activity.videoMoreBtn.SetActive(false);
            activity.gameObject.SetActive(true);
            return activity;
        }

        /// <summary>H3: the activity's entered books and videos, the templates, "more" past three, its tab chosen and its page opened; a sign-in refreshes the rows in place.</summary>
        [Fact]
        public void H3_ActivitySpaceShowsEntriesTemplatesAndItsPage()
        {
            UseBackend();
            // The remembered space is Activity, so the activity tab is expected on.
            HomeServices.EnumHomeSpace = EnumHomeSpace.Activity;
            HomeActivityContent activity = ActivitySpace();
            activity.ActivitySpaceInit();
            RunUntil(() => activity.templatePB.gameObject.activeSelf && activity.videoPB.gameObject.activeSelf && Shown(activity.activityPB));

            Assert.Equal(new[] { "小猫钓鱼", "森林音乐会", "认识颜色", "数一数" }, Names(activity.activityPB));
            Assert.Equal(new[] { "讲故事", "唱儿歌" }, Names(activity.videoPB));
            Assert.Equal(new[] { "森林音乐会", "认识颜色" }, Names(activity.templatePB));
            Assert.Equal((4, 2, 2), (activity.activityPB.maxIndex, activity.videoPB.maxIndex, activity.templatePB.maxIndex));
            Assert.Equal((true, false), (activity.moreBtn.activeSelf, activity.videoMoreBtn.activeSelf));
            Assert.True(activity.activityBtn.GetComponent<Toggle>().isOn);
            // The title button opens the activity's page under the assets link.
            Assert.Equal(new[] { Backend.AssetsUrl + "/activity/index.html" }, Opened(activity.titleBtn.onClick.Invoke));

            // The activity's work list in the store; one entry is added here and removed in
            // finally from index 4, after the four seeded ones.
            JsonArray works = (JsonArray)Backend.Store.Activity["work"];
            lock (Backend.Store)
            {
                works.Add(new JsonObject { ["courseware_id"] = "2024seeddeck0001", ["name"] = "新作品" });
            }
            try
            {
                SignIn();
                // Sign-in reloads the rows in place: five entry tiles, not nine, and two video
                // tiles.
                RunUntil(() => activity.activityPB.transform.childCount == 5);
                Assert.Equal(new[] { "小猫钓鱼", "森林音乐会", "认识颜色", "数一数", "新作品" }, Names(activity.activityPB));
                Assert.Equal((5, 2), (activity.activityPB.maxIndex, activity.videoPB.transform.childCount));
                // The refresh icon has turned, so the reload went through it.
                Assert.NotEqual(0f, activity.refeshBtn.localEulerAngles.z);
            }
            finally
            {
                lock (Backend.Store)
                {
                    works.RemoveAt(4);
                }
            }
        }

        /// <summary>H3: without an activity the space hides its tab and a remembered activity space falls back to the daily one.</summary>
        [Fact]
        public void H3_WithoutAnActivityTheDailySpaceIsChosen()
        {
            UseBackend();
            HomeServices.EnumHomeSpace = EnumHomeSpace.Activity;
            string path = Config.API.activityInfo;
            // An unserved activity path means no activity.
            Config.API.activityInfo = "api/v2/nothing";
            try
            {
                HomeActivityContent activity = ActivitySpace();
                // The daily tab starts hidden, so the fallback is seen turning it on.
                activity.everydayBtn.SetActive(false);
                activity.ActivitySpaceInit();
                RunUntil(() => !activity.activityBtn.activeSelf);
                Assert.Equal(EnumHomeSpace.EveryDay, HomeServices.EnumHomeSpace);
                Assert.True(activity.everydayBtn.activeSelf && activity.everydayBtn.GetComponent<Toggle>().isOn);
                Assert.False(activity.activitySpace.activeSelf);
                Assert.Equal(0, activity.activityPB.transform.childCount);
            }
            finally
            {
                Config.API.activityInfo = path;
            }
        }

        /// <summary>A deck of a new user on the server, opened for browsing (HomeServices.CurrentCM); its id.</summary>
        private static string BrowsedDeck(string name)
        {
            string id = Decks(SignIn().user_id, 1, name, 1)[0];
            // BrowseCourseware sets HomeServices.CurrentCM; code 0 is success.
            Assert.Equal(0, Call<int, string>(cb => HomeServices.BrowseCourseware(id, cb)).Item1);
            return id;
        }

        /// <summary>H4: the cover picker lists the still covers with their pictures and the animated ones with their first frames.</summary>
        [Fact]
        public void H4_CoverPickerListsStillAndAnimatedCovers()
        {
            UseBackend();
            // The cover tile carries a RawImage and a UniGifImage besides what Wire makes.
            Provide<RCoverItemTrigger>("Prefabs/HomeManager/CoverChangeItemPrefab", typeof(RawImage), typeof(UniGifImage));
            HomeCoverContent covers = Built<HomeCoverContent>();
            covers.staticCoverGrid = Row(covers.transform, "stills");
            covers.unStaticCoverGrid = Row(covers.transform, "gifs");
            covers.cover = Ui("cover", covers.transform, typeof(UniGifImage)).GetComponent<UniGifImage>();
            covers.coverChange = Ui("coverChange", covers.transform, typeof(UniGifImage)).GetComponent<UniGifImage>();
            // Unlike other screens, the grids are activated here by hand.
            covers.staticCoverGrid.gameObject.SetActive(true);
            covers.unStaticCoverGrid.gameObject.SetActive(true);
            covers.gameObject.SetActive(true);
            RawImage[] Pictures(GridAndLoop grid) => grid.GetComponentsInChildren<RawImage>(true);
            // Waits for still covers, exactly three animated ones, and every picture loaded.
            RunUntil(() => covers.staticCoverGrid.maxIndex > 0 && covers.unStaticCoverGrid.maxIndex == 3
                && Pictures(covers.staticCoverGrid).Concat(Pictures(covers.unStaticCoverGrid)).All(p => p.texture != null));
            int stills;
            lock (Backend.Store)
            {
                // cover_type 1 marks a still cover in the store.
                stills = Backend.Store.Covers.Count(c => (int)c["cover_type"] == 1);
            }
            Assert.Equal(stills, covers.staticCoverGrid.transform.childCount);
            Assert.Equal(stills, covers.staticCoverGrid.maxIndex);
            Assert.Equal(3, covers.unStaticCoverGrid.transform.childCount);
            // The first animated tile shows the gif's first frame, red at its corner.
            Assert.Equal(Color.red, ((Texture2D)Pictures(covers.unStaticCoverGrid)[0].texture).GetPixel(0, 0));

            // Showing again keeps three animated tiles rather than adding more.
            covers.gameObject.SetActive(false);
            covers.gameObject.SetActive(true);
            EngineLoop.RunFrames(3);
            Assert.Equal(3, covers.unStaticCoverGrid.transform.childCount);
        }

        /// <summary>H4: the title of the browsed book is renamed from its edit button; a refused name goes back and tells the user.</summary>
        [Fact]
        public void H4_BookTitleIsRenamedOnTheServer()
        {
            UseBackend();
            Provide<ShowErrorDialogue>("Prefabs/Dialogues/ShowError");
            string id = BrowsedDeck("旧名");
            var input = Ui("title", null, typeof(Text), typeof(InputField)).GetComponent<InputField>();
            input.textComponent = input.GetComponent<Text>();
            input.textComponent.fontSize = 40;
            input.text = "旧名01";
            RectTransform button = Ui("edit", input.transform, typeof(Image), typeof(Button));
            button.gameObject.SetActive(false);
            // Added while inactive so anotherTitle is set before its start-up code runs.
            var edit = button.gameObject.AddComponent<HomeTextEdit>();
            edit.anotherTitle = Ui("cover title", null, typeof(InputField)).GetComponent<InputField>();
            button.gameObject.SetActive(true);
            // Once active the field is disabled and the edit button sits at x 60; after the new
            // text it sits at x 40.
            Assert.False(input.enabled);
            Assert.Equal(60f, button.localPosition.x);

            button.GetComponent<Button>().onClick.Invoke();
            Assert.True(input.isFocused);
            input.text = "新名字";
            Assert.Equal(40f, button.localPosition.x);
            // Leaving the field disables it and sends the name to the server; the other title
            // takes it once saved.
            input.DeactivateInputField();
            Assert.False(input.enabled);
            RunUntil(() => edit.anotherTitle.text == "新名字");
            lock (Backend.Store)
            {
                Assert.Equal("新名字", (string)Backend.Store.FindCourseware(id)["courseware_name"]);
                // The deck is removed, so the next rename is refused.
                Backend.Store.Coursewares.Remove(Backend.Store.FindCourseware(id));
            }

            button.GetComponent<Button>().onClick.Invoke();
            input.text = "再改";
            input.DeactivateInputField();
            // A refused name goes back to the last saved one and an error is shown; the other
            // title keeps the saved name.
            RunUntil(() => input.text == "新名字");
            var error = UnityEngine.Object.FindObjectOfType<ShowErrorDialogue>();
            Assert.StartsWith("课件名称更改失败", error.GetComponentsInChildren<Text>()[0].text);
            Assert.Equal("新名字", edit.anotherTitle.text);
        }

        public override void Dispose()
        {
            // Pausing a video sets timeScale to 0; this restores it for later tests.
            Time.timeScale = 1f;
            base.Dispose();
        }

        /// <summary>The video dialog with its player, as the prefab holds them; the picture shows on the player's object.</summary>
        private static void ProvideVideoDialog()
        {
            ShowVideoDialogue dialog = Built<ShowVideoDialogue>();
            // The player sits on the dialog's own object, so GetComponent on the dialog finds it.
            RVideoControl control = Wire(dialog.gameObject.AddComponent<RVideoControl>());
            control.obj = control.image.gameObject;
            Resources.Provide("Prefabs/Dialogues/ShowVideoDialogue", dialog.gameObject);
        }

        /// <summary>Taps a home tile showing the video; the video dialog that opens.</summary>
        private static ShowVideoDialogue TapVideo(Action<RHomeItemTrigger> show)
        {
            // A new wired tile each call; show gives it its model, and a click opens the dialog,
            // found by type.
            RHomeItemTrigger tile = Wire(Ui("tile", null).gameObject.AddComponent<RHomeItemTrigger>());
            show(tile);
            tile.OnPointerClick(null);
            return UnityEngine.Object.FindObjectOfType<ShowVideoDialogue>();
        }

        /// <summary>H8: an activity video plays with its introduction; pause, play, volume, full screen, the controls fading, and close.</summary>
        [Fact]
        public void H8_ActivityVideoPlaysWithItsControls()
        {
            UseBackend();
            ProvideVideoDialog();
            // Loads activity 0 and takes its first video.
            ActivityVideoModel video = Ok<ActivityModel>((ok, err) => ActivityServices.LoadActivity(0, ok, err)).video[0];
            RHomeItemTrigger tile = null;
            // tile is kept so its vote count can be compared with the dialog's.
            ShowVideoDialogue dialog = TapVideo(t => (tile = t).Intialize(null, null, video));
            RVideoControl control = dialog.GetComponent<RVideoControl>();
            RunUntil(() => control.vPlayer.isPlaying);
            Assert.Equal(video.oss_url, control.vPlayer.url);
            Assert.Equal((true, false), (control.introducePanle.activeSelf, dialog.topShareBtn.activeSelf));
            Assert.Equal(("讲故事", "1   小明   (阳光幼儿园)", "6"), (dialog.pbNameText.text, dialog.infoText.text, dialog.voteNumText.text));
            Assert.Equal((true, false), (control.btn_Pause.gameObject.activeSelf, control.btn_Play.gameObject.activeSelf));
            // Two vote taps count once: 6 becomes 7, on both the dialog and the tile.
            dialog.voteTrigger.OnPointerClick(null);
            dialog.voteTrigger.OnPointerClick(null);
            Assert.Equal(("7", "7"), (dialog.voteTrigger.GetComponentInChildren<Text>().text, tile.voteTrigger.GetComponentInChildren<Text>().text));

            // Pause stops the player and sets timeScale to 0; play restores 1.
            control.btn_Pause.onClick.Invoke();
            Assert.False(control.vPlayer.isPlaying);
            Assert.Equal((0f, true), (Time.timeScale, control.btn_Play.gameObject.activeSelf));
            control.btn_Play.onClick.Invoke();
            Assert.True(control.vPlayer.isPlaying);
            Assert.Equal(1f, Time.timeScale);

            control.OnVolumeBtnClick();
            control.sliderSource.value = 0.25f;
            Assert.Equal(0.25f, control.source.volume);
            // Releasing the pointer hides the volume slider.
            control.OnPointerUp(null);
            Assert.False(control.sliderSource.gameObject.activeSelf);

            Vector2 small = control.rect.sizeDelta;
            // The small player's width is a fixed fraction of the screen width, compared after
            // rounding.
            Assert.Equal(Mathf.Round(0.6591797f * UnityEngine.Screen.width), Mathf.Round(small.x));
            // Full screen grows over several frames, so the size is waited on; the mask turns
            // black and the introduction hides.
            control.SwitchFullScreen();
            RunUntil(() => control.rect.sizeDelta.x == UnityEngine.Screen.width);
            Assert.Equal((Color.black, false), (control.mask.color, control.introducePanle.activeSelf));
            control.SwitchFullScreen();
            RunUntil(() => control.rect.sizeDelta == small);
            Assert.True(control.introducePanle.activeSelf);

            // Left alone, the controls fade to alpha 0 and stop taking raycasts.
            RunUntil(() => !control.canvasGroup.blocksRaycasts && control.canvasGroup.alpha == 0f);
            control.CloseVideoPanle();
            Assert.False(dialog.gameObject.activeSelf);
        }

        /// <summary>H8: a collected video plays its local copy when there is one; one with neither copy nor link is reported.</summary>
        [Fact]
        public void H8_CollectedVideoPrefersItsLocalCopyAndAMissingOneIsReported()
        {
            UseBackend();
            ProvideVideoDialog();
            Provide<ShowErrorDialogue>("Prefabs/Dialogues/ShowError");
            string local = Path.Combine(Application.persistentDataPath, "video.mp4");
            // A 64-byte file is the local copy.
            File.WriteAllBytes(local, new byte[64]);
            var video = new RecVideoModel { name = "我的视频", local_path = local, oss_url = Backend.AssetsUrl + "/videos/sample.mp4" };
            ShowVideoDialogue dialog = TapVideo(tile => tile.Intialize(null, null, video));
            RVideoControl control = dialog.GetComponent<RVideoControl>();
            RunUntil(() => control.vPlayer.isPlaying);
            // The local path is played in place of the link.
            Assert.Equal(local, control.vPlayer.url);
            // A collected video has no introduction but has a share button.
            Assert.Equal((false, true), (control.introducePanle.activeSelf, dialog.topShareBtn.activeSelf));

            // A model with neither local path nor link closes the dialog and reports the error.
            TapVideo(tile => tile.Intialize(null, null, new RecVideoModel { name = "丢了" }));
            Assert.False(dialog.gameObject.activeSelf);
            var error = UnityEngine.Object.FindObjectOfType<ShowErrorDialogue>();
            Assert.Equal("视频文件不存在！", error.GetComponentsInChildren<Text>()[0].text);
        }

        /// <summary>
        /// H8: the progress bar steps on with the video without seeking it, so a seek stays where the
        /// user dragged it; a second video leaves one seek listener on the bar.
        /// </summary>
        [Fact]
        public void H8_ProgressBarFollowsTheVideoWithoutSeekingIt()
        {
            UseBackend();
            ProvideVideoDialog();
            var video = new RecVideoModel { name = "视频", oss_url = Backend.AssetsUrl + "/videos/sample.mp4" };
            ShowVideoDialogue dialog = TapVideo(tile => tile.Intialize(null, null, video));
            RVideoControl control = dialog.GetComponent<RVideoControl>();
            RunUntil(() => control.vPlayer.isPlaying);
            EngineLoop.RunFrame();
            // The stand-in decodes nothing, so its length (frames / rate) is 0: the bar gets the
            // length a decoded one-minute video gives it.
            control.sliderVideo.maxValue = 60;
            // The bar advances with playback.
            RunUntil(() => control.sliderVideo.value >= 1);
            RunUntil(() => control.vPlayer.time >= 1.6);
            // Setting the bar seeks the player to 20 seconds and the label reads 00:20.
            control.sliderVideo.value = 20;
            Assert.Equal(("00:20", 20.0), (control.text_Time.text, control.vPlayer.time));
            RunUntil(() => control.sliderVideo.value >= 21);
            // After the bar moves on by one, the player is past 20.2: it went on from the seek,
            // not pulled back by the bar.
            Assert.InRange(control.vPlayer.time, 20.2, 20.8);

            TapVideo(tile => tile.Intialize(null, null, video));
            RunUntil(() => control.vPlayer.isPlaying);
            EngineLoop.RunFrame();
            // Opening a second video leaves one listener on the bar, not two.
            Assert.Equal(1, control.sliderVideo.onValueChanged.ListenerCount);
        }

        /// <summary>The link each share since the last call sent, with its platform, title and picture.</summary>
        private static (PlatformType, string, string, string)[] Shares()
        {
            // Every share must be a webpage whose title link equals its link; clearing the record
            // leaves the next call only new shares.
            var shares = ShareSDK.Shares.Select(x => (x.Platform, x.Content.Url, x.Content.Title, x.Content.ImageUrl)).ToArray();
            Assert.All(ShareSDK.Shares, x => Assert.Equal((ContentType.Webpage, x.Content.Url), (x.Content.ShareType, x.Content.TitleUrl)));
            ShareSDK.Shares.Clear();
            return shares;
        }

        /// <summary>Opens the QR code dialog through the share button; the link its code reads.</summary>
        private static string QRCode(Action share)
        {
            share();
            QRCodeDialogue dialog = UnityEngine.Object.FindObjectOfType<QRCodeDialogue>();
            // Reads the dialog's picture back to text, then closes the dialog.
            string link = QRService.Recognition((Texture2D)dialog.img.texture);
            dialog.Close();
            return link;
        }

        /// <summary>H7: the browsed book and a played video are shared to WeChat, QQ and Moments through the SDK, and as QR codes (ones with an icon in their middle, square or wide, read back too).</summary>
        [Fact]
        public void H7_BookAndVideoAreSharedAndShownAsQRCodes()
        {
            UseBackend();
            // The SDK object whose record Shares reads.
            new GameObject("SDK", typeof(ShareSDK));
            Provide<QRCodeDialogue>("Prefabs/Dialogues/QRCodeDialogue");
            Assert.Equal(0, Call<int, string>(cb => HomeServices.BrowseCourseware("2024seeddeck0001", cb)).Item1);
            var panel = Ui("share", null).gameObject.AddComponent<HomeSharePanle>();
            panel.ShareWechat();
            panel.ShareQQ();
            panel.ShareFriendZone();
            // The book's share link, expected on every platform with its title and cover.
            string book = Config.ShareCM("2024seeddeck0001");
            string cover = HomeServices.CurrentCM.thum_url;
            Assert.StartsWith(Backend.AssetsUrl, cover);
            Assert.Equal(new[] { (PlatformType.WeChat, book, "小猫钓鱼", cover), (PlatformType.QQ, book, "小猫钓鱼", cover), (PlatformType.WeChatMoments, book, "小猫钓鱼", cover) }, Shares());
            Assert.Equal(book, QRCode(panel.ShareQRCode));
            // A 64×64 solid red icon: in a 256×256 code the centre pixel is red and the code still
            // reads.
            Texture2D icon = new Texture2D(64, 64);
            icon.SetPixels32(Enumerable.Repeat(new Color32(255, 0, 0, 255), 64 * 64).ToArray());
            Texture2D withIcon = QRService.GetQRCodeTexture(book, 256, 256, icon);
            Assert.Equal(Color.red, withIcon.GetPixel(128, 128));
            Assert.Equal(book, QRService.Recognition(withIcon));
            // For a 512×256 code the red is checked at (286, 128), and the code still reads.
            Texture2D wide = QRService.GetQRCodeTexture(book, 512, 256, icon);
            Assert.Equal(Color.red, wide.GetPixel(286, 128));
            Assert.Equal(book, QRService.Recognition(wide));

            ProvideVideoDialog();
            var video = new RecVideoModel { name = "我的视频", oss_url = Backend.AssetsUrl + "/videos/sample.mp4", cover_url = Backend.AssetsUrl + "/img/red.png" };
            ShowVideoDialogue dialog = TapVideo(tile => tile.Intialize(null, null, video));
            dialog.ShareQQ();
            // A video is shared with its ShareVideo link, its name and its cover.
            Assert.Equal(new[] { (PlatformType.QQ, Config.ShareVideo(video.oss_url), "我的视频", video.cover_url) }, Shares());
            Assert.Equal(Config.ShareVideo(video.oss_url), QRCode(dialog.ShareQRCode));
        }

        /// <summary>H7: the editor's share panel shares the open page of the book, and as a QR code.</summary>
        [Fact]
        public void H7_OpenPageIsSharedFromTheSharePanel()
        {
            UseBackend();
            new GameObject("SDK", typeof(ShareSDK));
            Provide<QRCodeDialogue>("Prefabs/Dialogues/QRCodeDialogue");
            Provide<SharePrefabDialogue>("Prefabs/Dialogues/SharePanle");
            // Opening is asynchronous; ClearData in finally drops it however the test ends.
            CoursewareManager.OpenCourseware("2024seeddeck0001", "2024seedpage0002");
            try
            {
                RunUntil(() => CoursewareManager.CurrentPM != null);
                DialogueManager.Instance.OpenDialogue(EnumDialogue.SharePanle);
                var panel = UnityEngine.Object.FindObjectOfType<SharePrefabDialogue>();
                panel.ShareFriendZone();
                string page = Config.ShareCM("2024seeddeck0001", "2024seedpage0002");
                // The page share uses the page's own icon.
                Assert.Equal(new[] { (PlatformType.WeChatMoments, page, "小猫钓鱼", CoursewareManager.CurrentPM.icon_url) }, Shares());
                Assert.Equal(page, QRCode(panel.ShareQRCode));
                panel.CloseSharePanle();
                Assert.False(panel.gameObject.activeSelf);
            }
            finally
            {
                CoursewareManager.ClearData();
            }
        }

        /// <summary>The home screen with its activity space, shown; it has been kept for the Home scene's load.</summary>
        private static HomeManager Home()
        {
            HomeManager home = Built<HomeManager>();
            home.activitySpace = ActivitySpace();
            ((RectTransform)home.userAvatar.transform).sizeDelta = new Vector2(200, 200);
            UnityEngine.Object.DontDestroyOnLoad(home.gameObject);
            home.gameObject.SetActive(true);
            return home;
        }

        /// <summary>
        /// H9: the home screen set up for the signed-in user when the Home scene has loaded (their
        /// space, name, round avatar, menu side); a tapped book opens in the browse scene, a missing
        /// one is reported.
        /// </summary>
        [Fact]
        public void H9_HomeSetsUpForTheUserAndOpensATappedBook()
        {
            UseBackend();
            Provide<ShowErrorDialogue>("Prefabs/Dialogues/ShowError");
            UserBaseModel user = SignIn();
            // Menu side 1 puts the user panel at x 923.5.
            SystemServices.NavigationPos = 1;
            HomeServices.EnumHomeSpace = EnumHomeSpace.UserSpace;
            HomeManager home = Home();
            Assert.True(home.userSpaceToggle.activeSelf && home.userToggle.isOn);
            Assert.Equal(new Vector3(923.5f, 0f, 0f), home.userRect.localPosition);

            // Loading the Home scene starts the setup; the avatar's arrival shows it finished.
            OMScenesManager.LoadScene(EnumSceneType.Home, UnityEngine.SceneManagement.LoadSceneMode.Single);
            RunUntil(() => home.userAvatar.texture != null);
            Assert.Equal((user.username, 30), (home.userName.text, Application.targetFrameRate));
            Assert.Equal(new[] { 100, 100, 100, 100 }, home.userAvatar.Radius);
            // The user's own avatar, not the default texture.
            Assert.NotSame(ConstValues.DefaultTexture, home.userAvatar.texture);

            RHomeItemTrigger tile = Wire(Ui("tile", null).gameObject.AddComponent<RHomeItemTrigger>());
            // An unknown id: the tile shows loading, then hides it and reports the failure.
            tile.Intialize(null, null, new RecCoursewareModel { courseware_id = "nothing" });
            tile.OnPointerClick(null);
            Assert.True(tile.loading.activeSelf);
            RunUntil(() => !tile.loading.activeSelf);
            Assert.Equal("课件打开失败，请重试", UnityEngine.Object.FindObjectOfType<ShowErrorDialogue>().GetComponentsInChildren<Text>()[0].text);

            tile.Intialize(null, null, new RecCoursewareModel { courseware_id = "2024seeddeck0001" });
            tile.OnPointerClick(null);
            RunUntil(() => OMScenesManager.CurrentScene == EnumSceneType.PBBrowse);
            // A known id opens the browse scene with it as CurrentCM.
            Assert.Equal(("2024seeddeck0001", EnumHomeItem.Everyday), (HomeServices.CurrentCM.courseware_id, HomeServices.CurrentItem));
        }

        /// <summary>
        /// H9: the account button opens the code login, phone cleared, when signed out, and the
        /// user's panel with their stored accounts when signed in; the settings button opens the
        /// settings, where choosing the right side moves the home menu.
        /// </summary>
        [Fact]
        public void H9_AccountAndSettingsButtonsOpenTheirDialogs()
        {
            UseBackend();
            UserServices.SignOut();
            Provide<LoginDialogue>("Prefabs/Dialogues/Login");
            Provide<SetPersonDialogue>("Prefabs/Dialogues/SetPerson");
            Provide<SetSystemDialogue>("Prefabs/Dialogues/SetSystem");
            // The user head entry of the page object data is pointed at a provided YUserHead, so
            // the person panel can make heads.
            LGameObjectDataItem heads = Resources.Load<LGameObjectData>("Page/GameObjectData").prefabList.Single(i => i.prefabType == ObjectType.UserHead);
            heads.prefab = Provide<YUserHead>("Prefabs/Test/UserHead").gameObject;
            Built<YSyetemTime>().gameObject.SetActive(true);
            // The HTTP library's cache folder, which the settings' cache size reads.
            Directory.CreateDirectory(Application.persistentDataPath + "/HTTPCache");
            HomeManager home = Home();
            try
            {
                var login = (LoginDialogue)DialogueManager.Instance.GetDialogue(EnumDialogue.Login);
                // A phone typed beforehand, which opening the login clears.
                login.phoneNum.text = "13800000000";
                home.OpenUserAccount();
                Assert.True(login.gameObject.activeSelf);
                Assert.Equal((LoginType.CodeLogin, ""), (login.loginType, login.phoneNum.text));
                login.Close();

                UserBaseModel user = SignIn();
                home.OpenUserAccount();
                var person = (SetPersonDialogue)DialogueManager.Instance.GetDialogue(EnumDialogue.SetPerson);
                Assert.True(person.gameObject.activeSelf);
                // The signed-in user's head is marked logged in.
                YUserHead head = person.userContent.GetComponentsInChildren<YUserHead>().Single(h => h.userModel.user_id == user.user_id);
                Assert.Equal(UserState.Login, head.userState);

                home.OpenSettingPage();
                var settings = (SetSystemDialogue)DialogueManager.Instance.GetDialogue(EnumDialogue.SetSystem);
                Assert.True(settings.gameObject.activeSelf);
                // Before a side is chosen the user panel sits at the left.
                Assert.Equal(new Vector3(-923.4998f, 0f, 0f), home.userRect.localPosition);
                Toggle[] sides = settings.GetComponentsInChildren<Toggle>().Take(2).ToArray();
                // The two side toggles share one group, so turning the second on turns the first
                // off.
                var group = settings.gameObject.AddComponent<ToggleGroup>();
                sides[0].group = sides[1].group = group;
                // Choosing the right side moves both panels and stores side 1.
                sides[1].isOn = true;
                Assert.Equal(new Vector3(923.5f, 0f, 0f), home.userRect.localPosition);
                Assert.Equal(new Vector3(-100.6481f, 0f, 0f), home.contentRect.localPosition);
                Assert.Equal(1, SystemServices.NavigationPos);
            }
            finally
            {
                // Unbinds the handler and resets the private static flag, so a later HomeManager
                // binds again.
                UserServices.OnUserChanged -= home.UserServices_OnUserChanged;
                // The home screen binds its account handler once per process.
                typeof(HomeManager).GetField("isBindingLogin", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            }
        }
    }
}
