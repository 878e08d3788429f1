/*
 * Exercises the editor's work on a page's elements against the seeded backend. Most tests begin
 * with OpenCopy, the user's copy of the seed deck at its first page with three elements. They then
 * act through LElementManage, an element's trigger, the top bar's undo and redo, or a thumbnail,
 * and check the rebuilt objects, CoursewareManager.CurrentPM and the backend store. Where a test
 * edits a stored page, it does so under the store's lock before that page is opened. Loads are
 * asynchronous, so results are awaited with RunUntil on element counts or flags, and static
 * settings a test changes are put back in finally.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using BELREDOR;
using BELREDOR.Courseware;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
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
    /// <summary>The editor's jobs on a page's elements.</summary>
    public class EditorTests : EditorTest
    {
        /// <summary>E1: a template opens as the user's own copy, pages and elements rebuilt; the copy then opens again at another page.</summary>
        [Fact]
        public void E1_OpenTemplateAndBook()
        {
            // The first page of the copy holds three elements: two images and a text box.
            OpenCopy();
            // The copy gets a new courseware id owned by the user; the second page id is kept to
            // reopen the copy there.
            string cmId = CoursewareManager.CoursewareId, second = CoursewareManager.PageIdList[1];
            Assert.NotEqual(SeedDeck, cmId);
            Assert.Equal(User.user_id, CoursewareManager.CoursewareUserId);
            // The left strip holds one entry for each of the deck's two pages.
            Assert.Equal(2, LeftPageLayoutMenu.Instance.ChildList.Count);
            // Textures are compared by their first pixel against the seeded image of the same key.
            Assert.Equal(Pixel("img/green.png"), Pixel(Page.page_rawImage.texture));
            LImageGameObject cat = Element<LImageGameObject>();
            Assert.Equal(Pixel("img/yellow.png"), Pixel(cat.element_rawImage.texture));
            Assert.Equal(Pixel("img/blue.png"), Pixel(Element<LImageGameObject>(1).element_rawImage.texture));
            Assert.Equal("小猫钓鱼", Element<LTextboxGameObject>().inputField.text);

            // LoadWeb leaves for the home scene and clears the current courseware, so the reopen
            // below rebuilds everything from the backend.
            CoursewareManager.LoadWeb();
            RunUntil(() => OMScenesManager.CurrentScene == EnumSceneType.Home);
            Assert.Null(CoursewareManager.CurrentCM);
            Open(() => CoursewareManager.OpenCourseware(cmId, second));
            RunUntil(() => Page.GetElementCount() == 2);
            Assert.Equal("钓到啦！", Element<LTextboxGameObject>().inputField.text);
            Assert.Equal(Pixel("img/blue.png"), Pixel(Page.page_rawImage.texture));
        }
    

        /// <summary>E1: a template page past its end fails: the copy made for it is deleted and the error leads home.</summary>
        [Fact]
        public void E1_TemplatePagePastTheEndFailsAndLeadsHome()
        {
            // Page index 5 lies past the template's two pages.
            CoursewareManager.OpenTemplate(SeedDeck, 5, User.user_id);
            RunUntil(() => ErrorShown() != null);
            // The expected message keeps its trailing space.
            Assert.Equal("Courseware: Index out of PageList ", ErrorShown());
            // The failure also removes the copy made on the backend, so the user's deck count
            // falls back to 0.
            RunUntil(() => DecksOf(User.user_id) == 0);
            DialogueManager.Instance.GetDialogue(EnumDialogue.ShowError).Close();
            RunUntil(() => OMScenesManager.CurrentScene == EnumSceneType.Home);
            Assert.Null(CoursewareManager.CurrentCM);
        }

        /// <summary>E1: a page whose first image and first figure cannot be loaded opens with the ones after them.</summary>
        [Fact]
        public void E1_PageOpensWithTheElementsAfterOnesThatFail()
        {
            OpenCopy();
            FigureBundle(502);
            string second = CoursewareManager.PageIdList[1];
            // The second page is edited in the store before it is opened. A copy of its first
            // image with oss_id 999 is put in front, and figures of tasks 999 and 502 are appended
            // with element ids 990999 and 990502. Only task 502's bundle was loaded, by
            // FigureBundle above.
            lock (Backend.Store)
            {
                var images = (JsonArray)Backend.Store.Pages[second]["image_list"];
                JsonNode missing = images[0].DeepClone();
                missing["oss_id"] = "999";
                missing["element_id"] = 990001;
                images.Insert(0, missing);
                var figures = (JsonArray)Backend.Store.Pages[second]["dynamic_list"];
                foreach (int task in new[] { 999, 502 })
                {
                    figures.Add(new JsonObject { ["element_id"] = 990000 + task, ["page_id"] = second, ["group_id"] = -1000, ["layer"] = 3, ["matrix"] = "1,0,0,1,0,0", ["transparency"] = 255, ["task_id"] = task });
                }
            }
            Thums.all_page_thum_gameObject_list.First(x => x.page_id == second).OnClick();
            // Three elements are expected: the page's own two plus the figure of task 502, with
            // the image and figure that fail left out.
            RunUntil(() => Page.page_id == second && Page.GetElementCount() == 3);
            // The first image shown is the one that followed the failing copy.
            Assert.Equal(Pixel("img/yellow.png"), Pixel(Element<LImageGameObject>().element_rawImage.texture));
            Assert.Equal(990502, Element<LEDynamicGameObject>().element_id);
        }

        /// <summary>E2: a catalogue image, an animated figure and a text box dropped on the page, and the voice-input box.</summary>
        [Fact]
        public void E2_AddImageFigureTextBoxAndVoiceInput()
        {
            OpenCopy();
            FigureBundle(502);
            var centre = new Vector3(Screen.width / 2, Screen.height / 2);
            // Every drop is at the screen centre with a 4x4 texture as the dragged picture.
            var dragged = new Texture2D(4, 4);
            LElementManage elements = LElementManage.Instance;
            elements.AddElement(new CategoryAssetModel { name = "小狗", category_id = 112, asset_type = 1, oss_id = "112", scale = "1" }, centre, dragged);
            // Each add is awaited by the page's element count, which rises by one per add, from 3
            // to 7.
            RunUntil(() => Page.GetElementCount() == 4);
            elements.AddElement(new CategoryAssetModel { name = "小鸟", category_id = 115, asset_type = 2, task_id = 502, scale = "1" }, centre, dragged);
            RunUntil(() => Page.GetElementCount() == 5);
            elements.AddElement(AssetsManager.TextBoxList[1], centre, dragged);
            RunUntil(() => Page.GetElementCount() == 6);
            LInputField voice = elements.CreatVoiceInput();
            RunUntil(() => Page.GetElementCount() == 7);

            PageModel pm = CoursewareManager.CurrentPM;
            // The seed page's images keep their order, oss ids 111 and 121, and the dropped one is
            // appended.
            Assert.Equal(new[] { "111", "121", "112" }, pm.image_list.Select(x => x.oss_id));
            Assert.Equal(502, pm.dynamic_list.Single().task_id);
            Assert.Equal(AssetsManager.TextBoxList[1].bg_image_url, pm.textbox_list[1].fill_url);
            Assert.Equal(Pixel("img/white.png"), Pixel(Element<LImageGameObject>(2).element_rawImage.texture));
            // The four new elements take layers 4 to 7, after the seed's three.
            Assert.Equal(new[] { 4, 5, 6, 7 }, new LElementGamObject[] { Element<LImageGameObject>(2), Element<LEDynamicGameObject>(), Element<LTextboxGameObject>(1), Element<LTextboxGameObject>(2) }.Select(x => x.element_layer));
            Assert.Same(voice, Element<LTextboxGameObject>(2).inputField);
            // Sorting order follows the layer offset by 1000: the text box at layer 6 sorts at
            // 1006.
            Assert.Equal(1006, Element<LTextboxGameObject>(1).canvas.sortingOrder);
        }
    

        /// <summary>E2: an image dropped off the page is not added; one whose bundle is missing is taken off the page model and reported.</summary>
        [Fact]
        public void E2_ImageOffThePageOrWithoutItsBundleIsNotAdded()
        {
            OpenCopy();
            var missing = new CategoryAssetModel { name = "不存在", category_id = 999, asset_type = 1, oss_id = "999", scale = "1" };
            // A drop at (-3000, -3000) is off the page and adds nothing to the model.
            LElementManage.Instance.AddElement(missing, new Vector3(-3000, -3000), new Texture2D(4, 4));
            Assert.Equal(2, CoursewareManager.CurrentPM.image_list.Count);
            // A drop at the centre adds the model entry at once. Once loading oss id 999 fails,
            // the entry is taken back and the error names that id.
            LElementManage.Instance.AddElement(missing, new Vector3(Screen.width / 2, Screen.height / 2), new Texture2D(4, 4));
            Assert.Equal(3, CoursewareManager.CurrentPM.image_list.Count);
            RunUntil(() => ErrorShown() != null);
            Assert.Contains("999", ErrorShown());
            Assert.Equal(2, CoursewareManager.CurrentPM.image_list.Count);
            // The page keeps only its three seed elements.
            Assert.Equal(3, Page.GetElementCount());
        }

        /// <summary>E3: a drag of an element, and of a group by its member, through the trigger is one undo step; the top bar undoes and redoes it.</summary>
        [Fact]
        public void E3_DragIsOneUndoStep()
        {
            OpenCopy();
            LImageGameObject cat = Element<LImageGameObject>(), fish = Element<LImageGameObject>(1);
            Button undo = Top.transform.Find("Undo").GetComponent<Button>(), redo = Top.transform.Find("Redo").GetComponent<Button>();
            var before = Pose(cat);
            // Nothing is on the undo stack right after opening.
            Assert.False(undo.interactable);

            // The drag is one begin, two drags of (40, 20) and one end, so the element moves (80,
            // 40) and the whole drag is a single undo step.
            var drag = new PointerEventData(EventSystem.current) { delta = new Vector2(40, 20) };
            void Drag(AssetItemTrigger trigger)
            {
                trigger.OnBeginDrag(drag);
                trigger.OnDrag(drag);
                trigger.OnDrag(drag);
                trigger.OnEndDrag(drag);
            }
            Drag(cat.assetItemTrigger);
            var after = Pose(cat);
            Assert.Equal(before.Item1 + new Vector3(80, 40), after.Item1);
            Assert.True(undo.interactable && !redo.interactable);

            // Undo brings back the pose from before the drag and enables redo; redo brings back
            // the moved pose.
            Top.OnUndoBtnClick();
            Assert.Equal(before, Pose(cat));
            Assert.True(!undo.interactable && redo.interactable);
            Top.OnRedoBtnClick();
            Assert.Equal(after, Pose(cat));
            // Save writes the element's transform into its model as a matrix string.
            LpageCtrl.Instance.Save();
            Assert.Equal(DataConversion.GetInstance().ToMatrixStr(cat.element_rectTransform), CoursewareManager.CurrentPM.image_list[0].matrix);

            LElementManage.Instance.AddGroupItem(Inter(cat));
            LElementManage.Instance.AddGroupItem(Inter(fish));
            LElementManage.Instance.Group();
            LGroupGameObject group = Element<LGroupGameObject>();
            var grouped = Pose(group);
            // Dragging a member of the group moves the whole group by (80, 40), and one undo puts
            // the group back.
            Drag(fish.assetItemTrigger);
            Assert.Equal(grouped.Item1 + new Vector3(80, 40), Pose(group).Item1);
            Top.OnUndoBtnClick();
            Assert.Equal(grouped, Pose(group));
        }

        /// <summary>E4: copy, delete (undone), mirror and lock an element.</summary>
        [Fact]
        public void E4_CopyDeleteMirrorAndLock()
        {
            OpenCopy();
            LElementManage elements = LElementManage.Instance;
            LImageGameObject cat = Element<LImageGameObject>();
            // The copy is placed (30, -30) off the original, scaled by ZoomRatio, on the next
            // layer, 4. Its model carries the same oss id as the original.
            elements.CopyElement(Inter(cat));
            RunUntil(() => Page.GetElementCount() == 4);
            LImageGameObject copy = Element<LImageGameObject>(2);
            Assert.Equal(4, copy.element_layer);
            Assert.True(Vector3.Distance(cat.element_rectTransform.localPosition + new Vector3(30, -30) * ConstValues.ZoomRatio, copy.element_rectTransform.localPosition) < 0.01f);
            EImageModel copyModel = CoursewareManager.CurrentPM.image_list[2];
            Assert.Equal(("111", copy.element_id), (copyModel.oss_id, copyModel.element_id));

            // Delete removes both the page object and its model entry. Undo restores that same
            // model object and reloads the copy's texture, hence the wait.
            elements.DeleteElemet(Inter(copy));
            Assert.Equal(3, Page.GetElementCount());
            Assert.DoesNotContain(copyModel, CoursewareManager.CurrentPM.image_list);
            Top.OnUndoBtnClick();
            RunUntil(() => Page.GetElementCount() == 4);
            Assert.Contains(copyModel, CoursewareManager.CurrentPM.image_list);
            Assert.Equal(Pixel("img/yellow.png"), Pixel(copy.element_rawImage.texture));

            // Mirroring flips the element's x scale while its caption's world scale stays
            // positive, so the text itself is not mirrored.
            elements.MirrorElement(Inter(cat));
            Assert.True(cat.element_rectTransform.localScale.x < 0 && cat.ImageText.transform.lossyScale.x > 0);
            // Locking sets the trigger's and the properties' flags and writes is_lock 1 into the
            // model. Two undos take back the lock and then the mirror.
            elements.Islock(Inter(cat));
            Assert.True(cat.assetItemTrigger.isLock && cat.ainert_Image.MProperties.isLocked);
            Assert.Equal(1, cat.Refresh().is_lock);
            Top.OnUndoBtnClick();
            Top.OnUndoBtnClick();
            Assert.False(cat.assetItemTrigger.isLock);
            Assert.True(cat.element_rectTransform.localScale.x > 0);
        }

        /// <summary>E4: with a zoom ratio, an image's caption keeps its size when the image is deleted and brought back, and in a group's copy, a figure's too.</summary>
        [Fact]
        public void E4_CaptionsKeepTheirSizeUnderAZoomRatio()
        {
            float ratio = ConstValues.ZoomRatio;
            // ZoomRatio is static, so it is set for this test and restored in finally; at 0.5 the
            // cat's caption has font size 7.
            ConstValues.ZoomRatio = 0.5f;
            try
            {
                OpenCopy();
                LElementManage elements = LElementManage.Instance;
                LEDynamicGameObject bird = AddBird();
                LImageGameObject cat = Element<LImageGameObject>();
                (int catSize, int birdSize) = (cat.ImageText.fontSize, bird.ImageText.fontSize);
                Assert.Equal(7, catSize);
                // Deleting and undoing rebuilds the cat; the wait also covers its texture reload.
                elements.DeleteElemet(Inter(cat));
                Top.OnUndoBtnClick();
                RunUntil(() => Page.GetElementCount() == 4 && cat.element_rawImage.texture != null);
                Assert.Equal(catSize, cat.ImageText.fontSize);

                // A copy of the group holding the cat and the bird keeps both captions' sizes.
                elements.AddGroupItem(Inter(cat));
                elements.AddGroupItem(Inter(bird));
                elements.Group();
                LGroupGameObject group = Element<LGroupGameObject>();
                elements.CopyElement(group.ainter_group);
                LGroupGameObject copy = Elements().OfType<LGroupGameObject>().Single(x => x != group);
                Assert.Equal(catSize, copy.child_element_list.OfType<LImageGameObject>().Single().ImageText.fontSize);
                Assert.Equal(birdSize, copy.child_element_list.OfType<LEDynamicGameObject>().Single().ImageText.fontSize);
            }
            finally
            {
                ConstValues.ZoomRatio = ratio;
            }
        }

        /// <summary>E4: with a canvas scaled from its reference size, a figure's copy keeps the figure's scale and an image's new pose is sized to the canvas.</summary>
        [Fact]
        public void E4_CopyAndPoseOnAScaledCanvas()
        {
            (float width, float height) = (ConstValues.CanvasWidth, ConstValues.CanvasHeight);
            (ConstValues.CanvasWidth, ConstValues.CanvasHeight) = (1024f, 864f);
            // The canvas size is static, so it is set to 1024x864 here and restored in finally.
            try
            {
                OpenCopy();
                LElementManage elements = LElementManage.Instance;
                LEDynamicGameObject bird = AddBird();
                elements.CopyElement(Inter(bird));
                RunUntil(() => Page.GetElementCount() == 5);
                // The figure's copy matches the figure's local scale to within 0.001.
                Assert.True(Vector3.Distance(bird.element_rectTransform.localScale, Element<LEDynamicGameObject>(1).element_rectTransform.localScale) < 0.001f);

                LImageGameObject cat = Element<LImageGameObject>();
                // A new pose from a 4x2 texture sizes the cat to (2, 1.5) on this canvas.
                elements.SetPos(new Texture2D(4, 2) { name = "2" }, Inter(cat));
                Assert.Equal(new Vector2(2f, 1.5f), cat.element_rectTransform.sizeDelta);
            }
            finally
            {
                (ConstValues.CanvasWidth, ConstValues.CanvasHeight) = (width, height);
            }
        }

        /// <summary>E4: layer order, text style, an image's frame, and a figure's new sound played at its tap.</summary>
        [Fact]
        public void E4_LayersStyleFrameAndSound()
        {
            OpenCopy();
            LElementManage elements = LElementManage.Instance;
            LImageGameObject cat = Element<LImageGameObject>(), fish = Element<LImageGameObject>(1);
            LTextboxGameObject text = Element<LTextboxGameObject>();
            // Four layer operations start from the seed layers 1, 2 and 3 for cat, fish and text.
            // Each is an undo step, so four undos restore 1, 2 and 3.
            elements.SetTopLayer(Inter(cat));
            elements.SetButtomLayer(Inter(text));
            elements.SetOneTopLayer(new List<AInterBase> { Inter(fish) });
            // Fish at layer 4 sorts at 1004.
            Assert.Equal((2, 4, -1, 1004), (cat.element_layer, fish.element_layer, text.element_layer, fish.canvas.sortingOrder));
            elements.SetMangeButtomLayer(new List<AInterBase> { Inter(cat), Inter(fish) });
            Assert.Equal((-3, -2), (cat.element_layer, fish.element_layer));
            for (int i = 0; i < 4; i++)
            {
                Top.OnUndoBtnClick();
            }
            Assert.Equal((1, 2, 3), (cat.element_layer, fish.element_layer, text.element_layer));

            // Font style 1 turns the text white and is saved as text_style 1.
            elements.SetFontStyle(1, Inter(text));
            Assert.Equal(Color.white, text.inputField.m_TextComponent.color);
            Assert.Equal(1, ((ETextBoxModel)text.Refresh()).text_style);

            // A new pose replaces the cat's texture with the given one. Undo reloads the original
            // image asynchronously, hence the wait.
            var pose = new Texture2D(2, 2) { name = "2" };
            elements.SetPos(pose, Inter(cat));
            Assert.Same(pose, cat.element_rawImage.texture);
            Top.OnUndoBtnClick();
            RunUntil(() => cat.element_rawImage.texture != null);
            Assert.Equal(Pixel("img/yellow.png"), Pixel(cat.element_rawImage.texture));

            LEDynamicGameObject bird = AddBird();
            // The sound id read before the change is kept alongside the new URL in the figure's
            // model. Playing the figure's sound marks that id as the one playing.
            string tone = Backend.AssetsUrl + "/sounds/tone.wav";
            int soundId = elements.GetSoundId(Inter(bird));
            elements.SetSoundUrl(Inter(bird), tone);
            EDynamicModel model = CoursewareManager.CurrentPM.dynamic_list[0];
            Assert.Equal((soundId, tone), (model.sound_id, model.sound_url));
            bird.ainert_Image.PlaySound();
            Assert.Equal(soundId, AInterBynamic.currentPlaySound);
        }
    

        /// <summary>E5: two elements picked in multi-select become a group; ungrouping puts them back and is undone.</summary>
        [Fact]
        public void E5_GroupAndUngroupMultiSelected()
        {
            OpenCopy();
            LImageGameObject cat = Element<LImageGameObject>(), fish = Element<LImageGameObject>(1);
            Vector3 catAt = cat.element_rectTransform.position;
            // In multi-select each click picks the element and shows a frame for it, two frames in
            // all.
            AssetsOperateManager.Instance.SetMultiSelect(true);
            cat.assetItemTrigger.OnSingleClick(new PointerEventData(EventSystem.current));
            fish.assetItemTrigger.OnSingleClick(new PointerEventData(EventSystem.current));
            Transform frames = LFram.Instance.FrameCanvas;
            Assert.Equal(2, frames.childCount);
            // Grouping keeps the pick order as the member order and reparents the members under
            // the group without moving them on screen. It also hides the frames and ends
            // multi-select.
            AssetsOperateManager.Instance.GroupMultiSelect();

            LGroupGameObject group = Element<LGroupGameObject>();
            Assert.Equal(new LElementGamObject[] { cat, fish }, group.child_element_list);
            Assert.Same(group.element_rectTransform, cat.element_rectTransform.parent);
            Assert.True(Vector3.Distance(catAt, cat.element_rectTransform.position) < 0.01f);
            Assert.Equal(0, frames.Cast<Transform>().Count(x => x.gameObject.activeSelf));
            Assert.False(AssetsOperateManager.Instance.MultiSelect);
            // After saving, every image on the page carries the group's id as its group_id.
            LpageCtrl.Instance.Save();
            Assert.All(CoursewareManager.CurrentPM.image_list, x => Assert.Equal(group.element_id, x.group_id));

            // Ungrouping puts the members back under the page; undo groups them again.
            LElementManage.Instance.UnGroup(group.ainter_group);
            Assert.Same(Page.page_element_transform, cat.element_rectTransform.parent);
            Assert.Empty(Elements().OfType<LGroupGameObject>());
            Top.OnUndoBtnClick();
            Assert.Same(Element<LGroupGameObject>().element_rectTransform, fish.element_rectTransform.parent);
        }

        /// <summary>E5: a picked element's frame gone with its canvas is let go when the element is unpicked; picked again, it shows a live frame.</summary>
        [Fact]
        public void E5_FrameGoneWithItsCanvasIsLetGo()
        {
            OpenCopy();
            LImageGameObject cat = Element<LImageGameObject>();
            AssetsOperateManager.Instance.SetMultiSelect(true);
            cat.assetItemTrigger.OnSingleClick(new PointerEventData(EventSystem.current));
            // Destroy takes effect at the end of the frame, so one frame runs before the element
            // is clicked again.
            Object.Destroy(LFram.Instance.FrameCanvas.gameObject);
            EngineLoop.RunFrame();
            // The first click unpicks the element, whose frame went with its canvas. The second
            // click picks it again, and its frame must be an active object in a live frame canvas.
            cat.assetItemTrigger.OnSingleClick(new PointerEventData(EventSystem.current));
            cat.assetItemTrigger.OnSingleClick(new PointerEventData(EventSystem.current));
            Transform frame = LFram.Instance.FrameCanvas.GetChild(0);
            Assert.True(frame != null && frame.gameObject.activeInHierarchy);
        }
    

        /// <summary>E5: a group picked item by item is copied, deleted and brought back, and opens again as a group once saved.</summary>
        [Fact]
        public void E5_GroupCopyDeleteAndReopen()
        {
            OpenCopy();
            LElementManage elements = LElementManage.Instance;
            LImageGameObject cat = Element<LImageGameObject>();
            LTextboxGameObject text = Element<LTextboxGameObject>();
            // AddGroupItem returns how many items have been collected so far.
            Assert.Equal(1, elements.AddGroupItem(Inter(cat)));
            Assert.Equal(2, elements.AddGroupItem(Inter(text)));
            elements.Group();
            LGroupGameObject group = Element<LGroupGameObject>();
            Assert.Equal(new LElementGamObject[] { cat, text }, group.child_element_list);

            // The copy adds two entries to the page model's images and text boxes, taking the
            // total from 3 to 5. Deleting it brings the total back to 3, and undo brings 5 again
            // with the members under the copy.
            elements.CopyElement(group.ainter_group);
            LGroupGameObject copy = Elements().OfType<LGroupGameObject>().Single(x => x != group);
            Assert.Equal(2, copy.child_element_list.Count);
            Assert.Equal(5, CoursewareManager.CurrentPM.image_list.Count + CoursewareManager.CurrentPM.textbox_list.Count);
            elements.DeleteElemet(copy.ainter_group);
            Assert.Equal(3, CoursewareManager.CurrentPM.image_list.Count + CoursewareManager.CurrentPM.textbox_list.Count);
            Top.OnUndoBtnClick();
            RunUntil(() => Page.GetElementCount() == 5);
            Assert.Same(copy.element_rectTransform, copy.child_element_list[0].element_rectTransform.parent);

            // The page is saved and then the courseware; the save callback's first value is
            // expected to be 1.
            string cmId = CoursewareManager.CoursewareId, first = CoursewareManager.PageIdList[0];
            int catId = cat.element_id;
            Vector3 catAt = cat.element_rectTransform.position, textAt = text.element_rectTransform.position;
            LpageCtrl.Instance.Save();
            Assert.Equal(1, Call<int, string>(cb => CoursewareManager.SaveCoursewareWithPage(cb)).Item1);
            // Reopened from the backend, the page rebuilds both groups with two members each, at
            // their saved positions within 0.5.
            CoursewareManager.LoadWeb();
            Open(() => CoursewareManager.OpenCourseware(cmId, first));
            RunUntil(() => Page.GetElementCount() == 5);
            Assert.Equal(2, Elements().OfType<LGroupGameObject>().Count());
            Assert.All(Elements().OfType<LGroupGameObject>(), g => Assert.Equal(2, g.child_element_list.Count));
            LElementGamObject[] members = Elements().OfType<LGroupGameObject>().SelectMany(g => g.child_element_list).ToArray();
            Assert.True(Vector3.Distance(catAt, members.Single(x => x.element_id == catId).element_rectTransform.position) < 0.5f);
            Assert.True(Vector3.Distance(textAt, members.OfType<LTextboxGameObject>().Single(x => x.element_id == text.element_id).element_rectTransform.position) < 0.5f);
        }
    

        /// <summary>E9: two teaching guides added from the guide menu and written; one hidden by its item; listed again, each item edits and deletes its own guide.</summary>
        [Fact]
        public void E9_TeachingGuides()
        {
            OpenCopy();
            // The guide menu and its list are built here and wired through their fields, and one
            // frame lets them start.
            GameObject right = Ui("Right", null).gameObject;
            Set(right.AddComponent<RightToolsMenu>(), "selectBg", Ui("Select", right.transform).transform);
            YGuideMenu menu = Ui<YGuideMenu>(right.transform, "Guide Menu");
            menu.text = Ui<Text>(Ui("Guide Button", right.transform).transform, "Text");
            menu.guideContent = Ui<YGuideContent>(menu.transform, "Guide Content");
            menu.guideContent.scrollRect = Ui<ScrollRect>(menu.transform, "Scroll");
            menu.guideContent.content = Ui("Content", menu.guideContent.scrollRect.transform);
            menu.guideContent.addBtn = Ui("Add", menu.guideContent.content);
            EngineLoop.RunFrame();

            // Item reads an entry of the menu's list and Input reads a guide on the page. Write
            // sets the guide's text and raises onEndEdit, as a finished edit would.
            YGuideItem Item(int index) => menu.guideContent.content.GetChild(index).GetComponent<YGuideItem>();
            InputField Input(int index) => Page.page_eduGuide_transform.GetChild(index).GetComponentInChildren<InputField>();
            void Write(int index, string text)
            {
                Input(index).text = text;
                Input(index).onEndEdit.Invoke(text);
            }

            menu.OpenMenu();
            string[] texts = { "先看小猫在做什么", "再数一数鱼" };
            for (int i = 0; i < 2; i++)
            {
                // Each add creates a guide and its list entry, so entries and page models follow
                // the order written.
                menu.guideContent.AddBtnClick();
                Write(i, texts[i]);
            }
            EduGuideModel[] models = CoursewareManager.CurrentPM.edu_guides.ToArray();
            Assert.Equal(texts, new[] { Item(0).guideText.text, Item(1).guideText.text });
            Assert.Equal(texts, models.Select(x => x.text));
            Assert.Same(models[0], Item(0).guideModel);

            Transform guide = Page.page_eduGuide_transform.GetChild(0);
            // Clicking an item hides its guide on the page and sets is_active to "1"; a second
            // click shows the guide again.
            Item(0).OnSingleClick(new PointerEventData(EventSystem.current));
            Assert.Equal((false, "1"), (guide.gameObject.activeSelf, models[0].is_active));
            // Closing and reopening rebuilds the list, which numbers its items from 1 and keeps
            // their texts.
            menu.CloseMenu();
            menu.OpenMenu();
            Assert.Equal(("1", texts[0]), (Item(0).indexText.text, Item(0).guideText.text));
            Item(0).OnSingleClick(new PointerEventData(EventSystem.current));
            Assert.True(guide.gameObject.activeSelf);

            // The reopened list's items edit and delete their own guides.
            Write(1, "再数一数鱼吧");
            // Writing the second guide updates only the second item.
            Assert.Equal(new[] { texts[0], "再数一数鱼吧" }, new[] { Item(0).guideText.text, Item(1).guideText.text });
            // Deleting the first item removes its model. The list keeps two children: the
            // remaining item and the add button.
            Item(0).DeleteItem();
            Assert.Same(models[1], CoursewareManager.CurrentPM.edu_guides.Single());
            Assert.Equal(2, menu.guideContent.content.childCount);
        }
    

        /// <summary>E4: copying a figure whose bundle has left memory returns at once and leaves the copy to the bundle's load; a bundle that cannot be read back leaves the page as it was.</summary>
        [Fact]
        public void E4_FigureCopiedWhileItsBundleIsOutOfMemory()
        {
            OpenCopy();
            AddBird();
            // The bundles in memory are let go, as ABServices.DelayUnloadAB does once more than ten
            // are held. Read back from disk, the bundle stand-in would hold a blank placeholder, not
            // the figure, so the file is made unreadable and the copy's load fails the app's way.
            SetStatic(typeof(ABServices), "abDic", null);
            // The bundle file for task 502 on this platform is emptied, so reading it back fails.
            string file = Config.DynamicDirectory + "/502/502-" + (int)Config.Platform + ".assetbundle";
            System.IO.File.WriteAllBytes(file, new byte[0]);

            // The copy returns at once with the page still at four elements. The failed load then
            // deletes the file, and the page keeps its single figure.
            LElementManage.Instance.CopyElement(Inter(Element<LEDynamicGameObject>()));
            Assert.Equal(4, Page.GetElementCount());
            RunUntil(() => !System.IO.File.Exists(file));
            Assert.Equal(4, Page.GetElementCount());
            Assert.Single(Page.page_element_transform.GetComponentsInChildren<AInterBynamic>());
        }

        /// <summary>E5: figures restored into the objects supplied for them, as a group's members are, call back and stay those objects, each at its saved place.</summary>
        [Fact]
        public void E5_FiguresAreRestoredIntoTheObjectsSupplied()
        {
            OpenCopy();
            FigureBundle(502);
            var prefab = Resources.Load<GameObject>("Test/Figure502");
            var places = new[] { new Vector2(300, -200), new Vector2(-300, -200) };
            // Each figure object is built on the page from the bundle's prefab before restore. Its
            // model's matrix puts it at one of the places.
            List<LElementToModel> figures = places.Select(p =>
            {
                var figure = new LEDynamicGameObject(Page.page_element_transform);
                figure.CreatGameObject(Object.Instantiate(prefab, Page.page_element_transform));
                var model = new EDynamicModel { element_id = ConstValues.GetID(), page_id = Page.page_id, task_id = 502, matrix = "1,0,0,1," + p.x + "," + p.y, transparency = 255 };
                return new LElementToModel { lElementGamObject = figure, elementModel = model };
            }).ToList();
            bool restored = false;

            // The restore is given a copy of the list and signals completion through its callback.
            LElementManage.Instance.RecoverOneEDynamicImage(new List<LElementToModel>(figures), () => restored = true);

            RunUntil(() => restored);
            for (int i = 0; i < 2; i++)
            {
                // Each restored figure is the very object supplied, found by its id, at its saved
                // place scaled by the canvas scale factors.
                Assert.Same(figures[i].lElementGamObject, Page.GetElementById(figures[i].elementModel.element_id, ElementType.Dynamic));
                Assert.Equal(new Vector3(places[i].x * ConstValues.CanvasScaleWidth, places[i].y * ConstValues.CanvasScaleHeight, 0), figures[i].lElementGamObject.element_rectTransform.localPosition);
            }
            // No other figure objects were made: exactly two are on the page.
            Assert.Equal(2, Page.page_element_transform.GetComponentsInChildren<AInterBynamic>().Length);
        }

        /// <summary>E6: a text box without a fill picture opens, and keeps its saved transparency and text size when its page is left and opened again.</summary>
        [Fact]
        public void E6_TextBoxKeepsTransparencyAndTextSizeOverHideAndShow()
        {
            OpenCopy();
            string first = CoursewareManager.PageIdList[0], second = CoursewareManager.PageIdList[1];
            lock (Backend.Store)
            {
                // The stored text box gets an empty fill URL and transparency 102 before its page
                // is opened; 102 of 255 is the alpha 0.4 checked below.
                Backend.Store.Pages[second]["textbox_list"][0]["fill_url"] = "";
                Backend.Store.Pages[second]["textbox_list"][0]["transparency"] = 102;
            }
            Thums.all_page_thum_gameObject_list.First(x => x.page_id == second).OnClick();
            RunUntil(() => Page.page_id == second && Page.GetElementCount() == 2);
            LTextboxGameObject box = Element<LTextboxGameObject>();
            int size = box.inputField.m_TextComponent.fontSize;
            // The text size is 36 scaled by the canvas width factor and truncated to an int.
            Assert.Equal((int)(36 * ConstValues.CanvasScaleWidth), size);

            // Leaving for the first page hides the box, shown by its alpha reaching 0. Coming back
            // must restore alpha 0.4 on both the image and the text, and the same font size.
            Thums.all_page_thum_gameObject_list.First(x => x.page_id == first).OnClick();
            RunUntil(() => Page.page_id == first && box.element_rawImage.color.a == 0f);
            Thums.all_page_thum_gameObject_list.First(x => x.page_id == second).OnClick();
            RunUntil(() => Page.page_id == second);
            Assert.Equal(0.4f, box.element_rawImage.color.a, 3);
            Assert.Equal(0.4f, box.inputField.m_TextComponent.color.a, 3);
            Assert.Equal(size, box.inputField.m_TextComponent.fontSize);
        }
    }
}
