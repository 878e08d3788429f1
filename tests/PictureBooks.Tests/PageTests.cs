/*
 * Editor tests that open a copy of a stored book and act on it through the page controller, the
 * thumbnails, the top bar and the dialogs. They then check both the scene and what the backend
 * store or the local file holds. Page loads, uploads and saves finish over later frames, so each
 * action is followed by RunUntil on the state it should reach. Error callbacks are mostly
 * Assert.Fail, so any reported failure ends the test at once. Pixel compares a loaded texture with
 * a known asset image.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Backend;
using BELREDOR.Courseware;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using BELREDOR.PictureBooks.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace PictureBooks.Tests
{
    /// <summary>The editor's jobs on pages and on the whole book.</summary>
    public class PageTests : EditorTest
    {
        /// <summary>
        /// The dialogue manager's mask panel; these tests read raycastTarget being false as the
        /// mask being down, letting input reach the editor again.
        /// </summary>
        private static RawImage Mask => DialogueManager.Instance.transform.Find("Mask Panel").GetComponent<RawImage>();

        /// <summary>E6: a new page opens after the current one; its background changes, and a failed change lifts the mask; switching away saves it with a thumbnail.</summary>
        [Fact]
        public void E6_AddPageChangeBackgroundAndSwitch()
        {
            // The copied book has at least two pages, and the first one is open.
            OpenCopy();
            string first = CoursewareManager.PageIdList[0], second = CoursewareManager.PageIdList[1];
            // The new page goes right after the current one, so the strip becomes first, added,
            // second, and it opens with a red background.
            LpageCtrl.Instance.AddNewPage(new ThemeModel { theme_id = 3, url = Backend.AssetsUrl + "/img/red.png" }, Assert.Fail);
            RunUntil(() => Page.page_id != first && Page.page_rawImage.texture != null);
            string added = CoursewareManager.CurrentPM.page_id;
            Assert.Equal((added, added), (Page.page_id, Thums.current_page_thum_gameObect.page_id));
            Assert.Equal(new[] { first, added, second }, Strip());
            Assert.Equal(Pixel("img/red.png"), Pixel(Page.page_rawImage.texture));

            bool changed = false;
            LpageCtrl.Instance.ChangeCurrentBackgroud(new ThemeModel { theme_id = 4, url = Backend.AssetsUrl + "/img/yellow.png" }, () => changed = true, Assert.Fail);
            RunUntil(() => changed);
            Assert.Equal((4, Backend.AssetsUrl + "/img/yellow.png"), (CoursewareManager.CurrentPM.theme_id, CoursewareManager.CurrentPM.theme_url));
            Assert.Equal(Pixel("img/yellow.png"), Pixel(Page.page_rawImage.texture));
            // A colour background is applied without waiting. theme_id becomes -1, and theme_color
            // is the top value followed by the bottom one, #FF0000FF then #0000FFFF, read as red
            // over blue.
            LpageCtrl.Instance.ChangeCurrentBackgroud(new ColorModel { top_color_value = "#FF0000FF", bottom_color_value = "#0000FFFF" }, null, Assert.Fail);
            Assert.Equal((-1, "#FF0000FF#0000FFFF"), (CoursewareManager.CurrentPM.theme_id, CoursewareManager.CurrentPM.theme_color));
            Assert.Equal((Color.red, Color.blue), (Page.page_gradient.ColorTop, Page.page_gradient.ColorBottom));
            // A background that fails to load, and an asset that is no background, leave the mask closed.
            string failed = null;
            // none.png cannot be loaded, so only the error callback may fire; RunUntil waits for
            // its message.
            LpageCtrl.Instance.ChangeCurrentBackgroud(new ThemeModel { theme_id = 5, url = Backend.AssetsUrl + "/img/none.png" }, () => Assert.Fail("changed"), e => failed = e);
            RunUntil(() => failed != null);
            Assert.False(Mask.raycastTarget);
            // A plain AssetModel is neither a theme nor a colour, so neither callback may fire,
            // and the mask stays down.
            LpageCtrl.Instance.ChangeCurrentBackgroud(new AssetModel(), () => Assert.Fail("changed"), Assert.Fail);
            Assert.False(Mask.raycastTarget);

            // A background picked in the theme panel that cannot be loaded takes the mask and the
            // tile's indicator down again.
            Ui<YThemeManager>(null, "Themes").operate = ThemeOperate.ChangeThemeBg;
            YBgThirdTypeItem tile = Ui<YBgThirdTypeItem>(null, "Background");
            GameObject indicator = Ui("Loading", tile.transform).gameObject;
            // Set fills the tile's loading field with a hand-made indicator, which the failed load
            // must hide again.
            Set(tile, "loading", indicator);
            tile.themeModel = new ThemeModel { theme_id = 5, url = Backend.AssetsUrl + "/img/missing.png" };
            tile.OnPointerClick(new PointerEventData(null));
            RunUntil(() => !indicator.activeSelf);
            Assert.False(DialogueManager.Instance.GetDialogue(EnumDialogue.MaskDialogue).gameObject.activeSelf);

            // Switching away from the added page stores it with its colour and an uploaded
            // thumbnail whose icon_url must load as a texture.
            Thums.all_page_thum_gameObject_list.First(x => x.page_id == first).OnClick();
            RunUntil(() => CoursewareManager.CurrentPM.page_id == first && Page.page_id == first);
            JsonObject stored = StoredPage(added);
            Assert.Equal("#FF0000FF#0000FFFF", stored["theme_color"].ToString());
            Assert.NotNull(Ok<Texture2D>((ok, err) => HttpHelper.LoadTexture(stored["icon_url"].ToString(), ok, err)));
            Assert.Equal(first, Thums.current_page_thum_gameObect.page_id);
            Assert.Equal(3, Page.GetElementCount());
            Assert.Equal(Pixel("img/green.png"), Pixel(Page.page_rawImage.texture));
        }

        /// <summary>E6: the current page is copied with its elements, the strip's order is saved as the page order (the deck's own list, reordered, may be set back), and a page is deleted.</summary>
        [Fact]
        public void E6_CopyReorderAndDeletePages()
        {
            OpenCopy();
            string first = CoursewareManager.PageIdList[0], second = CoursewareManager.PageIdList[1];
            // The copy is inserted right after the first page and opened; RunUntil waits for all
            // three of its elements.
            LpageCtrl.Instance.CopyPage();
            RunUntil(() => Strip().Length == 3 && Strip()[1] == Page.page_id && Page.GetElementCount() == 3);
            string copy = Page.page_id;
            Assert.Equal(new[] { first, copy, second }, Strip());
            Assert.Equal("小猫钓鱼", Element<LTextboxGameObject>().inputField.text);
            // The copy's first image must carry a fresh element id, not one of the first page's
            // ids.
            Assert.DoesNotContain(CoursewareManager.CurrentPM.image_list[0].element_id, CoursewareManager.RefreshPage(first).image_list.Select(x => x.element_id));

            // Moving the third thumbnail to the front turns first, copy, second into second,
            // first, copy, which Save writes as the page order.
            Thums.ParentTranform.GetChild(2).SetSiblingIndex(0);
            LpageCtrl.Instance.Save();
            Assert.Equal(new[] { second, first, copy }, CoursewareManager.PageIdList);
            // Reversing the list and assigning it gives copy, first, second; reversing again and
            // assigning restores second, first, copy for the deletions below.
            var ids = CoursewareManager.PageIdList;
            ids.Reverse();
            CoursewareManager.PageIdList = ids;
            Assert.Equal(new[] { copy, first, second }, CoursewareManager.PageIdList);
            ids.Reverse();
            CoursewareManager.PageIdList = ids;

            // Deleting the open copy opens first, the page before it, and removes the copy from
            // both the list and the strip.
            LpageCtrl.Instance.DeletePage();
            RunUntil(() => Page != null && Page.page_id == first);
            Assert.Equal(new[] { second, first }, CoursewareManager.PageIdList);
            Assert.Equal(new[] { second, first }, Strip());
            // Deleting first opens second with its two elements and removes first from the backend
            // store.
            LpageCtrl.Instance.DeletePage();
            RunUntil(() => Page != null && Page.page_id == second && Page.GetElementCount() == 2);
            Assert.Null(StoredPage(first));
            Assert.Equal(new[] { second }, CoursewareManager.PageIdList);
            // The last page goes too, its thumbnail with it, though no page is left to open.
            LpageCtrl.Instance.DeletePage();
            RunUntil(() => CoursewareManager.PageIdList.Count == 0);
            Assert.Empty(Thums.all_page_thum_gameObject_list);
            Assert.Null(StoredPage(second));
        }
    

        /// <summary>E6: leaving an altered page without thumbnail bytes still saves it and opens the next page.</summary>
        [Fact]
        public void E6_SwitchFromAnAlteredPageWithoutThumbnailBytes()
        {
            OpenCopy();
            string first = CoursewareManager.PageIdList[0], second = CoursewareManager.PageIdList[1];
            CoursewareManager.CurrentPageNote = "小猫等了很久";
            PageModel opened = null;
            // Opening another page with an empty thumbnail array must still save the altered first
            // page, note included, and clear its is_alter flag.
            CoursewareManager.OpenPage(second, (pm, loaded) => opened = pm, Assert.Fail, new byte[0]);
            RunUntil(() => opened != null);
            Assert.Equal(second, CoursewareManager.CurrentPM.page_id);
            Assert.Equal("小猫等了很久", StoredPage(first)["note"].ToString());
            Assert.Equal(0, CoursewareManager.RefreshPage(first).is_alter);
        }

        /// <summary>E6: a page that cannot be fetched leaves the current page in use: the loading dialog and the mask go and the note scroll shows again.</summary>
        [Fact]
        public void E6_PageThatFailsToOpenLeavesTheEditorInUse()
        {
            OpenCopy();
            string first = CoursewareManager.PageIdList[0], second = CoursewareManager.PageIdList[1];
            // The second page is removed from the backend under the store's lock, so fetching it
            // will fail.
            lock (Backend.Store)
            {
                Backend.Store.Pages.Remove(second);
            }
            Dialogue loading = DialogueManager.Instance.GetDialogue(EnumDialogue.Loading);
            // The loading dialog is up straight after the click. Once the fetch fails, it closes,
            // the note scroll returns, the mask is down and the first page stays open.
            Thums.all_page_thum_gameObject_list.First(x => x.page_id == second).OnClick();
            Assert.True(loading.gameObject.activeSelf);
            RunUntil(() => !loading.gameObject.activeSelf);
            Assert.True(LScroll.Instance.gameObject.activeSelf);
            Assert.False(Mask.raycastTarget);
            Assert.Equal(first, Page.page_id);
        }
    

        /// <summary>E7: a book altered only by typing into a text box is saved from the top bar: a thumbnail is uploaded, the page and the deck stored, and a local copy kept.</summary>
        [Fact]
        public void E7_SaveTheBook()
        {
            OpenCopy();
            LInputField input = Element<LTextboxGameObject>().inputField;
            // The text is entered between activating and deactivating the field; besides the strip
            // order, it is the only change made to the book.
            input.ActivateInputField();
            input.text = "小猫钓鱼了";
            input.DeactivateInputField();
            Thums.ParentTranform.GetChild(1).SetSiblingIndex(0);
            string[] order = Strip();

            Top.OnSaveButtonClick();
            var save = (SaveDialogue)DialogueManager.Instance.GetDialogue(EnumDialogue.Save);
            // The save dialog's success object is awaited before the store and the local file are
            // checked.
            RunUntil(() => save.successfulGo.activeSelf);
            JsonObject page = StoredPage(CoursewareManager.CurrentPM.page_id);
            Assert.Equal("小猫钓鱼了", page["textbox_list"][0]["text"].ToString());
            Texture2D icon = Ok<Texture2D>((ok, err) => HttpHelper.LoadTexture(page["icon_url"].ToString(), ok, err));
            Assert.Equal((1280, 720), (icon.width, icon.height));
            lock (Backend.Store)
            {
                Assert.Equal(order, Store.PageIds(Backend.Store.FindCourseware(CoursewareManager.CoursewareId)));
            }
            // The local copy is the deck's JSON in Config.CMDirectory, named by the courseware id,
            // and it must hold the new icon_url.
            string local = System.IO.File.ReadAllText(Config.CMDirectory + "/" + CoursewareManager.CoursewareId + ".json");
            Assert.Contains(page["icon_url"].ToString(), local);
            Assert.False(CoursewareManager.IsAlter);
        }

        /// <summary>E7: a new book asks for its kind before its first save, then is stored with its page.</summary>
        [Fact]
        public void E7_NewBookAsksForItsKindBeforeSaving()
        {
            // A new book from theme 2 with a blue background; nothing is stored for the user until
            // a kind is picked.
            Open(() => CoursewareManager.CreateCourseware(new ThemeModel { theme_id = 2, url = Backend.AssetsUrl + "/img/blue.png" }));
            RunUntil(() => Page != null && Page.page_rawImage.texture != null);
            Top.OnSaveButtonClick();
            var kind = (SelectedTypeDialogue)DialogueManager.Instance.GetDialogue(EnumDialogue.SelectedType);
            Assert.True(kind.gameObject.activeSelf);
            Assert.Equal(0, DecksOf(User.user_id));
            // Picking kind 1 and confirming starts the save, which must store a deck of type 1 for
            // this user with its single blue page.
            kind.OnTypeButtonClick(1);
            kind.Operate();
            var save = (SaveDialogue)DialogueManager.Instance.GetDialogue(EnumDialogue.Save);
            RunUntil(() => save.successfulGo.activeSelf);
            Assert.Equal("已经保存到我的绘本", save.stateText.text);
            lock (Backend.Store)
            {
                JsonObject deck = Backend.Store.FindCourseware(CoursewareManager.CoursewareId);
                Assert.Equal((1, User.user_id), ((int)deck["courseware_type"], (int)deck["user_id"]));
                Assert.Equal(Backend.AssetsUrl + "/img/blue.png", Backend.Store.Pages[Store.PageIds(deck).Single()]["theme_url"].ToString());
            }
            Assert.True(CoursewareManager.IsSaved);
        }

        /// <summary>E8: leaving an unaltered book goes home at once; an altered one asks first, and closing the question leaves without saving.</summary>
        [Fact]
        public void E8_LeaveTheEditor()
        {
            OpenCopy();
            string cmId = CoursewareManager.CoursewareId, first = CoursewareManager.PageIdList[0];
            // An unaltered book leaves for Home without a question, clears the current courseware
            // and resets the asset menu to theme assets.
            Top.OnQuiteButtonClick();
            RunUntil(() => OMScenesManager.CurrentScene == EnumSceneType.Home);
            Assert.Null(CoursewareManager.CurrentCM);
            Assert.Equal(AssetsMenu.LoadAssetsType.ThemeAssets, AssetsMenu.loadAssetsType);

            Open(() => CoursewareManager.OpenCourseware(cmId, first));
            // Changing the note alters the book, so quitting now opens the quit dialog and stays
            // in Main.
            CoursewareManager.CurrentPageNote = "改过了";
            Top.OnQuiteButtonClick();
            Dialogue quit = DialogueManager.Instance.GetDialogue(EnumDialogue.Quite);
            Assert.True(quit.gameObject.activeSelf);
            Assert.Equal(EnumSceneType.Main, OMScenesManager.CurrentScene);
            // Closing the dialog leaves without saving: the page and thumbnails are cleared, and
            // the stored note is unchanged.
            quit.Close();
            RunUntil(() => OMScenesManager.CurrentScene == EnumSceneType.Home);
            Assert.Null(LPageManage.Instance.current_pageObject);
            Assert.Equal(0, LThumManage.Instance.ThumObjectCount);
            Assert.NotEqual("改过了", StoredPage(first)["note"].ToString());
        }
    

        /// <summary>E15: thumbnails show each page's icon; the overview lists every page and opens the one tapped.</summary>
        [Fact]
        public void E15_PagesOverviewAndThumbnails()
        {
            OpenCopy();
            string second = CoursewareManager.PageIdList[1];
            LThumGameObject secondThum = Thums.all_page_thum_gameObject_list.Single(x => x.page_id == second);
            // A stored page's thumbnail shows its icon, while the current page's thumbnail shows
            // the live render texture.
            Assert.Equal(Pixel("img/blue.png"), Pixel(secondThum.page_thum_rawImage.texture));
            Assert.Same(RenderCanvas.Instance.MRenderTexture, Thums.current_page_thum_gameObect.page_thum_rawImage.texture);

            // The overview menu and its scroll parts are built here, with its contentRect and
            // scrollRect fields filled through Set.
            OverViewMenu overview = Ui<OverViewMenu>(Top.transform, "Over View");
            ScrollRect scroll = Ui<ScrollRect>(overview.transform, "Scroll");
            RectTransform content = Ui("Content", Ui("Viewport", scroll.transform).transform);
            Set(overview, "contentRect", content);
            Set(overview, "scrollRect", scroll);
            overview.OnOpenMenu();
            // Opening the overview puts the controller's current texture on the current thumbnail;
            // its two entries, numbered 1 and 2, arrive over later frames.
            Assert.Same(LpageCtrl.Instance.CurrentTexture, Thums.current_page_thum_gameObect.page_thum_rawImage.texture);
            RunUntil(() => content.childCount == 2);
            Assert.Equal(new[] { "1", "2" }, content.Cast<Transform>().Select(x => x.GetComponentInChildren<Text>().text));
            Assert.Same(secondThum.page_thum_rawImage.texture, content.GetChild(1).GetComponent<FilletImage>().texture);

            // Tapping the second entry opens that page and makes its thumbnail current; closing
            // the menu then empties the list.
            content.GetChild(1).GetComponent<TopPageIconTrigger>().OnPointerClick(new PointerEventData(EventSystem.current));
            RunUntil(() => Page.page_id == second && Page.GetElementCount() == 2);
            Assert.Same(secondThum, Thums.current_page_thum_gameObect);
            overview.OnCloseMenu();
            RunUntil(() => content.childCount == 0);
        }
    
    }
}
