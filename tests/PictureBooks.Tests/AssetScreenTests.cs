using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using BELREDOR.Courseware;
using BELREDOR.Dialogue;
using BELREDOR.Draw02;
using BELREDOR.Graffiti;
using BELREDOR.Misc;
using BELREDOR.Native;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace PictureBooks.Tests
{
    /// <summary>
    /// The asset screens (jobs B1..B7, B10) built in code, as their scene and prefabs would wire
    /// them, and driven through their own handlers against the backend stand-in.
    /// </summary>
    public class AssetScreenTests : ServiceTest
    {
        public AssetScreenTests()
        {
            // Clearing the cached categories and user assets makes each test load them from the
            // backend again.
            UseBackend();
            AssetsManager.Dispose();
            AssetsManager.ClearUserAssets();
            // A fresh process remembers no selection.
            ConstValues.SelectedFirstCategoryId = ConstValues.SelectedSecondCategoryId = 0;
            ConstValues.SelectedFirstThemeId = ConstValues.SelectedSecThemeId = ConstValues.SelectedThirdThemeId = 0;
            NoBookRecovery();
        }

        /// <summary>
        /// Clears the editor's page and book before the base cleanup runs.
        /// </summary>
        public override void Dispose()
        {
            // The editor's page and the book are per test here.
            LPageManage.Instance.current_pageObject = null;
            CoursewareManager.IsCreateOrOpeningCM = false;
            CoursewareManager.ClearData();
            base.Dispose();
        }

        /// <summary>
        /// A fresh process: no earlier start has hooked the editor's book recovery, which loads the
        /// editor's scene, to the books opened here.
        /// </summary>
        internal static void NoBookRecovery()
        {
            // OnOpenedCourseware is an event. Outside its class an event cannot be assigned, so
            // its private backing field is set to null by reflection, which drops every handler at
            // once.
            typeof(CoursewareManager).GetField(nameof(CoursewareManager.OnOpenedCourseware), BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        /// <summary>A scroll view of the size; its content hangs from its top left corner.</summary>
        private static ScrollRect Scroll(string name, Transform parent, Vector2 size, out RectTransform content)
        {
            ScrollRect scroll = Ui(name, parent, size, typeof(ScrollRect)).GetComponent<ScrollRect>();
            content = Ui("Content", scroll.transform, size);
            // With a top-left pivot, content grows downwards from the top of the view.
            content.pivot = new Vector2(0, 1);
            scroll.content = content;
            scroll.horizontal = false;
            return scroll;
        }

        /// <summary>Prefabs/Theme/Asset_Type: a category tile (toggle, name, background).</summary>
        private static void ProvideTypeTile()
        {
            RectTransform tile = Ui("Asset_Type", null, typeof(Toggle), typeof(Image));
            YBgSedTypeItem item = tile.gameObject.AddComponent<YBgSedTypeItem>();
            item.toggle = tile.GetComponent<Toggle>();
            Set(item, "text", Ui("Text", tile, typeof(Text)).GetComponent<Text>());
            Set(item, "itemImage", tile.GetComponent<Image>());
            Resources.Provide("Prefabs/Theme/Asset_Type", tile.gameObject);
        }

        /// <summary>Prefabs/Theme/Asset_ThirdContent: a material tile with its trigger and collect pop-up.</summary>
        private static void ProvideMaterialTile()
        {
            RectTransform tile = Ui("Asset_ThirdContent", null, new Vector2(128, 128), typeof(RawImage), typeof(CategoryThreeItemTrigger));
            CategoryThreeItem item = tile.gameObject.AddComponent<CategoryThreeItem>();
            Set(item, "rawImage", tile.GetComponent<RawImage>());
            Set(item, "trigger", tile.GetComponent<CategoryThreeItemTrigger>());
            item.nameText = Ui("Name", tile, typeof(Text)).GetComponent<Text>();
            RectTransform pop = Ui("Collect", tile, typeof(RawImage), typeof(Asset_Collect));
            item.asset_Collect = pop.GetComponent<Asset_Collect>();
            item.asset_Collect.rawImage = pop.GetComponent<RawImage>();
            item.asset_Collect.titleText = Ui("Title", pop, typeof(Text)).GetComponent<Text>();
            // Hidden until a long press on the tile.
            pop.gameObject.SetActive(false);
            Resources.Provide("Prefabs/Theme/Asset_ThirdContent", tile.gameObject);
        }

        /// <summary>
        /// A type tile's theme name or a material tile's name; null for any other child.
        /// </summary>
        private static string[] Names(Transform content) =>
            content.Cast<Transform>().Select(t => t.GetComponent<YBgSedTypeItem>()?.themeModel?.name ?? t.GetComponent<CategoryThreeItem>()?.model?.name).ToArray();

        private sealed class CategoryPanels
        {
            public YCategoryFirstContent first;
            public YCategorySedContent sed;
            public YCategoryThirdContent third;
        }

        /// <summary>The three category levels of the material panel, one under the other.</summary>
        private static CategoryPanels BuildCategoryPanels()
        {
            ProvideTypeTile();
            ProvideMaterialTile();
            // The three levels stack up to the panel's 1400 height: 300 + 300 + 700.
            RectTransform panel = Ui("Category", Ui("Canvas", null, typeof(Canvas)), new Vector2(1000, 1400));
            var p = new CategoryPanels();
            ScrollRect firstScroll = Scroll("First", panel, new Vector2(1000, 300), out RectTransform firstContent);
            ScrollRect sedScroll = Scroll("Second", panel, new Vector2(1000, 300), out RectTransform sedContent);
            ScrollRect thirdScroll = Scroll("Third", panel, new Vector2(1000, 700), out RectTransform thirdContent);
            RectTransform firstParent = (RectTransform)firstScroll.transform, sedParent = (RectTransform)sedScroll.transform, thirdParent = (RectTransform)thirdScroll.transform;
            p.first = firstParent.gameObject.AddComponent<YCategoryFirstContent>();
            p.sed = sedParent.gameObject.AddComponent<YCategorySedContent>();
            p.third = thirdParent.gameObject.AddComponent<YCategoryThirdContent>();
            (p.first.scrollRect, p.first.content) = (firstScroll, firstContent);
            (p.sed.scrollRect, p.sed.content) = (sedScroll, sedContent);
            (p.third.scrollRect, p.third.content) = (thirdScroll, thirdContent);
            p.third.parent = thirdParent;
            Set(p.first, "parentPanel", firstParent);
            Set(p.first, "sedParent", sedParent);
            Set(p.first, "sedContent", p.sed);
            Set(p.sed, "categoryPanel", panel);
            Set(p.sed, "firstParent", firstParent);
            Set(p.sed, "sedParent", sedParent);
            Set(p.sed, "thirdParent", thirdParent);
            Set(p.sed, "firstContent", p.first);
            p.sed.thirdContent = p.third;
            // The drag on the third level is what folds the two levels above it.
            Set(p.third, "categoryDrag", thirdParent.gameObject.AddComponent<CategoryDrag>());
            return p;
        }

        /// <summary>
        /// The editor's open page as far as placing an asset reads it: a new book's page model,
        /// the page's element root, the page area, the pooled image element, loading icon and drag
        /// icon, and the image bundles of the materials with these oss ids, as downloaded.
        /// </summary>
        internal static Transform OpenPage(params int[] ossIds)
        {
            // A new, empty book, whose page model takes the placed elements.
            CoursewareManager.CreateCourseware(0, null);
            RectTransform pages = Ui("Pages", Ui("Work Canvas", null, typeof(Canvas)), new Vector2(Screen.width, Screen.height), typeof(LpageCtrl));
            LPageManage.Instance.current_pageObject = new LPageGameObject(pages) { page_element_transform = Ui("Element", pages) };
            RectTransform element = Ui("ImageElement", null, typeof(RawImage), typeof(AssetItemTrigger));
            element.gameObject.AddComponent<AInterImage>().MText = Ui("Text", element, typeof(Text)).GetComponent<Text>();
            var prefabs = new Dictionary<ObjectType, GameObject>
            {
                [ObjectType.ImageElement] = element.gameObject,
                [ObjectType.Icon] = Ui("Icon", null, typeof(RawImage)).gameObject,
                [ObjectType.TempRawImage] = Ui("Drag", null, typeof(RawImage)).gameObject,
            };
            foreach (KeyValuePair<ObjectType, GameObject> prefab in prefabs)
            {
                // Provided as resources so they sit out of the scene, as prefabs would.
                Resources.Provide("Test/" + prefab.Key, prefab.Value);
            }
            foreach (LGameObjectDataItem item in Resources.Load<LGameObjectData>("Page/GameObjectData").prefabList)
            {
                // Only the three kinds above are replaced; the other entries, such as the user
                // head, keep their prefabs.
                item.prefab = prefabs.TryGetValue(item.prefabType, out GameObject prefab) ? prefab : item.prefab;
            }
            Directory.CreateDirectory(Config.ABDirectory);
            foreach (int id in ossIds)
            {
                // A PNG written under the material's oss id stands in the bundle folder as that
                // material's downloaded file.
                File.WriteAllBytes(Config.ABDirectory + "/" + id + ".assetbundle", new Texture2D(8, 8).EncodeToPNG());
            }
            return LPageManage.Instance.current_pageObject.page_element_transform;
        }

        /// <summary>The element last placed on the page: in the page model, and shown on the page.</summary>
        internal static EImageModel Placed(Transform page)
        {
            // Waits for an element that is both shown and textured, since placing an asset
            // finishes on later frames.
            RunUntil(() => page.Cast<Transform>().Any(e => e.gameObject.activeSelf && e.GetComponent<RawImage>().texture != null));
            return CoursewareManager.CurrentPM.image_list.Last();
        }

        /// <summary>The slide-in asset panel, whose current collect pop-up the tiles share; it hides itself until opened.</summary>
        internal static MiddleManage AssetPanel()
        {
            RectTransform rect = Ui("ThemePanelManagel", null);
            // The object stays inactive while its fields are set: Unity defers Awake and OnEnable
            // of a component added to an inactive object until it is activated.
            rect.gameObject.SetActive(false);
            MiddleManage panel = rect.gameObject.AddComponent<MiddleManage>();
            Set(panel, "paneBtnList", new List<Toggle> { Ui("Tab", rect, typeof(Toggle)).GetComponent<Toggle>() });
            Set(panel, "maskTransform", Ui("Mask", rect));
            Set(panel, "selecTransform", Ui("Bar", rect));
            rect.gameObject.SetActive(true);
            return panel;
        }

        private static bool Shown(CategoryThreeItem item) => item.GetComponent<RawImage>().texture != null;

        /// <summary>B1: the material panel opens on the first category of each level (loaded once; a parent without any fails); choosing another first level reloads the two below it.</summary>
        [Fact]
        public void B1_CategoryLevelsFollowTheChoice()
        {
            CategoryPanels p = BuildCategoryPanels();
            // Five materials under the first second-level category, each with its thumbnail drawn.
            RunUntil(() => p.third.content.childCount == 5 && p.third.content.GetComponentsInChildren<CategoryThreeItem>().All(Shown));
            Assert.Equal(new[] { "动物", "植物" }, Names(p.first.content));
            Assert.Equal(new[] { "陆地动物", "海洋动物" }, Names(p.sed.content));
            Assert.Equal(new[] { "小猫", "小狗", "小兔", "大象", "小鸟" }, Names(p.third.content));
            Assert.Equal((1, 11), (ConstValues.SelectedFirstCategoryId, ConstValues.SelectedSecondCategoryId));
            // Parent 11 has five materials and answers More.
            Assert.Equal((EnumLoadState.More, 5), Call<EnumLoadState, int>(cb => AssetsManager.LoadCategory(EnumAssetType.Category, 3, cb, 11)));
            // A parent without materials fails with none.
            Assert.Equal((EnumLoadState.Fail, 0), Call<EnumLoadState, int>(cb => AssetsManager.LoadCategory(EnumAssetType.Category, 3, cb, 999)));

            Transform page = OpenPage(113);
            AssetPanel();
            // The third tile is the material with oss id 113, the one OpenPage wrote a file for.
            CategoryThreeItem rabbit = p.third.content.GetChild(2).GetComponent<CategoryThreeItem>();
            rabbit.GetComponent<CategoryThreeItemTrigger>().OnSingleClick(new PointerEventData(null));
            Assert.Equal((113, "113"), (Placed(page).category_id, Placed(page).oss_id));

            // Choosing the second first-level category reloads the second and third levels.
            p.first.content.GetChild(1).GetComponent<Toggle>().isOn = true;
            RunUntil(() => Names(p.third.content).SequenceEqual(new[] { "玫瑰", "向日葵" }));
            Assert.Equal(new[] { "花", "树" }, Names(p.sed.content));
            Assert.Equal((2, 21), (ConstValues.SelectedFirstCategoryId, ConstValues.SelectedSecondCategoryId));

            // Pushing the tiles up folds the two levels above them.
            var trigger = p.third.content.GetChild(0).GetComponent<CategoryThreeItemTrigger>();
            // Three moves of 40 push the tiles 120 up from (500, 300).
            var push = new PointerEventData(null) { position = new Vector2(500, 300) };
            trigger.OnBeginDrag(push);
            for (int i = 0; i < 3; i++)
            {
                push.delta = new Vector2(0, 40);
                push.position += push.delta;
                trigger.OnDrag(push);
            }
            trigger.OnEndDrag(push);
            Assert.False(p.first.scrollRect.vertical || p.sed.scrollRect.vertical);
        }

        /// <summary>B1: the asset panel closed and opened again while it slides away stays open.</summary>
        [Fact]
        public void B1_AssetPanelReopenedWhileClosingStaysOpen()
        {
            RectTransform canvas = Ui("Canvas", null, typeof(Canvas));
            AssetsMenu bar = AssetBar(canvas, out _);
            // The asset bar is found through an LScroll in the scene, wired here with its input
            // field.
            Wired<LScroll>(canvas, t =>
            {
                t.m_Content = Ui("Field", t.transform);
                t.lScrollInput = t.m_Content.gameObject.AddComponent<BELREDOR.Utils.LScrollInput>();
                t.lScrollInput.textComponent = Ui("Text", t.m_Content, typeof(Text)).GetComponent<Text>();
                t.lScrollInput.placeholder = Ui("Hint", t.m_Content, typeof(Text)).GetComponent<Text>();
            });
            MiddleManage panel = AssetPanel();
            // The panel is 600 high, so it is fully open at y -600.
            panel.MRectTransform.sizeDelta = new Vector2(800, 600);
            Set(panel, "assetIcon", Ui("Icon", panel.transform, typeof(RawImage)).GetComponent<RawImage>());
            Set(panel, "iconTextures", new Texture[] { new Texture2D(1, 1), new Texture2D(1, 1) });
            Set(panel, "scrollRectList", new List<ScrollRect>());
            panel.bottomAssetMenu = bar;
            panel.OnOpenMenu();
            RunUntil(() => panel.MRectTransform.anchoredPosition.y == -600f);

            panel.OnCloseMenu();
            // Two frames into the close slide, then reopened.
            EngineLoop.RunFrames(2);
            panel.OnOpenMenu();
            RunUntil(() => panel.MRectTransform.anchoredPosition.y == -600f);
            // One more frame lets anything the cut-off close left pending run before the check.
            EngineLoop.RunFrame();
            Assert.True(panel.isOpen && panel.gameObject.activeSelf);
        }

        /// <summary>Materials under a category, as the backend would also hold them.</summary>
        private static List<JsonObject> ExtraMaterials(int parentId, int count, string prefix) =>
            Enumerable.Range(0, count).Select(i => new JsonObject
            {
                ["category_id"] = 900000 + i, ["parent_id"] = parentId, ["deep"] = 3, ["type"] = "material", ["name"] = prefix + i.ToString("D2"),
                ["thum_url"] = Backend.AssetsUrl + "/img/red.png", ["asset_type"] = 1, ["oss_id"] = "211",
            }).ToList();

        /// <summary>B1: a long third level shows 28 tiles, asks for its next page as they fill and shows the later materials when scrolled down.</summary>
        [Fact]
        public void B1_ThirdLevelPagesInWhileScrolled()
        {
            string prefix = "素材" + NewPhone();
            // The 35 join the one material already under category 22, making 36.
            List<JsonObject> added = ExtraMaterials(22, 35, prefix);
            lock (Backend.Store)
            {
                Backend.Store.Categories.AddRange(added);
            }
            try
            {
                CategoryPanels p = BuildCategoryPanels();
                RunUntil(() => p.sed.content.childCount == 2);
                p.first.content.GetChild(1).GetComponent<Toggle>().isOn = true;
                RunUntil(() => Names(p.sed.content).SequenceEqual(new[] { "花", "树" }) && p.third.content.childCount == 2);
                p.sed.content.GetChild(1).GetComponent<Toggle>().isOn = true;
                RunUntil(() => AssetsManager.GetCategory(EnumAssetType.Category, 3, 22)?.data.Count == 36);
                // Only 28 tiles are made: 36 materials, but 28 cells reused while scrolling.
                Assert.Equal(28, p.third.content.childCount);
                Assert.Equal("松树", Names(p.third.content)[0]);

                p.third.scrollRect.verticalNormalizedPosition = 0;
                RunUntil(() => Names(p.third.content).Contains(prefix + "34"));
                // At the bottom the cells show the last 28 of the 36. The first 8 (the original
                // material and prefix 00..06) are scrolled out, leaving 07..34.
                Assert.Equal(Enumerable.Range(7, 28).Select(i => prefix + i.ToString("D2")), Names(p.third.content).OrderBy(n => n));
            }
            finally
            {
                lock (Backend.Store)
                {
                    // The store is shared between tests, so the added materials are taken out
                    // again even when the test fails.
                    Backend.Store.Categories.RemoveAll(added.Contains);
                }
            }
        }

        /// <summary>B1: a tile reused for another material while its old thumbnail still downloads shows the new material only.</summary>
        [Fact]
        public void B1_ReusedTileShowsItsNewMaterialOnly()
        {
            CategoryPanels p = BuildCategoryPanels();
            RunUntil(() => p.third.content.childCount == 5 && p.third.content.GetComponentsInChildren<CategoryThreeItem>().All(Shown));
            CategoryThreeItem tile = p.third.content.GetChild(0).GetComponent<CategoryThreeItem>();
            CategoryAssetModel dog = p.third.content.GetChild(1).GetComponent<CategoryThreeItem>().model;
            Texture dogPicture = p.third.content.GetChild(1).GetComponent<RawImage>().texture;
            // A query string unique to this run keeps the late picture out of the image cache, so
            // it has to be downloaded.
            var late = new CategoryAssetModel { name = "迟到", thum_url = Backend.AssetsUrl + "/img/blue.png?late=" + Guid.NewGuid().ToString("N") };

            tile.InitDate(late);
            tile.InitDate(dog);
            // The late picture is in the cache under its url's MD5 once downloaded; the next frame
            // lets its callback run.
            RunUntil(() => BELREDOR.Net.NetUtil.CheckFileExists(Config.ImageDirectory, BELREDOR.Net.NetUtil.StrToMD5(late.thum_url)));
            EngineLoop.RunFrame();
            Assert.Equal(Pixel(dogPicture), Pixel(tile.GetComponent<RawImage>().texture));
            Assert.Equal(dog.name, tile.nameText.text);
        }

        /// <summary>A prefab out of the scene, for a field that Instantiates it.</summary>
        internal static GameObject Template(RectTransform rect)
        {
            // Keyed by name and instance id, so two templates of the same name do not collide.
            Resources.Provide("Test/" + rect.name + rect.GetInstanceID(), rect.gameObject);
            return rect.gameObject;
        }

        /// <summary>A list cell: its background, and the "Picture" and "Name" its menu draws on.</summary>
        private static GameObject Cell()
        {
            RectTransform cell = Ui("Cell", null, new Vector2(128, 128), typeof(RawImage));
            Ui("Picture", cell, typeof(RawImage));
            Ui("Name", cell, typeof(Text));
            return Template(cell);
        }

        /// <summary>The long-press overlay shared by the lists: its colour and its label.</summary>
        private static GameObject Overlay()
        {
            RectTransform overlay = Ui("LongImage", null, typeof(RawImage));
            Ui("RawImage", overlay, typeof(RawImage));
            Ui("Text", overlay, typeof(Text));
            return Template(overlay);
        }

        private static void Level<T>(T menu, string level, RectTransform root, float height) where T : LThreeLevelMenu
        {
            RectTransform section = Ui(level, root, new Vector2(800, height));
            // Each level's list is 60 shorter than the level, the same 60 given as its hide size
            // below.
            RectTransform mask = Ui("Mask", section, new Vector2(800, height - 60), typeof(ScrollRect));
            RectTransform content = Ui("Content", mask, new Vector2(800, height - 60));
            mask.GetComponent<ScrollRect>().content = content;
            RectTransform entry = Ui("Entry", null, new Vector2(180, 60), typeof(Image), typeof(Button));
            Ui("Text", entry, typeof(Text));
            Set(content.gameObject.AddComponent<LMenulayout>(), "itemPrefab", Template(entry));
            RectTransform button = Ui("More", section, typeof(Image), typeof(Button));
            Ui("Text", button, typeof(Text));
            // Only the first two levels are built here; the menu's fields differ by level, with
            // their own spelling.
            bool first = level == "First";
            Set(menu, first ? "firstlayout" : "Secondlayout", content.GetComponent<LMenulayout>());
            Set(menu, first ? "maskFirstRectTransform" : "maskSecondRectTransform", mask);
            Set(menu, first ? "conentFirstRectTransform" : "conentSecondRectTransform", content);
            Set(menu, first ? "firstRectTransform" : "SecondRectTransform", section);
            Set(menu, first ? "firstButton" : "SecondButton", button.GetComponent<Button>());
            Set(menu, first ? "firstButtonSprite" : "SecondButtonSprite", Ui("Arrow", button));
            Set(menu, first ? "firstHideSize" : "secondHideSize", 60f);
        }

        /// <summary>
        /// A three-level side panel (the categories' or the themes') with its levels, its grid and
        /// the long-press overlay, inactive until the caller has wired its own fields.
        /// </summary>
        private static T SidePanel<T>() where T : LThreeLevelMenu
        {
            RectTransform root = Ui("ThemePanelManagel", Ui("Canvas", null, typeof(Canvas)), new Vector2(800, 1226));
            // Inactive until the caller has wired its own fields, so the menu starts with all of
            // them set.
            root.gameObject.SetActive(false);
            T menu = root.gameObject.AddComponent<T>();
            Level(menu, "First", root, 200);
            Level(menu, "Second", root, 200);
            RectTransform third = Ui("Third", root, new Vector2(800, 700));
            ScrollRect scroll = Scroll("Mask", third, new Vector2(800, 700), out RectTransform content);
            LLoopCreatGameObject grid = content.gameObject.AddComponent<LLoopCreatGameObject>();
            Set(grid, "itemPrefab", Cell());
            Set(menu, "loopCreatGameObject", grid);
            Set(menu, "ThirdRectTransform", third);
            Set(menu, "maskThirdRectTransform", (RectTransform)scroll.transform);
            Set(menu, "LongImageProfable", Overlay());
            return menu;
        }

        private static LClassifLoad CategorySidePanel()
        {
            LClassifLoad menu = SidePanel<LClassifLoad>();
            Set(menu, "classifStyleToggle", Tab(menu.transform));
            // Found by path: the scroll view Level built for the second level.
            Set(menu, "secondScroll", menu.transform.Find("Second/Mask").GetComponent<ScrollRect>());
            Set(menu, "parentRect", (RectTransform)menu.transform);
            menu.gameObject.SetActive(true);
            return menu;
        }

        /// <summary>The theme side panel with its style tab and label; the theme tabs must be loaded.</summary>
        private static LFairyTaleLoad ThemeSidePanel()
        {
            LFairyTaleLoad menu = SidePanel<LFairyTaleLoad>();
            Set(menu, "themeStyleToggle", Tab(menu.transform));
            Set(menu, "themeStyleText", Ui("Style", menu.transform, typeof(Text)).GetComponent<Text>());
            menu.gameObject.SetActive(true);
            return menu;
        }

        /// <summary>A tab that is on, with its label.</summary>
        private static Toggle Tab(Transform parent)
        {
            Toggle tab = Ui("Tab", parent, typeof(Toggle)).GetComponent<Toggle>();
            Ui("Label", tab.transform, typeof(Text));
            tab.isOn = true;
            return tab;
        }

        private static string[] Entries(LThreeLevelMenu menu, string level) =>
            ((RectTransform)menu.transform.Find(level + "/Mask/Content")).Cast<Transform>().Select(e => e.GetComponentInChildren<Text>().text).ToArray();

        private static string[] CellNames(LThreeLevelMenu menu) => Cells(menu).Select(c => c.Find("Name").GetComponent<Text>().text).ToArray();

        private static bool Drawn(Transform cell) => cell.Find("Picture").GetComponent<RawImage>().texture != null;

        /// <summary>A press, three sideways moves and a release on a cell: its item is dragged out to where the pointer ends.</summary>
        private static Vector2 DragOut(Transform cell)
        {
            var trigger = cell.GetComponent<ObservableHorizontalDragAddVerticalSlideTrigger>();
            // Starts at the screen's centre. Three moves of (40, 2) end 120 to the right and 6 up,
            // a mostly sideways drag that takes the item out rather than scrolling.
            Vector2 at = new Vector2(Screen.width / 2, Screen.height / 2);
            var data = new PointerEventData(null) { button = PointerEventData.InputButton.Left, position = at };
            trigger.OnPointerDown(data);
            trigger.OnBeginDrag(data);
            for (int i = 0; i < 3; i++)
            {
                data.delta = new Vector2(40, 2);
                data.position = at += data.delta;
                trigger.OnDrag(data);
            }
            trigger.OnEndDrag(data);
            trigger.OnPointerUp(data);
            return at;
        }

        /// <summary>
        /// Runs the pointer-click handler on the target object, as a click from the event system
        /// would.
        /// </summary>
        private static void Click(Component target) =>
            ExecuteEvents.Execute(target.gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler);

        /// <summary>B1: the editor's category panel lists the three levels, follows a choice and drags a material onto the page.</summary>
        [Fact]
        public void B1_SidePanelBrowsesCategoriesAndDragsOneOut()
        {
            LClassifLoad menu = CategorySidePanel();
            RunUntil(() => CellNames(menu).Length == 5 && Cells(menu).All(Drawn));
            Assert.Equal(new[] { "动物", "植物" }, Entries(menu, "First"));
            Assert.Equal(new[] { "陆地动物", "海洋动物" }, Entries(menu, "Second"));
            Assert.Equal(new[] { "小猫", "小狗", "小兔", "大象", "小鸟" }, CellNames(menu));
            Assert.Equal((1, 11, AssetsMenu.LoadAssetsType.CategoryAssets), (ConstValues.SelectedFirstCategoryId, ConstValues.SelectedSecondCategoryId, AssetsMenu.loadAssetsType));

            menu.transform.Find("First/Mask/Content").GetChild(1).GetComponent<Button>().onClick.Invoke();
            RunUntil(() => CellNames(menu).SequenceEqual(new[] { "玫瑰", "向日葵" }) && Cells(menu).All(Drawn));
            Assert.Equal(new[] { "花", "树" }, Entries(menu, "Second"));
            Assert.Equal((2, 21), (ConstValues.SelectedFirstCategoryId, ConstValues.SelectedSecondCategoryId));

            Transform page = OpenPage(212);
            Vector2 drop = DragOut(Cells(menu)[1]);
            EImageModel placed = Placed(page);
            Assert.Equal((212, "212"), (placed.category_id, placed.oss_id));
            // The placed element sits where the drag ended.
            Assert.Equal(drop, (Vector2)page.GetChild(0).position);
        }

        /// <summary>B1: a drag icon that the closing panel has already returned is not returned again when its drag ends, so two later drags get two icons.</summary>
        [Fact]
        public void B1_DragIconReturnedOnceWhenThePanelClosesMidDrag()
        {
            // Provides the pool's prefabs, the icon among them.
            OpenPage();
            var icons = new IconPool();
            GameObject dragged = icons.Get();
            icons.ClearAll();
            // The icon is released after ClearAll has already returned it. The two Gets must then
            // hand out two different icons.
            icons.Release(dragged);
            Assert.NotSame(icons.Get(), icons.Get());
        }

        /// <summary>B1: the side panel's long material list reuses its cells while scrolled: a cell shows the material it stands for however late an earlier one's picture arrives.</summary>
        [Fact]
        public void B1_SidePanelCellsScrolledShowTheirOwnPictures()
        {
            // After the five animals, 35 blue materials but two red ones, the 29th and 30th of all.
            List<JsonObject> added = ExtraMaterials(11, 35, "素材" + NewPhone());
            // Indexes 23 and 24 keep the red picture. After the five animals they are the 29th and
            // 30th materials, just past the 28 cells.
            foreach (JsonObject material in added.Take(23).Concat(added.Skip(25)))
            {
                material["thum_url"] = Backend.AssetsUrl + "/img/blue.png";
            }
            lock (Backend.Store)
            {
                Backend.Store.Categories.AddRange(added);
            }
            try
            {
                LClassifLoad menu = CategorySidePanel();
                RunUntil(() => CellNames(menu).Length == 28 && Cells(menu).All(Drawn));
                ScrollRect scroll = menu.transform.Find("Third/Mask").GetComponent<ScrollRect>();
                RawImage first = Cells(menu)[0].Find("Picture").GetComponent<RawImage>();
                // The top cell's colour before scrolling, to compare with after.
                Color yellow = ((Texture2D)first.texture).GetPixel(0, 0);
                int cached = Directory.GetFiles(Config.ImageDirectory).Length;

                // Down to the red ones, whose pictures load, and back up before they have come.
                lock (Backend.Store)
                {
                    scroll.verticalNormalizedPosition = 0;
                    EngineLoop.RunFrame();
                    scroll.verticalNormalizedPosition = 1;
                    EngineLoop.RunFrame();
                }
                // One new cached file: both red materials share one url, and its picture has now
                // arrived after the cells went back to the top.
                RunUntil(() => Directory.GetFiles(Config.ImageDirectory).Length == cached + 1);
                // The extra frame lets the late picture's callback run; it must not draw over the
                // top cell.
                EngineLoop.RunFrame();
                Assert.Equal(yellow, ((Texture2D)first.texture).GetPixel(0, 0));
            }
            finally
            {
                lock (Backend.Store)
                {
                    Backend.Store.Categories.RemoveAll(added.Contains);
                }
            }
        }

        private sealed class ThemePanels
        {
            public YAssetFirstContent first;
            public YAssetSedContent sed;
            public YAssetThirdContent third;
            public YAssetFourthContent fourth;
        }

        /// <summary>The theme scene's panel: the theme tabs, two levels of theme tiles and the backgrounds.</summary>
        private static ThemePanels BuildThemePanels()
        {
            ProvideTypeTile();
            RectTransform tab = Ui("Asset_FirstTheme", null, typeof(Toggle));
            Set(tab.gameObject.AddComponent<YBgFirstTheme>(), "text", Ui("Text", tab, typeof(Text)).GetComponent<Text>());
            Resources.Provide("Prefabs/Theme/Asset_FirstTheme", tab.gameObject);
            // A background tile of 300 by 200.
            RectTransform bg = Ui("Asset_Bg", null, new Vector2(300, 200), typeof(FilletImage));
            YBgThirdTypeItem bgItem = bg.gameObject.AddComponent<YBgThirdTypeItem>();
            bgItem.rawImage = bg.GetComponent<FilletImage>();
            bgItem.themeName = Ui("Name", bg, typeof(Text)).GetComponent<Text>();
            Set(bgItem, "loading", Ui("Loading", bg).gameObject);
            Resources.Provide("Prefabs/Theme/Asset_Bg", bg.gameObject);

            RectTransform panel = Ui("Theme", Ui("Canvas", null, typeof(Canvas)), new Vector2(1000, 1400));
            RectTransform types = Ui("Types", panel, new Vector2(1000, 100), typeof(ToggleGroup));
            var p = new ThemePanels();
            ScrollRect sedScroll = Scroll("Second", panel, new Vector2(1000, 300), out RectTransform sedContent);
            ScrollRect thirdScroll = Scroll("Third", panel, new Vector2(1000, 300), out RectTransform thirdContent);
            ScrollRect fourthScroll = Scroll("Fourth", panel, new Vector2(1000, 700), out RectTransform fourthContent);
            // The tab row stays inactive until the levels below are wired, and starts last.
            types.gameObject.SetActive(false);
            p.first = types.gameObject.AddComponent<YAssetFirstContent>();
            p.first.content = types;
            p.sed = sedScroll.gameObject.AddComponent<YAssetSedContent>();
            (p.sed.scrollRect, p.sed.content) = (sedScroll, sedContent);
            p.third = thirdScroll.gameObject.AddComponent<YAssetThirdContent>();
            (p.third.scrollRect, p.third.content) = (thirdScroll, thirdContent);
            p.fourth = fourthScroll.gameObject.AddComponent<YAssetFourthContent>();
            (p.fourth.scrollRect, p.fourth.content) = (fourthScroll, fourthContent);
            Set(p.first, "sedContent", p.sed);
            p.sed.thirdParent = (RectTransform)thirdScroll.transform;
            p.sed.thirdContent = p.third;
            Set(p.third, "themePanel", panel);
            Set(p.third, "typeRect", types);
            Set(p.third, "sedContent", (RectTransform)sedScroll.transform);
            Set(p.third, "thirdContent", (RectTransform)thirdScroll.transform);
            Set(p.third, "fourthParent", (RectTransform)fourthScroll.transform);
            p.third.fourthContent = p.fourth;
            Set(p.third, "sed", p.sed);
            types.gameObject.SetActive(true);
            return p;
        }

        /// <summary>The loading dialog that zooms a picked background up to the screen.</summary>
        private static void ProvideLoadingScene()
        {
            RectTransform dialog = Ui("LoadingScene", null, new Vector2(Screen.width, Screen.height));
            LoadingScene loading = dialog.gameObject.AddComponent<LoadingScene>();
            RectTransform image = Ui("Image", dialog, typeof(RawImage));
            Set(loading, "rawImage", image.GetComponent<RawImage>());
            Set(loading, "rect", image);
            Set(loading, "longIng", Ui("Loading", dialog).gameObject);
            Set(loading, "selfRectTransform", dialog);
            // Provided inactive; the picked background opens it.
            dialog.gameObject.SetActive(false);
            Resources.Provide("Prefabs/Dialogues/LoadingScene", dialog.gameObject);
        }

        private static string[] BackgroundNames(ThemePanels p) =>
            p.fourth.content.Cast<Transform>().Select(t => t.GetComponent<YBgThirdTypeItem>().themeModel.name).ToArray();

        /// <summary>B2: the theme scene opens on the first theme of each level with its backgrounds (the theme's colours load too); a background starts a new book on it, once however often it is tapped.</summary>
        [Fact]
        public void B2_ThemeScenePicksABackgroundForANewBook()
        {
            // The theme panel is built only once the theme scene is current.
            OMScenesManager.LoadScene(EnumSceneType.Theme, UnityEngine.SceneManagement.LoadSceneMode.Single);
            RunUntil(() => OMScenesManager.CurrentScene == EnumSceneType.Theme);
            ThemePanels p = BuildThemePanels();
            RunUntil(() => p.fourth.content.childCount == 3 && p.fourth.content.GetComponentsInChildren<FilletImage>().All(i => i.texture != null));
            Assert.Equal(new[] { "童话", "自然" }, p.first.content.Cast<Transform>().Select(t => t.GetComponent<YBgFirstTheme>().text.text));
            Assert.Equal(new[] { "经典童话", "现代童话" }, Names(p.sed.content));
            Assert.Equal(new[] { "森林", "城堡" }, Names(p.third.content));
            Assert.Equal(new[] { "森林早晨", "森林夜晚", "森林秋天" }, BackgroundNames(p));
            Assert.Equal((1001, 1011, 1111), (ConstValues.SelectedFirstThemeId, ConstValues.SelectedSecThemeId, ConstValues.SelectedThirdThemeId));
            // The chosen third-level theme also has its two colours.
            Assert.Equal((EnumLoadState.OK, 2), Call<EnumLoadState, int>(cb => AssetsManager.LoadThemeColor(1111, cb)));
            Assert.Equal("#FF8C5AFF", AssetsManager.GetThemeColor(1111).data[1].bottom_color_value);

            // The second third-level theme has a single background.
            p.third.content.GetChild(1).GetComponent<Toggle>().isOn = true;
            RunUntil(() => BackgroundNames(p).SequenceEqual(new[] { "城堡" }));
            Assert.Equal(1112, ConstValues.SelectedThirdThemeId);

            ProvideLoadingScene();
            YBgThirdTypeItem castle = p.fourth.content.GetChild(0).GetComponent<YBgThirdTypeItem>();
            RunUntil(() => castle.rawImage.texture != null);
            var tap = new PointerEventData(null) { position = new Vector2(500, 500) };
            var opened = new List<PageModel>();
            UnityEngine.Events.UnityAction<CoursewareModel, PageModel> onOpened = (cm, page) => opened.Add(page);
            CoursewareManager.OnOpenedCourseware += onOpened;
            castle.OnPointerClick(tap);
            // A second tap on the same background must not start a second book.
            castle.OnPointerClick(tap);
            RunUntil(() => opened.Count == 1);
            // A further second catches a late second opening.
            EngineLoop.RunFor(1f);
            CoursewareManager.OnOpenedCourseware -= onOpened;
            Assert.Single(opened);
            Assert.Equal((4, Backend.AssetsUrl + "/img/red.png"), (opened[0].theme_id, opened[0].theme_url));
            Assert.Equal(new[] { opened[0].page_id }, CoursewareManager.CurrentCM.page_ids);
        }

        /// <summary>B2: theme levels of more than 25 themes ask for their next page within their own theme as their tiles fill.</summary>
        [Fact]
        public void B2_ThemeLevelsPageInWithinTheirTheme()
        {
            // 24 themes under 1001 at level 2 and 34 under 1011 at level 3. With the two already
            // under each, that makes 26 and 36.
            List<JsonObject> added = Enumerable.Range(0, 58).Select(i => new JsonObject
            {
                ["category_id"] = 900000 + i, ["parent_id"] = i < 24 ? 1001 : 1011, ["deep"] = i < 24 ? 2 : 3, ["type"] = "theme",
                ["theme_type"] = 1, ["name"] = "主题" + i, ["thum_url"] = Backend.AssetsUrl + "/img/red.png",
            }).ToList();
            lock (Backend.Store)
            {
                Backend.Store.Categories.AddRange(added);
            }
            try
            {
                OMScenesManager.LoadScene(EnumSceneType.Theme, UnityEngine.SceneManagement.LoadSceneMode.Single);
                RunUntil(() => OMScenesManager.CurrentScene == EnumSceneType.Theme);
                ThemePanels p = BuildThemePanels();
                // The grid's item callback is set once the second level has shown its first page.
                RunUntil(() => p.sed.m_grid?.onInitializeItem != null && AssetsManager.GetCategory(EnumAssetType.Theme, 3, 1011)?.data.Count == 36);
                Assert.Equal(26, AssetsManager.GetCategory(EnumAssetType.Theme, 2, 1001).data.Count);
                // Nothing is loaded at level 2 under parent 2.
                Assert.Null(AssetsManager.GetCategory(EnumAssetType.Theme, 2, 2));
            }
            finally
            {
                lock (Backend.Store)
                {
                    Backend.Store.Categories.RemoveAll(added.Contains);
                }
            }
        }

        /// <summary>B2: the start preloads the theme tabs, so the editor's theme panel opens on the fairy-tale themes, their levels and materials, and follows a choice.</summary>
        [Fact]
        public void B2_SidePanelOpensOnTheFairyTaleThemesPreloadedAtStart()
        {
            // The version check runs once per process; an earlier test's start may have done it.
            typeof(PictureBookManager).GetProperty(nameof(PictureBookManager.IsCheckVersion)).SetValue(null, false);
            // Starts the app as at launch, which preloads the theme tabs.
            Player.Program.Start();
            // The two theme tabs must be preloaded before the side panel opens.
            RunUntil(() => AssetsManager.GetCategory(EnumAssetType.Theme, 1)?.data.Count == 2);
            LFairyTaleLoad menu = ThemeSidePanel();
            Text style = menu.transform.Find("Style").GetComponent<Text>();
            RunUntil(() => CellNames(menu).Length == 3 && Cells(menu).All(Drawn));
            Assert.Equal("童话", style.text);
            Assert.Equal(new[] { "经典童话", "现代童话" }, Entries(menu, "First"));
            Assert.Equal(new[] { "森林", "城堡" }, Entries(menu, "Second"));
            Assert.Equal(new[] { "蘑菇", "小木屋", "小猫咪" }, CellNames(menu));
            Assert.Equal((1001, 1011, 1111, AssetsMenu.LoadAssetsType.ThemeAssets), (ConstValues.SelectedFirstThemeId, ConstValues.SelectedSecThemeId, ConstValues.SelectedThirdThemeId, AssetsMenu.loadAssetsType));

            menu.transform.Find("Second/Mask/Content").GetChild(1).GetComponent<Button>().onClick.Invoke();
            RunUntil(() => CellNames(menu).SequenceEqual(new[] { "旗帜" }));
            Assert.Equal(1112, ConstValues.SelectedThirdThemeId);
        }

        /// <summary>The bottom asset bar: its pooled tiles.</summary>
        private static AssetsMenu AssetBar(Transform parent, out RectTransform content)
        {
            RectTransform bar = Ui("Assets", parent, new Vector2(1600, 200));
            bar.gameObject.SetActive(false);
            AssetsMenu menu = bar.gameObject.AddComponent<AssetsMenu>();
            Set(menu, "scrollRect", Scroll("Scroll", bar, new Vector2(1600, 200), out content));
            Set(menu, "content", content);
            Set(menu, "assetItemPrefab", Template(Ui("AssetItem", null, new Vector2(128, 128), typeof(RawImage), typeof(AssetItem))));
            bar.gameObject.SetActive(true);
            return menu;
        }

        private static RawImage[] Tiles(Transform content) =>
            content.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<RawImage>()).ToArray();

        /// <summary>B3: a typed search and a spoken one fill the asset bar with what they found; the search bar widens once for the hidden hint; holding the voice button swaps the hint for the listening notice.</summary>
        [Fact]
        public void B3_TypedOrSpokenSearchFillsTheAssetBar()
        {
            RectTransform canvas = Ui("Canvas", null, typeof(Canvas));
            AssetsMenu menu = AssetBar(canvas, out RectTransform content);
            RectTransform notice = Ui("Recording", canvas, typeof(SoundRecordUI));
            Set(notice.GetComponent<SoundRecordUI>(), "panel", Ui("Panel", notice).gameObject);
            Set(notice.GetComponent<SoundRecordUI>(), "hintText", Ui("Text", notice, typeof(Text)).GetComponent<Text>());
            RectTransform bar = Ui("Search", canvas, new Vector2(600, 100));
            RVoiceSearchControl search = Ui("Voice", bar, typeof(Image)).gameObject.AddComponent<RVoiceSearchControl>();
            search.assetsMenu = menu;
            search.bottomTrans = bar;
            search.inputField = Ui("Field", bar, new Vector2(300, 80), typeof(InputField)).GetComponent<InputField>();
            search.searchText = Ui("Text", Ui("Hint", bar), typeof(Text)).GetComponent<Text>();
            GameObject hint = search.searchText.transform.parent.gameObject;
            // One frame lets the search control start.
            EngineLoop.RunFrame();

            search.inputField.onEndEdit.Invoke("小");
            // Seven materials match the typed text.
            RunUntil(() => Tiles(content).Length == 7 && Tiles(content).All(t => t.texture != null));
            Assert.Equal((AssetsMenu.LoadAssetsType.SearchAssets, "小"), (AssetsMenu.loadAssetsType, AssetsMenu.searchKey));
            Assert.False(hint.activeSelf);
            // Hiding the hint widens the bar from 600 to 930; the same search again must not widen
            // it further.
            Assert.Equal(930f, bar.sizeDelta.x);
            search.inputField.onEndEdit.Invoke("小");
            Assert.Equal(930f, bar.sizeDelta.x);

            search.OnPointerDown(new PointerEventData(null));
            Assert.Equal("语音识别中.....", notice.GetComponentInChildren<Text>().text);
            Assert.True(notice.Find("Panel").gameObject.activeSelf);
            // Hands the result over as the recognizer would.
            VoiceRecognizeManager.Instance.OnResult("大象");
            RunUntil(() => Tiles(content).Length == 1);
            Assert.Equal("大象", search.inputField.text);
            Assert.Equal("大象", AssetsManager.GetSearch("大象").data.Single().name);
            // Releasing the button shows the hint again, narrows the bar back to 600 and hides the
            // notice.
            search.OnPointerUp(new PointerEventData(null));
            Assert.True(hint.activeSelf);
            Assert.Equal(600f, bar.sizeDelta.x);
            Assert.False(notice.Find("Panel").gameObject.activeSelf);
        }

        private static int[] Collected(int userId)
        {
            lock (Backend.Store)
            {
                // Only material collections count, sorted by id.
                return Backend.Store.Collections.Where(c => c.UserId == userId && c.Kind == "material").Select(c => int.Parse(c.Id)).OrderBy(i => i).ToArray();
            }
        }

        /// <summary>The user's collection in the personal panel.</summary>
        private static RPersonalAssetsMenu PersonalCollection()
        {
            RectTransform rect = Ui("Collection", Ui("Canvas", null, typeof(Canvas)), new Vector2(1000, 700));
            rect.gameObject.SetActive(false);
            RPersonalAssetsMenu personal = rect.gameObject.AddComponent<RPersonalAssetsMenu>();
            Set(personal, "scrollRect", Scroll("Scroll", rect, new Vector2(1000, 700), out RectTransform content));
            Set(personal, "content", content);
            rect.gameObject.SetActive(true);
            return personal;
        }

        private static CategoryThreeItem[] Tiles(RPersonalAssetsMenu personal) =>
            personal.GetComponentsInChildren<CategoryThreeItem>().Where(t => t != null).ToArray();

        /// <summary>B4: a long press on a material offers to collect it and a tap on the offer does; the personal panel lists the collection and a long press there takes one out.</summary>
        [Fact]
        public void B4_CollectAMaterialAndTakeItOutOfTheCollection()
        {
            int userId = SignIn().user_id;
            // The tiles' collect pop-up belongs to this panel.
            AssetPanel();
            RPersonalAssetsMenu personal = PersonalCollection();
            CategoryPanels p = BuildCategoryPanels();
            RunUntil(() => p.third.content.childCount == 5);
            CategoryThreeItem cat = p.third.content.GetChild(0).GetComponent<CategoryThreeItem>();
            cat.GetComponent<CategoryThreeItemTrigger>().OnLongPress(new PointerEventData(null));
            Assert.True(cat.asset_Collect.gameObject.activeSelf);
            Assert.Equal("点击收藏", cat.asset_Collect.titleText.text);
            // Hides the offer and adds the cat's id, 111, on the server.
            Click(cat.asset_Collect);
            RunUntil(() => !cat.asset_Collect.gameObject.activeSelf && Collected(userId).Length == 1);
            Assert.Equal("已经收藏", cat.asset_Collect.titleText.text);
            Assert.Equal(new[] { 111 }, Collected(userId));

            personal.OpenCollectionAssets(true);
            RunUntil(() => personal.isCollectionInit);
            Assert.Equal(new[] { "小猫" }, Tiles(personal).Select(t => t.model.name));
            CategoryThreeItem dog = p.third.content.GetChild(1).GetComponent<CategoryThreeItem>();
            dog.GetComponent<CategoryThreeItemTrigger>().OnLongPress(new PointerEventData(null));
            // A long press on another tile puts the earlier tile's offer away.
            Assert.False(cat.asset_Collect.gameObject.activeSelf);
            Click(dog.asset_Collect);
            RunUntil(() => Tiles(personal).Length == 2);
            // Newest first: the dog, collected last, leads.
            Assert.Equal(new[] { "小狗", "小猫" }, Tiles(personal).Select(t => t.model.name));

            // The second tile is the cat.
            CategoryThreeItem kept = Tiles(personal)[1];
            kept.GetComponent<CategoryThreeItemTrigger>().OnLongPress(new PointerEventData(null));
            Assert.Equal("取消收藏", kept.asset_Collect.titleText.text);
            Click(kept.asset_Collect);
            RunUntil(() => Tiles(personal).Length == 1);
            Assert.Equal("小狗", Tiles(personal)[0].model.name);
            Assert.Equal(new[] { 112 }, Collected(userId));
        }

        /// <summary>The cloud storage settings, fetched as the start does after the version check.</summary>
        private static void CloudStorage()
        {
            // A fresh process has no client yet.
            FieldInfo client = typeof(OssServices).GetField("client", BindingFlags.Static | BindingFlags.NonPublic);
            // Cleared so the settings are fetched again, as in a fresh process; any error fails
            // the test.
            client.SetValue(null, null);
            OssServices.Initialized(e => Assert.Fail(e));
            RunUntil(() => client.GetValue(null) != null);
        }

        /// <summary>
        /// Type 3 holds the photos and type 4 the doodles in these tests.
        /// </summary>
        private static (int, string)[] Uploads(int userId, int type)
        {
            lock (Backend.Store)
            {
                return Backend.Store.Uploads.Where(u => u.UserId == userId && u.Type == type).Select(u => (u.MaterialId, u.Url)).ToArray();
            }
        }

        /// <summary>The personal panel's photos with the shared long-press menu (delete, cut out).</summary>
        private static PersonalMyPhotosPanle PhotosPanel(out LLongGameObject longMenu)
        {
            RectTransform canvas = Ui("Canvas", null, typeof(Canvas));
            RectTransform menuRect = Ui("LongMenu", canvas);
            menuRect.gameObject.SetActive(false);
            longMenu = menuRect.gameObject.AddComponent<LLongGameObject>();
            Set(longMenu, "menu", Ui("Menu", menuRect));
            // The menu stays hidden until a long press.
            longMenu.transform.Find("Menu").gameObject.SetActive(false);
            Set(longMenu, "deleteButton", Ui("Delete", menuRect, typeof(Image), typeof(Button)).GetComponent<Button>());
            Set(longMenu, "modifyButton", Ui("Modify", menuRect, typeof(Image), typeof(Button)).GetComponent<Button>());
            menuRect.gameObject.SetActive(true);

            RectTransform rect = Ui("Photos", canvas, new Vector2(800, 700));
            rect.gameObject.SetActive(false);
            PersonalMyPhotosPanle photos = rect.gameObject.AddComponent<PersonalMyPhotosPanle>();
            Set(photos, "myPhoToggle", Tab(canvas));
            Scroll("Scroll", rect, new Vector2(800, 700), out RectTransform content);
            LLoopCreatGameObject grid = content.gameObject.AddComponent<LLoopCreatGameObject>();
            Set(grid, "itemPrefab", Cell());
            Set(photos, "loopCreatGameObject", grid);
            Set(photos, "LongImageProfable", Overlay());
            Set(photos, "userUploadingIcon", Ui("Uploading", rect));
            Set(photos, "selecTransform", Ui("Selected", rect));
            rect.gameObject.SetActive(true);
            return photos;
        }

        /// <summary>
        /// Only active cells with a "Picture" child, which leaves out the long-press overlay.
        /// </summary>
        private static Transform[] Cells(Component panel) =>
            panel.GetComponentInChildren<LLoopCreatGameObject>().transform.Cast<Transform>().Where(c => c.gameObject.activeSelf && c.Find("Picture") != null).ToArray();

        /// <summary>Whether the panel has shown the first page of its list.</summary>
        private static bool Listed(Component panel) => panel.GetComponentInChildren<LLoopCreatGameObject>().OnInitializeItem != null;

        /// <summary>
        /// Down and up with no wait between is a tap, not a long press.
        /// </summary>
        private static void Tap(Transform cell)
        {
            var trigger = cell.GetComponent<ObservableHorizontalDragAddVerticalSlideTrigger>();
            trigger.OnPointerDown(new PointerEventData(null));
            trigger.OnPointerUp(new PointerEventData(null));
        }

        private static void LongPress(Transform cell, Func<bool> shown)
        {
            // Held until the wanted thing shows, at most 3 seconds.
            var trigger = cell.GetComponent<ObservableHorizontalDragAddVerticalSlideTrigger>();
            trigger.OnPointerDown(new PointerEventData(null));
            RunUntil(shown, 3f);
            trigger.OnPointerUp(new PointerEventData(null));
        }

        /// <summary>B5: my photos list the user's uploads, newest first; a tap places one on the page and its long-press menu deletes it here and on the server.</summary>
        [Fact]
        public void B5_MyPhotosListPlaceAndDelete()
        {
            int userId = SignIn().user_id;
            string red = Backend.AssetsUrl + "/img/red.png", blue = Backend.AssetsUrl + "/img/blue.png";
            Assert.True(Call<bool>(cb => AssetsManager.UserUploadMaterial(red, cb)));
            Assert.True(Call<bool>(cb => AssetsManager.UserUploadMaterial(blue, cb)));
            // Cleared so the panel lists the uploads from the server.
            AssetsManager.ClearUserAssets();
            PersonalMyPhotosPanle photos = PhotosPanel(out LLongGameObject longMenu);
            RunUntil(() => Cells(photos).Length == 2 && Cells(photos).All(Drawn));
            Assert.Equal(AssetsMenu.LoadAssetsType.PhotosAssets, AssetsMenu.loadAssetsType);
            // Newest first: blue, uploaded last, leads.
            Assert.Equal(new[] { blue, red }, Cells(photos).Select(c => ((UserUploadModel)photos.GetComponentInChildren<LLoopCreatGameObject>().UniRxCategoryAssetModeldDictionary[(RectTransform)c].model.Value).url));

            Transform page = OpenPage();
            Tap(Cells(photos)[1]);
            Assert.Equal(red, Placed(page).oss_url);

            Transform blueCell = Cells(photos)[0];
            // A delete the server refuses keeps the photo.
            string path = Config.API.delUserMaterial;
            // A path the server does not serve makes the delete fail and log an error.
            Config.API.delUserMaterial = "api/v2/nowhere";
            bool refused = false;
            Application.LogCallback log = (message, stack, type) => refused |= type == LogType.Error;
            Application.logMessageReceived += log;
            try
            {
                LongPress(blueCell, () => longMenu.transform.Find("Menu").gameObject.activeSelf);
                longMenu.transform.Find("Delete").GetComponent<Button>().onClick.Invoke();
                RunUntil(() => refused);
                // One more frame lets any late removal show before the count.
                EngineLoop.RunFrame();
                Assert.Equal(2, Cells(photos).Length);
            }
            finally
            {
                Application.logMessageReceived -= log;
                // Config.API is shared, so the path is put back even when the test fails.
                Config.API.delUserMaterial = path;
            }
            LongPress(blueCell, () => longMenu.transform.Find("Menu").gameObject.activeSelf);
            longMenu.transform.Find("Delete").GetComponent<Button>().onClick.Invoke();
            // A destroyed Unity object compares equal to null, so this waits for the cell to be
            // destroyed.
            RunUntil(() => blueCell == null && Uploads(userId, 3).Length == 1);
            Assert.Equal(red, Uploads(userId, 3)[0].Item2);
            Assert.Single(Cells(photos));
        }

        /// <summary>A picture file, as the device's album or camera keeps it.</summary>
        private static string PictureFile(int width, int height)
        {
            string path = Path.Combine(Application.persistentDataPath, "device-" + width + "x" + height + ".png");
            // A blank texture of the given size; the tests compare sizes only.
            File.WriteAllBytes(path, new Texture2D(width, height).EncodeToPNG());
            return path;
        }

        /// <summary>B10: a photo picked from the album, or taken with the camera, by the panel's buttons goes into my photos: shown at once, uploaded, then kept on the server; a cancelled pick adds nothing.</summary>
        [Fact]
        public void B10_PickedPhotosAreUploadedToMyPhotos()
        {
            int userId = SignIn().user_id;
            CloudStorage();
            PersonalMyPhotosPanle photos = PhotosPanel(out _);
            GameObject uploading = photos.transform.Find("Uploading").gameObject;
            RunUntil(() => Listed(photos));

            // The next album or camera pick gets this file.
            DevicePhotos.Put(PictureFile(40, 30));
            photos.AlbumBtnClick();
            RunUntil(() => Uploads(userId, 3).Length == 1);
            RunUntil(() => !uploading.activeSelf);
            Transform cell = Cells(photos).Single();
            Assert.Equal((40, 30), (cell.Find("Picture").GetComponent<RawImage>().texture.width, cell.Find("Picture").GetComponent<RawImage>().texture.height));
            var model = (UserUploadModel)photos.GetComponentInChildren<LLoopCreatGameObject>().UniRxCategoryAssetModeldDictionary[(RectTransform)cell].model.Value;
            Assert.Equal(Uploads(userId, 3)[0], (model.material_id, model.url));
            // The photo is kept under a server url, not the picked file's path.
            Assert.StartsWith("http://picturebooks.localhost:", model.url);

            DevicePhotos.Put(PictureFile(20, 50));
            photos.CameraBtnClick();
            RunUntil(() => Uploads(userId, 3).Length == 2);
            // Nothing has been put for this pick, so it counts as cancelled and adds nothing.
            photos.AlbumBtnClick();
            EngineLoop.RunFrames(5);
            Assert.Equal(2, Cells(photos).Length);
            Assert.Equal(2, Uploads(userId, 3).Length);

            // A photo the server does not take is not left in the list as if kept.
            string path = Config.API.userUpload;
            Config.API.userUpload = "api/v2/nowhere";
            try
            {
                DevicePhotos.Put(PictureFile(30, 30));
                photos.AlbumBtnClick();
                bool added = false;
                // The photo may show while it uploads; the wait is for the upload to end, after
                // which it must be gone.
                RunUntil(() => (added |= Cells(photos).Length == 3) && !uploading.activeSelf);
                EngineLoop.RunFrame();
                Assert.Equal(2, Cells(photos).Length);
            }
            finally
            {
                Config.API.userUpload = path;
            }
        }

        /// <summary>B5: a long list of my photos reuses its cells while scrolled: a cell shows the photo it stands for however late an earlier one's picture arrives, and a photo just picked is drawn again, uploaded, when scrolled back to.</summary>
        [Fact]
        public void B5_MyPhotosScrolledShowTheirOwnPictures()
        {
            int userId = SignIn().user_id;
            CloudStorage();
            string red = Backend.AssetsUrl + "/img/red.png", blue = Backend.AssetsUrl + "/img/blue.png";
            // Loads the blue picture first, so the cache holds it and the red one comes as a
            // second file.
            Ok<Texture2D>((ok, err) => HttpHelper.LoadTexture(blue, ok, err));
            lock (Backend.Store)
            {
                // Newest first: 28 blue photos, then 2 red ones.
                foreach (string url in Enumerable.Repeat(red, 2).Concat(Enumerable.Repeat(blue, 28)))
                {
                    Backend.Store.Uploads.Add(new global::Backend.Upload { MaterialId = Backend.Store.NextId(), UserId = userId, Type = 3, Url = url, ThumUrl = url, Name = "照片" });
                }
            }
            PersonalMyPhotosPanle photos = PhotosPanel(out _);
            LLoopCreatGameObject grid = photos.GetComponentInChildren<LLoopCreatGameObject>();
            ScrollRect scroll = grid.GetComponentInParent<ScrollRect>();
            RunUntil(() => Listed(photos) && Cells(photos).All(Drawn));
            Transform first = Cells(photos)[0];
            Texture2D Picture(Transform cell) => (Texture2D)cell.Find("Picture").GetComponent<RawImage>().texture;
            Color bluePixel = Picture(first).GetPixel(0, 0);

            // Down to the red photos, whose pictures load, and back up before they have come.
            lock (Backend.Store)
            {
                scroll.verticalNormalizedPosition = 0;
                EngineLoop.RunFrame();
                scroll.verticalNormalizedPosition = 1;
                EngineLoop.RunFrame();
            }
            // Two cached files: the blue one and the red one that arrived after the cells went
            // back up.
            RunUntil(() => Directory.GetFiles(Config.ImageDirectory).Length == 2);
            EngineLoop.RunFrame();
            Assert.Equal(bluePixel, Picture(first).GetPixel(0, 0));

            DevicePhotos.Put(PictureFile(40, 30));
            photos.AlbumBtnClick();
            GameObject uploading = photos.transform.Find("Uploading").gameObject;
            RunUntil(() => Uploads(userId, 3).Length == 31);
            RunUntil(() => !uploading.activeSelf);
            // The cell whose photo is the 31st upload, the one just picked.
            Transform picked = grid.UniRxCategoryAssetModeldDictionary.Single(c => ((UserUploadModel)c.Value.model.Value).url == Uploads(userId, 3)[30].Item2).Key;
            scroll.verticalNormalizedPosition = 0;
            EngineLoop.RunFrame();
            Assert.False(uploading.activeSelf);
            scroll.verticalNormalizedPosition = 1;
            EngineLoop.RunFrame();
            // Scrolled away and back, the picked photo is drawn again at its own size.
            Assert.Equal((40, 30), (Picture(picked).width, Picture(picked).height));
            Assert.False(uploading.activeSelf);
        }

        /// <summary>B5: a doodle saved from the graffiti board is uploaded and heads my doodles at once; a long press offers to delete it and a tap on the offer deletes it here and on the server.</summary>
        [Fact]
        public void B5_MyDoodlesSaveAndDelete()
        {
            int userId = SignIn().user_id;
            CloudStorage();
            RectTransform canvas = Ui("Canvas", null, typeof(Canvas));
            RectTransform rect = Ui("Doodles", canvas, new Vector2(800, 700));
            rect.gameObject.SetActive(false);
            PersonalGradditiPanle doodles = rect.gameObject.AddComponent<PersonalGradditiPanle>();
            Set(doodles, "personalStyleToggle", Tab(canvas));
            // Empty, so no other tab takes part.
            Set(doodles, "NotpersonalToggle", new List<Toggle>());
            Set(doodles, "personalBtnList", new List<Toggle> { Tab(canvas), Tab(canvas), Tab(canvas) });
            Set(doodles, "personaGameObject", Ui("Personal", canvas).gameObject);
            Set(doodles, "middManage", AssetPanel());
            Scroll("Scroll", rect, new Vector2(800, 700), out RectTransform content);
            LLoopCreatGameObject grid = content.gameObject.AddComponent<LLoopCreatGameObject>();
            Set(grid, "itemPrefab", Cell());
            Set(doodles, "loopCreatGameObject", grid);
            Set(doodles, "LongImageProfable", Overlay());
            rect.gameObject.SetActive(true);
            RunUntil(() => Listed(doodles));
            Assert.Equal(AssetsMenu.LoadAssetsType.GraffitiMaterial, AssetsMenu.loadAssetsType);

            LDrawPiexlRect board = Ui("Draw", canvas, new Vector2(24, 16), typeof(RawImage), typeof(LDrawPiexlRect)).GetComponent<LDrawPiexlRect>();
            LBaseDraw graffiti = GraffitiBoard(board);
            // One frame lets the board and the panel start.
            EngineLoop.RunFrame();
            graffiti.SaveBtnClick();
            RunUntil(() => Uploads(userId, 4).Length == 1);
            Transform cell = Cells(doodles).Single();
            // Before the upload answers, the cell shows the board's own texture.
            Assert.Same(board.Texture, cell.Find("Picture").GetComponent<RawImage>().texture);
            var model = (UserUploadModel)grid.UniRxCategoryAssetModeldDictionary[(RectTransform)cell].model.Value;
            // The material id is set once the server has kept the doodle.
            RunUntil(() => model.material_id != 0);
            Assert.Equal(Uploads(userId, 4)[0], (model.material_id, model.url));

            // A doodle the server does not take is not left in the list as if kept.
            string path = Config.API.userUpload;
            Config.API.userUpload = "api/v2/nowhere";
            try
            {
                graffiti.SaveBtnClick();
                bool added = false;
                // The failed doodle shows, then is taken out, leaving the one kept earlier.
                RunUntil(() => (added |= Cells(doodles).Length == 2) && Cells(doodles).Length == 1);
            }
            finally
            {
                Config.API.userUpload = path;
            }

            // The offer on the first doodle is put away; the one on a second doodle deletes only that.
            graffiti.SaveBtnClick();
            RunUntil(() => Uploads(userId, 4).Length == 2 && Cells(doodles).Length == 2);
            Transform second = Cells(doodles).Single(c => c != cell);
            RunUntil(() => ((UserUploadModel)grid.UniRxCategoryAssetModeldDictionary[(RectTransform)second].model.Value).material_id != 0);
            LongPress(cell, () => LThreeLevelMenu.LongImage != null && LThreeLevelMenu.LongImage.isActiveAndEnabled);
            // The first doodle's overlay is put away by hand before the second is pressed.
            LThreeLevelMenu.LongImage.gameObject.SetActive(false);
            LongPress(second, () => LThreeLevelMenu.LongImage.isActiveAndEnabled);
            Assert.Equal("点击删除", LThreeLevelMenu.LongImageRectTransform.Find("Text").GetComponent<Text>().text);
            Click(LThreeLevelMenu.LongImage);
            RunUntil(() => Uploads(userId, 4).Length == 1 && Cells(doodles).Length == 1);
            // Half a second catches a late deletion of the first doodle.
            EngineLoop.RunFor(0.5f);
            Assert.Equal((model.material_id, model.url), Uploads(userId, 4).Single());
            Assert.Same(cell, Cells(doodles).Single());
        }

        /// <summary>B6: the related-assets panel lists the other materials of a material's category, keeps them for the same one, and a tap places one; a material without any is reported.</summary>
        [Fact]
        public void B6_RelatedAssetsOfAMaterial()
        {
            RectTransform item = Ui("relate_asset_item", null, new Vector2(128, 128), typeof(RawImage), typeof(AssetItem));
            Resources.Provide("Prefabs/Bottom/relate_asset_item", item.gameObject);
            RectTransform rect = Ui("Related", Ui("Canvas", null, typeof(Canvas)), new Vector2(1600, 200));
            rect.gameObject.SetActive(false);
            RelateAssetMenu related = rect.gameObject.AddComponent<RelateAssetMenu>();
            Set(related, "scrollRect", Scroll("Scroll", rect, new Vector2(1600, 200), out RectTransform content));
            Set(related, "content", content);
            rect.gameObject.SetActive(true);
            Assert.Same(related, RelateAssetMenu.Instance);

            // Material 111 has four related ones: the other four of its category's five.
            related.ActiveRelatedAsset(111);
            RunUntil(() => Tiles(content).Length == 4 && Tiles(content).All(t => t.texture != null));
            Assert.True(related.active);
            RawImage[] first = Tiles(content);
            // The same material again keeps the tiles already shown.
            related.ActiveRelatedAsset(111);
            Assert.Equal(first, Tiles(content));
            related.ActiveRelatedAsset(121);
            RunUntil(() => Tiles(content).Length == 1 && Tiles(content)[0].texture != null);
            // A material without related ones is reported as an error.
            Assert.Equal("Data is Null", Error<List<CategoryAssetModel>>((ok, err) => AssetsManager.GetReationCategory(999999, ok, err)));
            // Two requests for a category not kept yet both answer.
            int answered = 0;
            AssetsManager.GetReationCategory(112, list => answered++, Assert.Fail);
            AssetsManager.GetReationCategory(112, list => answered++, Assert.Fail);
            RunUntil(() => answered == 2);

            Transform page = OpenPage(122);
            AssetPanel();
            // The related tile for 121 is material 122, which OpenPage wrote a file for.
            Tiles(content)[0].GetComponent<ItemIconTrigger>().OnPointerClick(new PointerEventData(null));
            Assert.Equal((122, "122"), (Placed(page).category_id, Placed(page).oss_id));
            related.OnCloseMenu();
            // The panel is 200 high, so closed it sits at y -200.
            RunUntil(() => rect.anchoredPosition.y == -200f);
            Assert.False(related.active);
        }

        /// <summary>B4: in the editor's category or theme panel a long press offers to collect a material and a tap on the offer collects the one pressed last, also before the personal panel was opened; signed out, a tap collects nothing and the offer stays.</summary>
        [Theory]
        [InlineData(false, 113)]
        [InlineData(true, 11113)]
        public void B4_SidePanelCollectsTheMaterialPressedLast(bool themes, int pressedLast)
        {
            // A fresh data folder remembers no users: signed out.
            UserServices.InitializeUsers();
            if (themes)
            {
                // The theme panel needs the theme tabs loaded.
                Call<EnumLoadState, int>(cb => AssetsManager.LoadCategory(EnumAssetType.Theme, 1, cb));
            }
            LThreeLevelMenu menu = themes ? ThemeSidePanel() : CategorySidePanel();
            RunUntil(() => CellNames(menu).Length == (themes ? 3 : 5));

            LongPress(Cells(menu)[0], () => LThreeLevelMenu.LongImage != null && LThreeLevelMenu.LongImage.isActiveAndEnabled);
            Text label = LThreeLevelMenu.LongImageRectTransform.Find("Text").GetComponent<Text>();
            // Signed out, the tap leaves the label and the offer as they were.
            Click(LThreeLevelMenu.LongImage);
            Assert.Equal("点击收藏", label.text);
            int userId = SignIn().user_id;
            // The first offer is put away by hand; the next long press is on the third cell.
            LThreeLevelMenu.LongImage.gameObject.SetActive(false);
            LongPress(Cells(menu)[2], () => LThreeLevelMenu.LongImage.isActiveAndEnabled);
            Assert.Equal("点击收藏", label.text);
            Click(LThreeLevelMenu.LongImage);
            // The label changes within the tap.
            Assert.Equal("已收藏", label.text);
            RunUntil(() => Collected(userId).Length == 1 && !LThreeLevelMenu.LongImage.isActiveAndEnabled);
            EngineLoop.RunFor(0.5f);
            // Only the third cell's material, the one pressed last, is collected: 113 from the
            // categories and 11113 from the themes.
            Assert.Equal(new[] { pressedLast }, Collected(userId));
        }
    }
}
