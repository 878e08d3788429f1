using System.Collections.Generic;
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
    public class EditorTests : EditorTest
    {
        private static Color32 Pixel(string assetKey)
        {
            var texture = new Texture2D(2, 2);
            lock (Backend.Store)
            {
                texture.LoadImage(Backend.Store.GetObject("assets", assetKey));
            }
            return texture.GetPixel(0, 0);
        }

        private static Color32 Pixel(Texture texture) => ((Texture2D)texture).GetPixel(0, 0);

        /// <summary>E1: a template opens as the user's own copy, pages and elements rebuilt; the copy then opens again at another page.</summary>
        [Fact]
        public void E1_OpenTemplateAndBook()
        {
            OpenCopy();
            string cmId = CoursewareManager.CoursewareId, second = CoursewareManager.PageIdList[1];
            Assert.NotEqual(SeedDeck, cmId);
            Assert.Equal(User.user_id, CoursewareManager.CoursewareUserId);
            Assert.Equal(2, LeftPageLayoutMenu.Instance.ChildList.Count);
            Assert.Equal(Pixel("img/green.png"), Pixel(Page.page_rawImage.texture));
            LImageGameObject cat = Element<LImageGameObject>();
            Assert.Equal(Pixel("img/yellow.png"), Pixel(cat.element_rawImage.texture));
            Assert.Equal(Pixel("img/blue.png"), Pixel(Element<LImageGameObject>(1).element_rawImage.texture));
            Assert.Equal("小猫钓鱼", Element<LTextboxGameObject>().inputField.text);

            CoursewareManager.LoadWeb();
            RunUntil(() => OMScenesManager.CurrentScene == EnumSceneType.Home);
            Assert.Null(CoursewareManager.CurrentCM);
            Open(() => CoursewareManager.OpenCourseware(cmId, second));
            RunUntil(() => Page.GetElementCount() == 2);
            Assert.Equal("钓到啦！", Element<LTextboxGameObject>().inputField.text);
            Assert.Equal(Pixel("img/blue.png"), Pixel(Page.page_rawImage.texture));
        }
    

        /// <summary>E2: a catalogue image, an animated figure and a text box dropped on the page, and the voice-input box.</summary>
        [Fact]
        public void E2_AddImageFigureTextBoxAndVoiceInput()
        {
            OpenCopy();
            Assert.Equal(0, Call<int, string>(cb => AssetsManager.InitializeTextbox(cb)).Item1);
            FigureBundle(502);
            var centre = new Vector3(Screen.width / 2, Screen.height / 2);
            var dragged = new Texture2D(4, 4);
            LElementManage elements = LElementManage.Instance;
            elements.AddElement(new CategoryAssetModel { name = "小狗", category_id = 112, asset_type = 1, oss_id = "112", scale = "1" }, centre, dragged);
            RunUntil(() => Page.GetElementCount() == 4);
            elements.AddElement(new CategoryAssetModel { name = "小鸟", category_id = 115, asset_type = 2, task_id = 502, scale = "1" }, centre, dragged);
            RunUntil(() => Page.GetElementCount() == 5);
            elements.AddElement(AssetsManager.TextBoxList[1], centre, dragged);
            RunUntil(() => Page.GetElementCount() == 6);
            LInputField voice = elements.CreatVoiceInput();
            RunUntil(() => Page.GetElementCount() == 7);

            PageModel pm = CoursewareManager.CurrentPM;
            Assert.Equal(new[] { "111", "121", "112" }, pm.image_list.Select(x => x.oss_id));
            Assert.Equal(502, pm.dynamic_list.Single().task_id);
            Assert.Equal(AssetsManager.TextBoxList[1].bg_image_url, pm.textbox_list[1].fill_url);
            Assert.Equal(Pixel("img/white.png"), Pixel(Element<LImageGameObject>(2).element_rawImage.texture));
            Assert.Equal(new[] { 4, 5, 6, 7 }, new LElementGamObject[] { Element<LImageGameObject>(2), Element<LEDynamicGameObject>(), Element<LTextboxGameObject>(1), Element<LTextboxGameObject>(2) }.Select(x => x.element_layer));
            Assert.Same(voice, Element<LTextboxGameObject>(2).inputField);
            Assert.Equal(1006, Element<LTextboxGameObject>(1).canvas.sortingOrder);
        }
    

        private static (Vector3, Vector3, Vector3) Pose(LElementGamObject element)
        {
            RectTransform rect = element.element_rectTransform;
            return (rect.localPosition, rect.localEulerAngles, rect.localScale);
        }

        /// <summary>E3: a drag, a turn and a pinch between start and end are one undo step; the top bar undoes and redoes it.</summary>
        [Fact]
        public void E3_MoveRotateScaleIsOneUndoStep()
        {
            OpenCopy();
            LImageGameObject cat = Element<LImageGameObject>();
            AssetItemTrigger trigger = cat.assetItemTrigger;
            Button undo = Top.transform.Find("Undo").GetComponent<Button>(), redo = Top.transform.Find("Redo").GetComponent<Button>();
            var before = Pose(cat);
            Assert.False(undo.interactable);

            LElementManage.Instance.TransformStartElement(Inter(cat));
            var drag = new PointerEventData(EventSystem.current) { delta = new Vector2(40, 20) };
            trigger.OnBeginDrag(drag);
            trigger.OnDrag(drag);
            trigger.OnDrag(drag);
            trigger.OnEndDrag(drag);
            cat.element_rectTransform.localEulerAngles = new Vector3(0, 0, 30);
            cat.element_rectTransform.localScale *= 2;
            LElementManage.Instance.TransformEndElement(Inter(cat));
            var after = Pose(cat);
            Assert.Equal(before.Item1 + new Vector3(80, 40), after.Item1);
            Assert.True(undo.interactable && !redo.interactable);

            Top.OnUndoBtnClick();
            Assert.Equal(before, Pose(cat));
            Assert.True(!undo.interactable && redo.interactable);
            Top.OnRedoBtnClick();
            Assert.Equal(after, Pose(cat));
            LpageCtrl.Instance.Save();
            Assert.Equal(DataConversion.GetInstance().ToMatrixStr(cat.element_rectTransform), CoursewareManager.CurrentPM.image_list[0].matrix);
        }
    

        /// <summary>E4: copy, delete (undone), mirror and lock an element.</summary>
        [Fact]
        public void E4_CopyDeleteMirrorAndLock()
        {
            OpenCopy();
            LElementManage elements = LElementManage.Instance;
            LImageGameObject cat = Element<LImageGameObject>();
            elements.CopyElement(Inter(cat));
            RunUntil(() => Page.GetElementCount() == 4);
            LImageGameObject copy = Element<LImageGameObject>(2);
            Assert.Equal(4, copy.element_layer);
            Assert.True(Vector3.Distance(cat.element_rectTransform.localPosition + new Vector3(30, -30) * ConstValues.ZoomRatio, copy.element_rectTransform.localPosition) < 0.01f);
            EImageModel copyModel = CoursewareManager.CurrentPM.image_list[2];
            Assert.Equal(("111", copy.element_id), (copyModel.oss_id, copyModel.element_id));

            elements.DeleteElemet(Inter(copy));
            Assert.Equal(3, Page.GetElementCount());
            Assert.DoesNotContain(copyModel, CoursewareManager.CurrentPM.image_list);
            Top.OnUndoBtnClick();
            RunUntil(() => Page.GetElementCount() == 4);
            Assert.Contains(copyModel, CoursewareManager.CurrentPM.image_list);
            Assert.Equal(Pixel("img/yellow.png"), Pixel(copy.element_rawImage.texture));

            elements.MirrorElement(Inter(cat));
            Assert.True(cat.element_rectTransform.localScale.x < 0 && cat.ImageText.transform.lossyScale.x > 0);
            elements.Islock(Inter(cat));
            Assert.True(cat.assetItemTrigger.isLock && cat.ainert_Image.MProperties.isLocked);
            Assert.Equal(1, cat.Refresh().is_lock);
            Top.OnUndoBtnClick();
            Top.OnUndoBtnClick();
            Assert.False(cat.assetItemTrigger.isLock);
            Assert.True(cat.element_rectTransform.localScale.x > 0);
        }

        /// <summary>E4: layer order, text style, an image's frame and an element's sound.</summary>
        [Fact]
        public void E4_LayersStyleFrameAndSound()
        {
            OpenCopy();
            LElementManage elements = LElementManage.Instance;
            LImageGameObject cat = Element<LImageGameObject>(), fish = Element<LImageGameObject>(1);
            LTextboxGameObject text = Element<LTextboxGameObject>();
            elements.SetTopLayer(Inter(cat));
            elements.SetButtomLayer(Inter(text));
            elements.SetOneTopLayer(new List<AInterBase> { Inter(fish) });
            Assert.Equal((2, 4, -1, 1004), (cat.element_layer, fish.element_layer, text.element_layer, fish.canvas.sortingOrder));
            elements.SetMangeButtomLayer(new List<AInterBase> { Inter(cat), Inter(fish) });
            Assert.Equal((-3, -2), (cat.element_layer, fish.element_layer));
            for (int i = 0; i < 4; i++)
            {
                Top.OnUndoBtnClick();
            }
            Assert.Equal((1, 2, 3), (cat.element_layer, fish.element_layer, text.element_layer));

            elements.SetFontStyle(1, Inter(text));
            Assert.Equal(Color.white, text.inputField.m_TextComponent.color);
            Assert.Equal(1, ((ETextBoxModel)text.Refresh()).text_style);

            var pose = new Texture2D(2, 2) { name = "2" };
            elements.SetPos(pose, Inter(cat));
            Assert.Same(pose, cat.element_rawImage.texture);
            Top.OnUndoBtnClick();
            RunUntil(() => cat.element_rawImage.texture != null);
            Assert.Equal(Pixel("img/yellow.png"), Pixel(cat.element_rawImage.texture));

            int soundId = elements.GetSoundId(Inter(text));
            elements.SetSoundUrl(Inter(text), "http://sounds/1.mp3");
            ETextBoxModel model = CoursewareManager.CurrentPM.textbox_list[0];
            Assert.Equal((soundId, "http://sounds/1.mp3"), (model.sound_id, model.sound_url));
            Assert.Equal(soundId, text.ainter_textBox.MProperties.soundId);
        }
    

        /// <summary>E5: two elements picked in multi-select become a group; ungrouping puts them back and is undone.</summary>
        [Fact]
        public void E5_GroupAndUngroupMultiSelected()
        {
            OpenCopy();
            LImageGameObject cat = Element<LImageGameObject>(), fish = Element<LImageGameObject>(1);
            Vector3 catAt = cat.element_rectTransform.position;
            AssetsOperateManager.Instance.SetMultiSelect(true);
            cat.assetItemTrigger.OnSingleClick(new PointerEventData(EventSystem.current));
            fish.assetItemTrigger.OnSingleClick(new PointerEventData(EventSystem.current));
            Transform frames = LFram.Instance.WorkSpaceIcon;
            Assert.Equal(2, frames.childCount);
            AssetsOperateManager.Instance.GroupMultiSelect();

            LGroupGameObject group = Element<LGroupGameObject>();
            Assert.Equal(new LElementGamObject[] { cat, fish }, group.child_element_list);
            Assert.Same(group.element_rectTransform, cat.element_rectTransform.parent);
            Assert.True(Vector3.Distance(catAt, cat.element_rectTransform.position) < 0.01f);
            Assert.Equal(0, frames.Cast<Transform>().Count(x => x.gameObject.activeSelf));
            Assert.False(AssetsOperateManager.Instance.MultiSelect);
            LpageCtrl.Instance.Save();
            Assert.All(CoursewareManager.CurrentPM.image_list, x => Assert.Equal(group.element_id, x.group_id));

            LElementManage.Instance.UnGroup(group.ainter_group);
            Assert.Same(Page.page_element_transform, cat.element_rectTransform.parent);
            Assert.Empty(Elements().OfType<LGroupGameObject>());
            Top.OnUndoBtnClick();
            Assert.Same(Element<LGroupGameObject>().element_rectTransform, fish.element_rectTransform.parent);
        }
    

        private static JsonObject StoredPage(string pageId)
        {
            lock (Backend.Store)
            {
                return Backend.Store.Pages.TryGetValue(pageId, out JsonObject page) ? (JsonObject)page.DeepClone() : null;
            }
        }

        /// <summary>The pages of the thumbnail strip, in its order.</summary>
        private static string[] Strip() => Thums.ParentTranform.Cast<Transform>().Select(t => Thums.GetThumGameObject(t.gameObject)?.page_id).Where(x => x != null).ToArray();

        /// <summary>E6: a new page opens after the current one; its background changes; switching away saves it with a thumbnail.</summary>
        [Fact]
        public void E6_AddPageChangeBackgroundAndSwitch()
        {
            OpenCopy();
            string first = CoursewareManager.PageIdList[0], second = CoursewareManager.PageIdList[1];
            LpageCtrl.Instance.AddNewPage(new ThemeModel { theme_id = 3, url = Backend.AssetsUrl + "/img/red.png" }, Assert.Fail);
            RunUntil(() => Page.page_id != first && Page.page_rawImage.texture != null);
            string added = CoursewareManager.CurrentPM.page_id;
            Assert.Equal((added, added), (Page.page_id, Thums.current_page_thum_gameObect.page_id));
            Assert.Equal(new[] { first, added, second }, Strip());
            Assert.Equal(Pixel("img/red.png"), Pixel(Page.page_rawImage.texture));

            LpageCtrl.Instance.ChangeCurrentBackgroud(new ColorModel { top_color_value = "#FF0000FF", bottom_color_value = "#0000FFFF" }, null, Assert.Fail);
            Assert.Equal((-1, "#FF0000FF#0000FFFF"), (CoursewareManager.CurrentPM.theme_id, CoursewareManager.CurrentPM.theme_color));
            Assert.Equal((Color.red, Color.blue), (Page.page_gradient.ColorTop, Page.page_gradient.ColorBottom));

            Thums.all_page_thum_gameObject_list.First(x => x.page_id == first).OnClick();
            RunUntil(() => CoursewareManager.CurrentPM.page_id == first && Page.page_id == first);
            JsonObject stored = StoredPage(added);
            Assert.Equal("#FF0000FF#0000FFFF", stored["theme_color"].ToString());
            Assert.NotNull(Ok<Texture2D>((ok, err) => HttpHelper.LoadTexture(stored["icon_url"].ToString(), ok, err)));
            Assert.Equal(first, Thums.current_page_thum_gameObect.page_id);
            Assert.Equal(3, Page.GetElementCount());
            Assert.Equal(Pixel("img/green.png"), Pixel(Page.page_rawImage.texture));
        }

        /// <summary>E6: the current page is copied with its elements, the strip's order is saved as the page order, and a page is deleted.</summary>
        [Fact]
        public void E6_CopyReorderAndDeletePages()
        {
            OpenCopy();
            string first = CoursewareManager.PageIdList[0], second = CoursewareManager.PageIdList[1];
            LpageCtrl.Instance.CopyPage();
            RunUntil(() => Strip().Length == 3 && Strip()[1] == Page.page_id && Page.GetElementCount() == 3);
            string copy = Page.page_id;
            Assert.Equal(new[] { first, copy, second }, Strip());
            Assert.Equal("小猫钓鱼", Element<LTextboxGameObject>().inputField.text);
            Assert.DoesNotContain(CoursewareManager.CurrentPM.image_list[0].element_id, CoursewareManager.RefreshPage(first).image_list.Select(x => x.element_id));

            Thums.ParentTranform.GetChild(2).SetSiblingIndex(0);
            LpageCtrl.Instance.Save();
            Assert.Equal(new[] { second, first, copy }, CoursewareManager.PageIdList);

            LpageCtrl.Instance.DeletePage();
            RunUntil(() => Page != null && Page.page_id == first);
            Assert.Equal(new[] { second, first }, CoursewareManager.PageIdList);
            Assert.Equal(new[] { second, first }, Strip());
            LpageCtrl.Instance.DeletePage();
            RunUntil(() => Page != null && Page.page_id == second && Page.GetElementCount() == 2);
            Assert.Null(StoredPage(first));
            Assert.Equal(new[] { second }, CoursewareManager.PageIdList);
        }
    

        /// <summary>E6: leaving an altered page without thumbnail bytes still saves it and opens the next page.</summary>
        [Fact]
        public void E6_SwitchFromAnAlteredPageWithoutThumbnailBytes()
        {
            OpenCopy();
            string first = CoursewareManager.PageIdList[0], second = CoursewareManager.PageIdList[1];
            CoursewareManager.CurrentPageNote = "小猫等了很久";
            PageModel opened = null;
            CoursewareManager.OpenPage(second, (pm, loaded) => opened = pm, Assert.Fail, new byte[0]);
            RunUntil(() => opened != null);
            Assert.Equal(second, CoursewareManager.CurrentPM.page_id);
            Assert.Equal("小猫等了很久", StoredPage(first)["note"].ToString());
            Assert.Equal(0, CoursewareManager.RefreshPage(first).is_alter);
        }
    

        /// <summary>E7: saving an altered book from the top bar uploads a thumbnail, stores the page and the deck, and keeps a local copy.</summary>
        [Fact]
        public void E7_SaveTheBook()
        {
            OpenCopy();
            LElementManage.Instance.AddElement(new CategoryAssetModel { name = "小狗", category_id = 112, asset_type = 1, oss_id = "112", scale = "1" }, new Vector3(Screen.width / 2, Screen.height / 2), null);
            RunUntil(() => Page.GetElementCount() == 4);
            Thums.ParentTranform.GetChild(1).SetSiblingIndex(0);
            string[] order = Strip();

            Top.OnSaveButtonClick();
            var save = (SaveDialogue)DialogueManager.Instance.GetDialogue(EnumDialogue.Save);
            RunUntil(() => save.successfulGo.activeSelf);
            JsonObject page = StoredPage(CoursewareManager.CurrentPM.page_id);
            Assert.Equal(new[] { "111", "121", "112" }, page["image_list"].AsArray().Select(x => x["oss_id"].ToString()));
            Texture2D icon = Ok<Texture2D>((ok, err) => HttpHelper.LoadTexture(page["icon_url"].ToString(), ok, err));
            Assert.Equal((1280, 720), (icon.width, icon.height));
            lock (Backend.Store)
            {
                Assert.Equal(order, Store.PageIds(Backend.Store.FindCourseware(CoursewareManager.CoursewareId)));
            }
            string local = System.IO.File.ReadAllText(Config.CMDirectory + "/" + CoursewareManager.CoursewareId + ".json");
            Assert.Contains(page["icon_url"].ToString(), local);
            Assert.False(CoursewareManager.IsAlter);
        }

        /// <summary>E8: leaving an unaltered book goes home at once; an altered one asks first, and closing the question leaves without saving.</summary>
        [Fact]
        public void E8_LeaveTheEditor()
        {
            OpenCopy();
            string cmId = CoursewareManager.CoursewareId, first = CoursewareManager.PageIdList[0];
            Top.OnQuiteButtonClick();
            RunUntil(() => OMScenesManager.CurrentScene == EnumSceneType.Home);
            Assert.Null(CoursewareManager.CurrentCM);
            Assert.Equal(AssetsMenu.LoadAssetsType.ThemeAssets, AssetsMenu.loadAssetsType);

            Open(() => CoursewareManager.OpenCourseware(cmId, first));
            CoursewareManager.CurrentPageNote = "改过了";
            Top.OnQuiteButtonClick();
            Dialogue quit = DialogueManager.Instance.GetDialogue(EnumDialogue.Quite);
            Assert.True(quit.gameObject.activeSelf);
            Assert.Equal(EnumSceneType.Main, OMScenesManager.CurrentScene);
            quit.Close();
            RunUntil(() => OMScenesManager.CurrentScene == EnumSceneType.Home);
            Assert.Null(LPageManage.Instance.current_pageObject);
            Assert.Equal(0, LThumManage.Instance.ThumObjectCount);
            Assert.NotEqual("改过了", StoredPage(first)["note"].ToString());
        }
    

        /// <summary>E9: a teaching guide added from the guide menu, written, hidden by its item, listed again and deleted.</summary>
        [Fact]
        public void E9_TeachingGuides()
        {
            OpenCopy();
            GameObject right = Ui("Right", null);
            Wire(right.AddComponent<RightToolsMenu>(), "selectBg", Ui("Select", right.transform).transform);
            YGuideMenu menu = Ui<YGuideMenu>("Guide Menu", right.transform);
            menu.text = Ui<Text>("Text", Ui("Guide Button", right.transform).transform);
            menu.guideContent = Ui<YGuideContent>("Guide Content", menu.transform);
            menu.guideContent.scrollRect = Ui<ScrollRect>("Scroll", menu.transform);
            menu.guideContent.content = (RectTransform)Ui("Content", menu.guideContent.scrollRect.transform).transform;
            menu.guideContent.addBtn = (RectTransform)Ui("Add", menu.guideContent.content).transform;
            EngineLoop.RunFrame();

            menu.OpenMenu();
            menu.guideContent.AddBtnClick();
            YGuideItem item = menu.guideContent.content.GetChild(0).GetComponent<YGuideItem>();
            Transform guide = Page.page_eduGuide_transform.GetChild(0);
            EduGuideModel model = CoursewareManager.CurrentPM.edu_guides.Single();
            Assert.Same(model, item.guideModel);
            InputField input = guide.GetComponentInChildren<InputField>();
            input.text = "先看小猫在做什么";
            input.onEndEdit.Invoke(input.text);
            Assert.Equal(("先看小猫在做什么", "先看小猫在做什么"), (item.guideText.text, model.text));

            item.OnSingleClick(new PointerEventData(EventSystem.current));
            Assert.Equal((false, "1"), (guide.gameObject.activeSelf, model.is_active));
            menu.CloseMenu();
            menu.OpenMenu();
            item = menu.guideContent.content.GetChild(0).GetComponent<YGuideItem>();
            Assert.Equal(("1", "先看小猫在做什么"), (item.indexText.text, item.guideText.text));
            item.OnSingleClick(new PointerEventData(EventSystem.current));
            Assert.True(guide.gameObject.activeSelf);

            item.DeleteItem();
            Assert.Empty(CoursewareManager.CurrentPM.edu_guides);
            Assert.Equal(1, menu.guideContent.content.childCount);
        }
    

        /// <summary>E15: thumbnails show each page's icon; the overview lists every page and opens the one tapped.</summary>
        [Fact]
        public void E15_PagesOverviewAndThumbnails()
        {
            OpenCopy();
            string second = CoursewareManager.PageIdList[1];
            LThumGameObject secondThum = Thums.all_page_thum_gameObject_list.Single(x => x.page_id == second);
            Assert.Equal(Pixel("img/blue.png"), Pixel(secondThum.page_thum_rawImage.texture));
            Assert.Same(RenderCanvas.Instance.MRenderTexture, Thums.current_page_thum_gameObect.page_thum_rawImage.texture);

            OverViewMenu overview = Ui<OverViewMenu>("Over View", Top.transform);
            ScrollRect scroll = Ui<ScrollRect>("Scroll", overview.transform);
            RectTransform content = (RectTransform)Ui("Content", Ui("Viewport", scroll.transform).transform).transform;
            Wire(overview, "contentRect", content);
            Wire(overview, "scrollRect", scroll);
            overview.OnOpenMenu();
            Assert.Same(LpageCtrl.Instance.CurrentTexture, Thums.current_page_thum_gameObect.page_thum_rawImage.texture);
            RunUntil(() => content.childCount == 2);
            Assert.Equal(new[] { "1", "2" }, content.Cast<Transform>().Select(x => x.GetComponentInChildren<Text>().text));
            Assert.Same(secondThum.page_thum_rawImage.texture, content.GetChild(1).GetComponent<FilletImage>().texture);

            content.GetChild(1).GetComponent<TopPageIconTrigger>().OnPointerClick(new PointerEventData(EventSystem.current));
            RunUntil(() => Page.page_id == second && Page.GetElementCount() == 2);
            Assert.Same(secondThum, Thums.current_page_thum_gameObect);
            overview.OnCloseMenu();
            RunUntil(() => content.childCount == 0);
        }
    }
}
