/*
 * Tests of review mode: each test builds pages as JSON, opens them in review with `Review`, then
 * drives the UI with taps, thumbnail clicks and frame runs until a condition holds. They check the
 * page shown, its elements, thumbnails, note, music and sounds. Every check reads the current page
 * through the `LReviewPageManage` singleton, so the steps of a test run strictly in sequence: each
 * switch must finish before the next assertion reads `Current`. Failures and the final exit are
 * checked through logged messages and the scene that loads afterwards.
 */
using System.Linq;
using System.Text.Json.Nodes;
using BELREDOR;
using BELREDOR.Courseware;
using BELREDOR.Misc;
using BELREDOR.PB;
using BELREDOR.Net.Json;
using BELREDOR.PictureBooks.UI;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PictureBooks.Tests
{
    public class ReviewTests : ReviewTest
    {
        /// <summary>
        /// The page object the review manager currently shows; a page switch replaces it, so each
        /// read gets whatever page is live at that moment.
        /// </summary>
        private static LReviewPageGameObject Current => SingletonNotMono<LReviewPageManage>.Instance.current_pageObject;

        /// <summary>
        /// Thumbnail at a given position in the strip; the cast holds because strip children are UI
        /// objects, and the index must be below `Strip.childCount`.
        /// </summary>
        private RectTransform Thumb(int index) => (RectTransform)Strip.GetChild(index);

        /// <summary>R1: a book opens in review with its thumbnails, note and music; a tapped figure plays its sound, a tapped thumbnail opens its page, and leaving goes home and stops the music.</summary>
        [Fact]
        public void R1_ReviewShowsTheBookSwitchesPagesPlaysAFigureAndLeavesHome()
        {
            int task = FigureTask();
            // One tone serves both as the figure's sound and as the first page's background music,
            // so the two plays are told apart only by their sound type.
            string tone = Asset("sounds/tone.wav");
            JsonObject first = Page(Asset("img/green.png"), Asset("img/green.png"),
                Image(Asset("img/red.png"), -400, 0), TextBox(Asset("img/white.png"), "你好"), Figure(task, -600, -300, NewId(), tone));
            first["note"] = "小猫去钓鱼";
            first["sound_id"] = NewId();
            first["sound_url"] = tone;
            first["is_play"] = 0;
            first["volume"] = 80;
            // The second page has no background url, no note and no sound, so switching to it must
            // hide the note and stop the music.
            JsonObject second = Page(null, Asset("img/blue.png"), Image(Asset("img/yellow.png")));
            // This colour is what the check after the switch compares with `ColorTop` as `Red`.
            second["theme_color"] = "#DC2828FF";
            string deck = Deck(first, second);

            Review(deck, first);

            Assert.Equal(Green, Pixel(Current.page_rawImage.texture));
            // Three elements are given, but the count is expected to be 2 while the element
            // container holds 3 children; the second test (one image plus one figure counts as 1)
            // expects the same, so the count leaves the figure out.
            Assert.Equal(2, Current.GetElementCount());
            Assert.Equal(3, Current.page_element_transform.childCount);
            // Thumbnails load asynchronously after the page opens, so the test waits for both
            // before reading their pictures in page order.
            RunUntil(() => Strip.childCount == 2);
            Assert.Equal(new[] { Green, Blue }, Enumerable.Range(0, 2).Select(i => Pixel(Thumb(i).GetComponent<FilletImage>().texture)));
            RunUntil(() => SoundManager.IsPlaying(SoundType.Background));
            // The page's volume of 80 is expected to reach the background channel unchanged.
            Assert.Equal(80, SoundManager.GetVolume(SoundType.Background));
            Assert.True(Note.gameObject.activeSelf);
            Assert.Equal("小猫去钓鱼", Note.text1.text);

            AInterBynamic figure = Current.page_element_transform.GetComponentInChildren<AInterBynamic>();
            // The first child of the figure is its tap target, as the figure test below builds it
            // with a "Tap" child.
            Tap((RectTransform)figure.transform.GetChild(0));
            RunUntil(() => SoundManager.IsPlaying(SoundType.EffectUI));

            Tap(Thumb(1));
            // Leaving the first page must stop its music; the wait covers both the page switch and
            // the music stopping, since they may finish on different frames.
            RunUntil(() => Current.page_id == (string)second["page_id"] && !SoundManager.IsPlaying(SoundType.Background));
            Assert.Equal(1, Current.GetElementCount());
            Assert.Equal((string)second["page_id"], CoursewareManager.CurrentPM.page_id);
            Assert.Equal((Color)Red, Current.page_gradient.ColorTop);
            // The figure's effect sound must also have stopped by the time the switch is done.
            Assert.False(SoundManager.IsPlaying(SoundType.EffectUI));
            Assert.False(Note.gameObject.activeSelf);

            Tap(Thumb(0));
            RunUntil(() => CoursewareManager.CurrentPM.page_id == (string)first["page_id"] && SoundManager.IsPlaying(SoundType.Background));
            // Returning to the first page must reuse the same figure instance, so a page built
            // once is kept rather than rebuilt.
            Assert.Same(figure, Current.page_element_transform.GetComponentInChildren<AInterBynamic>());

            // Leaving review must log nothing containing "Exception". Afterwards the music must be
            // stopped, the courseware cleared and the page list emptied.
            Assert.DoesNotContain(Logged(() =>
            {
                Singleton<LReviewpageCtrl>.Instance.Clear();
                RunUntil(() => OMScenesManager.CurrentScene == EnumSceneType.Home);
            }), m => m.Contains("Exception"));
            Assert.False(SoundManager.IsPlaying(SoundType.Background));
            Assert.Null(CoursewareManager.CurrentCM);
            Assert.Empty(SingletonNotMono<LReviewPageManage>.Instance.all_page_Object_list);
        }

        /// <summary>R1: an image or figure that fails to load leaves out only itself, not the rest of the page, and its failure is logged.</summary>
        [Fact]
        public void R1_AFailedImageOrFigureLeavesTheRestOfThePage()
        {
            // A figure id that was never created as a task, so restoring that figure fails while
            // the other figure succeeds.
            int task = FigureTask(), missing = NewId();
            JsonObject page = Page(Asset("img/green.png"), Asset("img/green.png"),
                Image(Asset("img/missing.png"), -400, 0), Image(Asset("img/red.png"), 400, 0), Figure(missing, -600, -300), Figure(task, 600, -300));

            // The failure is expected as a log line that starts with the missing figure's id
            // followed by the fixed failure text.
            Assert.Contains(Logged(() => Review(Deck(page), page)), m => m.StartsWith(missing + "恢复出错"));

            // Of the two images and two figures, only the red image is counted; together with the
            // single figure found just below, this shows each failure removed only its own
            // element.
            Assert.Equal(1, Current.GetElementCount());
            Assert.Equal(Red, Pixel(Current.page_element_transform.GetComponentInChildren<AInterImage>().GetComponent<RawImage>().texture));
            Assert.Single(Current.page_element_transform.GetComponentsInChildren<AInterBynamic>());
        }

        /// <summary>R1: pages with no colour, no background url or a background that fails, and a text box with no fill picture, still open with their elements, also when a failing background fails again as its page is opened again; the box keeps its transparency and text size when its page is left and opened again.</summary>
        [Fact]
        public void R1_PagesWithoutColourUrlOrBackgroundAndBoxesWithoutFillStillOpen()
        {
            // A page with no colour and a text box with no fill picture.
            JsonObject blank = Page(null, Asset("img/green.png"), TextBox(null, "没有底图", 102));
            // An empty background url rather than a missing one.
            JsonObject noUrl = Page("", Asset("img/green.png"), Image(Asset("img/red.png")));
            // A background that fails to load; `broken` and `local` exercise the failure path when
            // opened.
            JsonObject broken = Page(Asset("img/missing.png"), Asset("img/green.png"), Image(Asset("img/red.png")));
            // A relative background path rather than an asset url.
            JsonObject local = Page("pages/sea.png", Asset("img/green.png"), Image(Asset("img/red.png")));
            Review(Deck(blank, noUrl, broken, local), blank);
            LInputField input = Current.page_element_transform.GetComponentInChildren<LInputField>();
            RawImage box = input.GetComponent<RawImage>();
            int size = input.m_TextComponent.fontSize;
            Assert.Equal(1, Current.GetElementCount());
            // With no fill picture the box's alpha is expected to be 0.4, compared to three
            // decimal places.
            Assert.Equal(0.4f, box.color.a, 3);
            // Expected size is 36 scaled by canvas width and truncated; for example, a scale of
            // 1.5 gives 54.
            Assert.Equal((int)(36 * ConstValues.CanvasScaleWidth), size);

            // Each page is opened in turn; a page counts as open only when it is current and its
            // one image is counted.
            foreach (JsonObject page in new[] { noUrl, broken, local })
            {
                Singleton<LReviewpageCtrl>.Instance.ThumClick((string)page["page_id"]);
                RunUntil(() => CoursewareManager.CurrentPM.page_id == (string)page["page_id"] && Current.GetElementCount() == 1);
            }
            // While another page is shown, the box from the first page is expected to be fully
            // transparent.
            Assert.Equal(0f, box.color.a);
            Singleton<LReviewpageCtrl>.Instance.ThumClick((string)blank["page_id"]);
            RunUntil(() => CoursewareManager.CurrentPM.page_id == (string)blank["page_id"]);
            // Reopening the first page must bring back both the box and its text to 0.4 alpha and
            // keep the font size measured at the start.
            Assert.Equal(0.4f, box.color.a, 3);
            Assert.Equal(0.4f, input.m_TextComponent.color.a, 3);
            Assert.Equal(size, input.m_TextComponent.fontSize);

            // Opening the page with the relative background path a second time repeats its load;
            // the wait only needs the switch to complete.
            Singleton<LReviewpageCtrl>.Instance.ThumClick((string)local["page_id"]);
            RunUntil(() => CoursewareManager.CurrentPM.page_id == (string)local["page_id"]);
        }

        /// <summary>R1: a page that cannot be fetched leaves the page that was shown up with its note, and the loading dialog comes down.</summary>
        [Fact]
        public void R1_APageThatCannotBeFetchedLeavesTheShownPage()
        {
            JsonObject page = Page(Asset("img/green.png"), Asset("img/green.png"), Image(Asset("img/red.png")));
            page["note"] = "小猫去钓鱼";
            Review(Deck(page), page);
            BELREDOR.Dialogue.Dialogue loading = BELREDOR.Dialogue.DialogueManager.Instance.GetDialogue(BELREDOR.Dialogue.EnumDialogue.Loading);

            // An id no page in the deck has, so fetching it fails.
            Singleton<LReviewpageCtrl>.Instance.ThumClick("page" + NewId());

            // The loading dialog is expected to appear during the click call itself, before any
            // frame runs.
            Assert.True(loading.gameObject.activeSelf);
            RunUntil(() => !loading.gameObject.activeSelf);
            // After the failed fetch, the page that was shown, its note and the current page id
            // must all be unchanged.
            Assert.True(Current.page_gameObect.activeSelf);
            Assert.True(Note.gameObject.activeSelf);
            Assert.Equal((string)page["page_id"], CoursewareManager.CurrentPM.page_id);
        }

        /// <summary>R1: with the current page deleted, its figure is gone from it, another built page still opens, and a page not built yet is fetched and opened.</summary>
        [Fact]
        public void R1_AfterTheCurrentPageIsDeletedOtherPagesOpen()
        {
            int task = FigureTask();
            JsonObject figure = Figure(task, 0, 0);
            JsonObject first = Page(Asset("img/green.png"), Asset("img/green.png"), Image(Asset("img/red.png")));
            JsonObject second = Page(Asset("img/blue.png"), Asset("img/blue.png"), figure);
            JsonObject third = Page(null, Asset("img/green.png"), Image(Asset("img/yellow.png")));
            Review(Deck(first, second, third), first);
            LReviewPageManage pages = SingletonNotMono<LReviewPageManage>.Instance;
            Singleton<LReviewpageCtrl>.Instance.ThumClick((string)second["page_id"]);
            // The wait also requires the figure to be restored, so the deletion below acts on a
            // fully built page.
            RunUntil(() => CoursewareManager.CurrentPM.page_id == (string)second["page_id"] && Current.GetElementById((int)figure["element_id"], ElementType.Dynamic) != null);
            LReviewPageGameObject deleted = Current;

            pages.DeletePageCurrentPage();

            // The deleted page object must no longer find its figure.
            Assert.Null(deleted.GetElementById((int)figure["element_id"], ElementType.Dynamic));
            bool shown = false;
            // `OpenUI` on a page already built is expected to return true and run its callback
            // before returning, since `shown` is checked with no frames run.
            Assert.True(pages.OpenUI((string)first["page_id"], () => shown = true));
            Assert.True(shown && Current.page_gameObect.activeSelf);
            Assert.Equal((string)first["page_id"], Current.page_id);
            // Deleting the first page as well leaves the third, which has to be fetched when its
            // thumbnail is clicked.
            pages.DeletePageCurrentPage();
            Singleton<LReviewpageCtrl>.Instance.ThumClick((string)third["page_id"]);
            RunUntil(() => CoursewareManager.CurrentPM.page_id == (string)third["page_id"] && Current.GetElementCount() == 1);
        }

        /// <summary>R1: an image from its asset bundle with no scale saved still opens, and an image object the pool hands out again keeps its caption size.</summary>
        [Fact]
        public void R1_BundleImageWithoutScaleOpensAndAReusedImageKeepsItsCaptionSize()
        {
            float ratio = ConstValues.ZoomRatio;
            // The zoom ratio is static and shared by every test, so it is restored in `finally`
            // even when an assertion fails.
            ConstValues.ZoomRatio = 1.5f;
            try
            {
                JsonObject image = Image(null, 0, 0, "111");
                // An empty scale string, which the image must still open with.
                image["scale"] = "";
                JsonObject first = Page(Asset("img/green.png"), Asset("img/green.png"), image);
                JsonObject second = Page(Asset("img/green.png"), Asset("img/green.png"), Image(Asset("img/red.png")));
                Review(Deck(first, second), first);
                Text caption = ((LReviewImageGameObject)Current.GetElementById((int)image["element_id"], ElementType.Image)).ImageText;
                int size = caption.fontSize;

                // Deleting the page returns its image object to the pool, and the second page's
                // single image is expected to receive that same object.
                SingletonNotMono<LReviewPageManage>.Instance.DeletePageCurrentPage();
                Singleton<LReviewpageCtrl>.Instance.ThumClick((string)second["page_id"]);

                RunUntil(() => Current != null && Current.GetElementCount() == 1);
                // The caption must be the very same `Text`, and its font size must not be scaled a
                // second time on reuse.
                Assert.Same(caption, Current.page_element_transform.GetComponentInChildren<AInterImage>().MText);
                Assert.Equal(size, caption.fontSize);
            }
            finally
            {
                ConstValues.ZoomRatio = ratio;
            }
        }

        /// <summary>R1: the strip waits for every thumbnail and shows them in page order, each leading back to its page.</summary>
        [Fact]
        public void R1_ThumbnailsWaitForTheirPicturesAndKeepThePageOrder()
        {
            // The scene is loaded directly without `Review`, so the thumbnail manager is fed by
            // hand below.
            OMScenesManager.LoadScene(EnumSceneType.PBReview, UnityEngine.SceneManagement.LoadSceneMode.Single);
            RunUntil(() => Strip != null);
            string blue = Asset("img/blue.png");
            bool cached = false;
            // The blue picture is cached first under the same resize query and page key, so `p2`
            // is ready before `p1`; the strip must still put `p1` first.
            SingletonNotMono<LtextureResourePool>.Instance.Get(blue + "?x-oss-process=image/resize,w_128", "p2", new LResourceArgs<Texture2D>(t => cached = true, null));
            RunUntil(() => cached);
            LReviewThumManage thumbs = SingletonNotMono<LReviewThumManage>.Instance;

            thumbs.AddDicTexture("p1", Asset("img/green.png"));
            thumbs.AddDicTexture("p2", blue);
            thumbs.AddGameObject();

            RunUntil(() => Strip.childCount == 2);
            Assert.Equal(new[] { Green, Blue }, Enumerable.Range(0, 2).Select(i => Pixel(Thumb(i).GetComponent<FilletImage>().texture)));
            // A thumbnail's texture maps back to its page id, which is how a tapped thumbnail
            // leads to its page.
            Assert.Equal("p1", thumbs.GetPageIDByTexture(Thumb(0).GetComponent<FilletImage>().texture));
        }

        /// <summary>R1: a figure given its object is restored on the page at once, as the image and text box are.</summary>
        [Fact]
        public void R1_AFigureGivenItsObjectIsRestored()
        {
            JsonObject page = Page(Asset("img/green.png"), Asset("img/green.png"));
            Review(Deck(page), page);
            // The figure's UI is built by hand: a skeleton graphic with the figure component, a
            // "Tap" child first and a caption, mirroring what the tap test relies on.
            RectTransform made = Ui("figure", Current.page_element_transform, typeof(SkeletonGraphic), typeof(AInterBynamic));
            Ui("Tap", made);
            made.GetComponent<AInterBynamic>().MText = Ui("Caption", made, typeof(Text)).GetComponent<Text>();
            var model = new EDynamicModel { element_id = NewId(), task_id = NewId(), matrix = "1,0,0,1,300,-200", is_loop = 0 };
            var figure = new LReviewEDynamicGameObject(Current.page_element_transform);
            figure.CreatGameObject(made.gameObject);
            bool restored = false;

            // Any error callback fails the test; `restored` is read straight after `Recover`, so
            // the restore must finish within the call.
            figure.Recover(model, () => restored = true, e => Assert.Fail(e));

            Assert.True(restored);
            Assert.Same(figure, Current.GetElementById(model.element_id, ElementType.Dynamic));
            // The matrix translation (300, -200) is scaled per axis by the canvas scales; with
            // both scales at 1 the position would be (300, -200, 0).
            Assert.Equal(new Vector3(300 * ConstValues.CanvasScaleWidth, -200 * ConstValues.CanvasScaleHeight, 0), made.localPosition);
        }

        /// <summary>R1: in review a mirrored group turns its text box's and image's text back, and a group saved without a group matrix (old format) is built around its members, which keep their places.</summary>
        [Fact]
        public void R1_MirroredGroupTextReadsRightAndOldFormatGroupIsBuilt()
        {
            JsonObject box = TextBox(Asset("img/white.png"), "镜子"), image = Image(Asset("img/red.png"), -300, 0);
            JsonObject left = Image(Asset("img/blue.png"), 400, 0), right = Image(Asset("img/yellow.png"), 600, -200);
            (box["group_id"], image["group_id"], left["group_id"], right["group_id"]) = (7, 7, 8, 8);
            (box["matrix"], image["matrix"]) = ("1,0,0,1,0,300GM-1,0,0,1,200,0", "1,0,0,1,-300,0GW0.3H0.4L1");
            JsonObject page = Page(Asset("img/green.png"), Asset("img/green.png"), box, image, left, right);
            Review(Deck(page), page);

            var text = (LReviewTextboxGameObject)Current.GetElementById((int)box["element_id"], ElementType.TextBox);
            var picture = (LReviewImageGameObject)Current.GetElementById((int)image["element_id"], ElementType.Image);
            // A negative world x scale on both elements shows the group is mirrored, while the
            // positive scale on their text below shows the text was turned back.
            Assert.True(text.element_rectTransform.lossyScale.x < 0 && picture.element_rectTransform.lossyScale.x < 0);
            Assert.True(text.inputField.m_TextComponent.transform.lossyScale.x > 0 && picture.ImageText.transform.lossyScale.x > 0);

            Transform elements = Current.page_element_transform;
            LElementGamObject[] members = { Current.GetElementById((int)left["element_id"], ElementType.Image), Current.GetElementById((int)right["element_id"], ElementType.Image) };
            // The old-format members must sit under a new group transform, which itself is a
            // direct child of the element container.
            Transform group = members[0].element_rectTransform.parent;
            Assert.NotSame(elements, group);
            Assert.Same(elements, group.parent);
            Assert.Same(group, members[1].element_rectTransform.parent);
            // World positions are compared within 0.01 against the saved coordinates converted
            // through the element container, so adding the group must not move the members.
            Assert.True(Vector3.Distance(elements.TransformPoint(new Vector3(400 * ConstValues.CanvasScaleWidth, 0)), members[0].element_rectTransform.position) < 0.01f);
            Assert.True(Vector3.Distance(elements.TransformPoint(new Vector3(600 * ConstValues.CanvasScaleWidth, -200 * ConstValues.CanvasScaleHeight)), members[1].element_rectTransform.position) < 0.01f);
        }
    }
}
