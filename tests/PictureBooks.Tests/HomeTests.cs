/*
 * Checks the home screen's UI parts: the banner strip, the content panel that rises over it, and
 * the cover picker. UI objects are built with Ui, and RunUntil pumps frames until a condition
 * holds. Each scene takes its banners, pages and covers from the test backend.
 */
using System.Collections.Generic;
using System.Linq;
using BELREDOR.Net.Json;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using BELREDOR.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace PictureBooks.Tests
{
    public class HomeTests : AppTest
    {
        /// <summary>
        /// The delta's y copies the position's y, so Pointer(400, 12) also carries an upward delta
        /// of 12, while the banner drags differ only in x.
        /// </summary>
        private static PointerEventData Pointer(float x, float y) => new PointerEventData(null) { position = new Vector2(x, y), delta = new Vector2(0, y) };

        /// <summary>Builds the banner strip, 600 by 200, under a canvas named "Canvas" and waits for the banners' pictures.</summary>
        private static RHomeADControl BannerStrip(out Transform canvas)
        {
            // Strip and canvas are built empty here; the three banners come from the backend once
            // the control starts.
            canvas = Ui("Canvas", null, typeof(Canvas));
            var template = Ui("banner", null, typeof(RawImage), typeof(RADTrigger));
            RectTransform strip = Ui("ads", canvas);
            strip.sizeDelta = new Vector2(600, 200);
            // AddComponent on an inactive object holds back Awake until activation, so
            // bannerPrefab is set before the control first runs.
            strip.gameObject.SetActive(false);
            var control = strip.gameObject.AddComponent<RHomeADControl>();
            control.bannerPrefab = template.GetComponent<RADTrigger>();
            strip.gameObject.SetActive(true);
            // Waits for three banners from the backend and for every banner's picture to load.
            RunUntil(() => strip.childCount == 3 && strip.Cast<Transform>().All(b => b.GetComponent<RawImage>().texture != null));
            return control;
        }

        /// <summary>
        /// Rounding keeps float drift from breaking exact position comparisons.
        /// </summary>
        private static float[] Xs(RHomeADControl control) =>
            control.transform.Cast<RectTransform>().Select(b => Mathf.Round(b.anchoredPosition.x)).ToArray();

        [Fact]
        public void H5_BannersSlideRoundAndOpenTheirLink()
        {
            UseBackend();
            RHomeADControl control = BannerStrip(out _);
            // The static banner height takes the strip's height of 200.
            Assert.Equal(200f, RHomeADControl.height);
            // Banners sit side by side one strip width apart: 0, 600, 1200.
            Assert.Equal(new[] { 0f, 600f, 1200f }, Xs(control));

            RADTrigger first = control.transform.GetChild(0).GetComponent<RADTrigger>();
            // A drag from x 900 to 700 is leftward by 200, which moves the strip on one banner,
            // from 0 to -600 for the first.
            first.OnBeginDrag(Pointer(900, 700));
            first.OnEndDrag(Pointer(700, 700));
            Assert.True(control.IsMove);
            RunUntil(() => !control.IsMove);
            Assert.Equal(new[] { -600f, 0f, 600f }, Xs(control));
            // Two rightward drags from the second banner leave the third banner at 0, so the strip
            // goes round past the first banner instead of stopping there.
            for (int i = 0; i < 2; i++)
            {
                first.OnBeginDrag(Pointer(700, 700));
                first.OnEndDrag(Pointer(900, 700));
                RunUntil(() => !control.IsMove);
            }
            Assert.Equal(new[] { -1200f, -600f, 0f }, Xs(control));

            // Clicking the second banner opens its link, recorded by Opened.
            Assert.Equal(new[] { "每日推荐" }, Opened(() => control.transform.GetChild(1).GetComponent<RADTrigger>().OnPointerClick(Pointer(300, 700))));
        }

        [Fact]
        public void H5_ContentRisesOverTheBannersAndTheListMenuLowersIt()
        {
            UseBackend();
            BannerStrip(out Transform canvas);
            RectTransform menu = Ui("menu", canvas, typeof(RHomeListMenu));
            RectTransform scroll = Ui("scroll", menu, typeof(ScrollRect));
            scroll.sizeDelta = new Vector2(800, 600);
            RectTransform content = Ui("content", canvas);
            RectTransform space = Ui("space", scroll);
            // As with the strip, the trigger's fields are filled while its object is inactive,
            // before Awake runs.
            space.gameObject.SetActive(false);
            var trigger = space.gameObject.AddComponent<HomeContentTrigger>();
            trigger.content = content;
            trigger.mask = Ui("mask", canvas, typeof(RectMask2D)).GetComponent<RectMask2D>();
            trigger.toggleGroup = new[] { Ui("tab", canvas, typeof(Toggle)).GetComponent<Toggle>() };
            space.gameObject.SetActive(true);
            EngineLoop.RunFrame();
            // The resting content height and the scroll's top are kept to compare with after the
            // list menu lowers the content.
            float low = content.position.y, top = scroll.localPosition.y;

            // A second swipe while the content is still rising does not raise it again.
            for (int i = 0; i < 2; i++)
            {
                trigger.OnBeginDrag(Pointer(400, 12));
                trigger.OnEndDrag(Pointer(400, 12));
            }
            // The tab toggle goes non-interactable when the rise finishes.
            RunUntil(() => !trigger.toggleGroup[0].interactable);
            // The content rises by the banner height, 200, and the mask is switched off while it
            // is up.
            Assert.Equal(low + 200f, content.position.y, 2);
            Assert.False(trigger.mask.enabled);

            // LittleClick lowers the content again; the toggle turning interactable marks the end.
            menu.GetComponent<RHomeListMenu>().LittleClick();
            RunUntil(() => trigger.toggleGroup[0].interactable);
            Assert.Equal(low, content.position.y, 2);
            Assert.Equal(top, scroll.localPosition.y, 2);
            Assert.True(trigger.mask.enabled);
        }

        [Fact]
        public void H4_PickedCoverIsSavedAndPutOnTheBook()
        {
            UseBackend();
            // Opens the first seeded courseware and fetches still (type 1) and animated (type 2)
            // covers in parallel; int.MinValue marks a browse that has not answered yet.
            string cmId = Backend.Store.Coursewares[0]["courseware_id"].GetValue<string>();
            int code = int.MinValue;
            HomeServices.BrowseCourseware(cmId, (c, msg) => code = c);
            List<CoverModel> stills = null, animated = null;
            HomeServices.GetCover(1, list => stills = list, error => { });
            HomeServices.GetCover(2, list => animated = list, error => { });
            RunUntil(() => code != int.MinValue && stills != null && animated != null);
            Assert.Equal(0, code);

            RectTransform book = Ui("book", null);
            // Both cover images are assigned before activation so HomeCoverContent finds them when
            // it starts.
            book.gameObject.SetActive(false);
            var covers = book.gameObject.AddComponent<HomeCoverContent>();
            covers.cover = Ui("cover", book, typeof(RawImage), typeof(UniGifImage)).GetComponent<UniGifImage>();
            covers.coverChange = Ui("coverChange", book, typeof(RawImage), typeof(UniGifImage)).GetComponent<UniGifImage>();

            var still = Ui("still", null, typeof(RawImage), typeof(RCoverItemTrigger)).GetComponent<RCoverItemTrigger>();
            // Uses the second still cover.
            still.Intialize(stills[1], covers);
            RunUntil(() => still.GetComponent<RawImage>().texture != null);
            Texture picture = still.GetComponent<RawImage>().texture;
            still.OnPointerClick(Pointer(0, 0));
            // The clicked picture lands in both cover images, the plain cover is then disabled,
            // and the backend's thum_url is the still's url.
            RunUntil(() => covers.cover.GetComponent<RawImage>().texture == picture);
            Assert.Same(picture, covers.coverChange.GetComponent<RawImage>().texture);
            Assert.False(covers.cover.enabled);
            Assert.Equal(stills[1].cover_url, Backend.Store.FindCourseware(cmId)["thum_url"].GetValue<string>());

            var gif = Ui("gif", null, typeof(RawImage), typeof(UniGifImage), typeof(RCoverItemTrigger)).GetComponent<RCoverItemTrigger>();
            gif.Intialize(animated[0], covers);
            gif.OnPointerClick(Pointer(0, 0));
            // After the animated cover is picked both images are enabled, and the backend stores
            // its url with cover_type 2.
            RunUntil(() => covers.cover.enabled && covers.coverChange.enabled);
            Assert.Equal(animated[0].cover_url, Backend.Store.FindCourseware(cmId)["thum_url"].GetValue<string>());
            Assert.Equal(2, Backend.Store.FindCourseware(cmId)["cover_type"].GetValue<int>());
        }
    }
}
