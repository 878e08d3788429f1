/*
 * Drives the page effects and the colour filter through the editor's own menu components against
 * the backend. Each test builds the menu's scene objects in code, sets private fields with Set
 * while the objects are inactive, and then activates them. Results are read back through
 * EffectServices, CoursewareManager, SpecialEffectCameraMange and FilterCamera. The constructor
 * creates an empty courseware so the menus have a current page to record into, and Dispose clears
 * it along with the page object. Loading of effects and pictures is asynchronous, so checks wait
 * with RunUntil first.
 */
using System.Collections.Generic;
using System.Linq;
using BELREDOR.Courseware;
using BELREDOR.PB;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static PictureBooks.Tests.AssetScreenTests;

namespace PictureBooks.Tests
{
    /// <summary>The page's effects (B8) and colour filter (B9), through the editor's menus.</summary>
    public class EffectTests : ServiceTest
    {
        public EffectTests()
        {
            UseBackend();
            // A fresh process has no effect on, and an open book's page to keep them in.
            EffectServices.activeEffectID = -1;
            NoBookRecovery();
            // CreateCourseware(0, null) gives the menus a current page, whose effect and filter
            // records are read back through CurrentPageEffect and CurrentPM.
            CoursewareManager.CreateCourseware(0, null);
        }

        public override void Dispose()
        {
            // Clearing the courseware and the current page object undoes both the constructor's
            // page and the filter test's page, so no later test sees them.
            CoursewareManager.ClearData();
            LPageManage.Instance.current_pageObject = null;
            base.Dispose();
        }

        /// <summary>
        /// Adds RightToolsMenu while the object is inactive and sets selectBg before activating it,
        /// so Awake and OnEnable, which Unity holds back until activation, find selectBg already
        /// set.
        /// </summary>
        private static RightToolsMenu RightTools(Transform parent)
        {
            RectTransform rect = Ui("RightTools", parent);
            rect.gameObject.SetActive(false);
            RightToolsMenu tools = rect.gameObject.AddComponent<RightToolsMenu>();
            Set(tools, "selectBg", Ui("SelectBg", rect));
            rect.gameObject.SetActive(true);
            return tools;
        }

        /// <summary>
        /// Builds the effects menu as the scene holds it: a canvas with the right tools panel, the
        /// tile registered as the Resources prefab the menu instantiates per effect, and the menu
        /// with its scroll content and its button's label. The menu object is left inactive here.
        /// </summary>
        private static EffectsMenu BuildEffectsMenu()
        {
            RectTransform canvas = Ui("Canvas", null, typeof(Canvas));
            RightTools(canvas);
            RectTransform tile = Ui("Effect Item", null, new Vector2(128, 128), typeof(RawImage), typeof(ItemIconTrigger));
            EffectItem item = tile.gameObject.AddComponent<EffectItem>();
            item.image = tile.GetComponent<RawImage>();
            item.effectName = Ui("Name", tile, typeof(Text)).GetComponent<Text>();
            // RightTools matches the panelType given to the menu below, so taps on a tile are
            // taken for this menu's panel.
            tile.GetComponent<ItemIconTrigger>().compatiblePanel = new List<MenuPanelType> { MenuPanelType.RightTools };
            Resources.Provide("Prefabs/Bottom/Effect Item", tile.gameObject);

            RectTransform rect = Ui("Effects", canvas, new Vector2(1600, 200));
            rect.gameObject.SetActive(false);
            EffectsMenu menu = rect.gameObject.AddComponent<EffectsMenu>();
            Set(menu, "panelType", MenuPanelType.RightTools);
            RectTransform scroll = Ui("Scroll Asset", rect, new Vector2(1600, 200), typeof(ScrollRect));
            scroll.GetComponent<ScrollRect>().content = Ui("Content", scroll);
            menu.scrollRect = scroll.GetComponent<ScrollRect>();
            menu.showText = Ui("Text", Ui("Effects button", canvas), typeof(Text)).GetComponent<Text>();
            return menu;
        }

        /// <summary>
        /// GetComponentsInChildren without true skips inactive objects, so only tiles that are
        /// shown are counted.
        /// </summary>
        private static EffectItem[] Items(EffectsMenu menu) => menu.GetComponentsInChildren<EffectItem>();

        /// <summary>
        /// Clicks a tile as the event system would, through its ItemIconTrigger, with an event that
        /// has no event system.
        /// </summary>
        private static void Tap(EffectItem item) => item.GetComponent<ItemIconTrigger>().OnPointerClick(new PointerEventData(null));

        /// <summary>
        /// The first child of the scene's ParticleEffect whose name starts with name; the ?. chain
        /// returns null while no ParticleEffect exists yet, so RunUntil can poll it before the
        /// bundle has loaded.
        /// </summary>
        private static GameObject Particle(string name) => Object.FindObjectOfType<ParticleEffect>()?.transform.Cast<Transform>().FirstOrDefault(t => t.name.StartsWith(name))?.gameObject;

        private static AudioSource EffectSound => SoundManager.Instance.GetAudioSource(SoundType.Effect);

        /// <summary>
        /// B8: the effects menu lists the effects; a tap turns one on (a particle effect comes from
        /// its bundle and plays its sound, a lens effect sets the camera) and marks it, another tap
        /// turns it off, and a new one replaces the one on; the page keeps the effect that is on.
        /// </summary>
        [Fact]
        public void B8_EffectsMenuTurnsEffectsOnAndOff()
        {
            // Sound on, so a particle effect starts its sound when turned on.
            SystemServices.SoundIsOpen = true;
            EffectsMenu menu = BuildEffectsMenu();
            menu.OpenMenu();
            // Waits for all four tiles and for each picture, which arrive asynchronously.
            RunUntil(() => Items(menu).Length == 4 && Items(menu).All(i => i.image.texture != null));
            Assert.Equal(new[] { "雪花", "星光", "黑白", "旧照片" }, Items(menu).Select(i => i.effectName.text));
            Assert.Equal(Color.white, menu.showText.color);

            // Index 1 is a particle effect and index 2 a lens effect, as the checks below show.
            EffectItem stars = Items(menu)[1], grey = Items(menu)[2];
            Tap(stars);
            RunUntil(() => Particle("星光") != null, 3);
            RunUntil(() => EffectSound.isPlaying, 3);
            Assert.True(Particle("星光").activeSelf);
            // The third argument compares the clip length to three decimal places.
            Assert.Equal(0.25f, EffectSound.clip.length, 3);
            // A tile that is on is marked by hasActived and by its picture faded to alpha 0.2.
            Assert.Equal((true, 0.2f), (stars.hasActived, stars.image.color.a));
            // The page keeps the effect as its id in text: the second tile is stored as "2", the
            // third as "3".
            Assert.Equal("2", CoursewareManager.CurrentPageEffect);

            // Another effect replaces the one on: the particles and their sound stop, the lens
            // takes effect 1 and the first tile's picture goes back to alpha 1.
            Tap(grey);
            Assert.False(Particle("星光").activeSelf);
            Assert.False(EffectSound.isPlaying);
            Assert.Equal(1, SpecialEffectCameraMange.Instance.LensType);
            Assert.Equal((false, 1f, true), (stars.hasActived, stars.image.color.a, grey.hasActived));
            Assert.Equal("3", CoursewareManager.CurrentPageEffect);

            // Tapping the effect that is on turns it off: no lens (-1), an empty page record and
            // no active id.
            Tap(grey);
            Assert.Equal(-1, SpecialEffectCameraMange.Instance.LensType);
            Assert.Equal((false, "", -1), (grey.hasActived, CoursewareManager.CurrentPageEffect, EffectServices.activeEffectID));

            // With sound off the particles still come on but nothing plays; ten frames give the
            // sound time to start had it been going to.
            SystemServices.SoundIsOpen = false;
            Tap(stars);
            EngineLoop.RunFrames(10);
            Assert.True(Particle("星光").activeSelf);
            Assert.False(EffectSound.isPlaying);
        }

        /// <summary>B8: a page that keeps two effects turns both on, and closing the page's effects, or all, turns both off.</summary>
        [Fact]
        public void B8_PageWithTwoEffectsClosesBoth()
        {
            SystemServices.SoundIsOpen = false;
            // Call turns InitializeEffect's callback into a return value; code 0 is success.
            Assert.Equal(0, Call<int>(cb => EffectServices.InitializeEffect((code, msg) => cb(code))));
            // A page's effects are ids joined by '|': here particle effect 2 and lens effect 3
            // together.
            EffectServices.SetEffect("2|3");
            RunUntil(() => Particle("星光") != null);
            Assert.Equal((true, 1), (Particle("星光").activeSelf, SpecialEffectCameraMange.Instance.LensType));
            Assert.Equal("2|3", CoursewareManager.CurrentPageEffect);
            // Closing with the page's own list turns off each effect in it.
            EffectServices.CloseEffect(CoursewareManager.CurrentPageEffect, false);
            Assert.Equal((false, -1), (Particle("星光").activeSelf, SpecialEffectCameraMange.Instance.LensType));

            // The order of the ids does not matter.
            EffectServices.SetEffect("3|2");
            Assert.True(Particle("星光").activeSelf);
            // Without arguments CloseEffect turns off every effect that is on.
            EffectServices.CloseEffect();
            Assert.Equal((false, -1), (Particle("星光").activeSelf, SpecialEffectCameraMange.Instance.LensType));
        }


        /// <summary>
        /// B9: the filter menu previews the page through each filter; choosing one puts its own copy
        /// on the filter camera with the strength slider at its value, the slider sets the strength,
        /// and the page keeps the filter; a filter without strength hides the slider, and one without
        /// a material takes the filter off.
        /// </summary>
        [Fact]
        public void B9_FilterMenuSetsThePageFilterAndItsStrength()
        {
            RectTransform canvas = Ui("Canvas", null, typeof(Canvas));
            RightTools(canvas);
            // The page's picture, which each filter preview is expected to show.
            var pageTexture = new Texture2D(4, 4);
            RawImage pageImage = Ui("Page", canvas, typeof(RawImage)).GetComponent<RawImage>();
            pageImage.texture = pageTexture;
            // The page object the filter menu reads the page picture from.
            LPageManage.Instance.current_pageObject = new LPageGameObject(canvas) { page_rawImage = pageImage };
            FilterCamera camera = new GameObject("Filter Camera", typeof(Camera)).AddComponent<FilterCamera>();
            // A _Value of 0.5 is the strength the slider should start at for this filter.
            var warm = new Material(Shader.Find("BELREDOR/Filter/Warm"));
            warm.SetFloat("_Value", 0.5f);

            // Template for each filter toggle: a rounded picture, a child named backgroud that is
            // found again at the end, and a name label.
            RectTransform preview = Ui("Filter", null, typeof(FilletImage), typeof(Toggle));
            Ui("backgroud", preview, typeof(FilletImage));
            Ui("Name", preview, typeof(Text));
            RectTransform sliderRect = Ui("Slider", canvas, typeof(Slider));
            // The slider's BottomSlider is wired while inactive, for the same reason as
            // RightTools.
            sliderRect.gameObject.SetActive(false);
            Slider slider = sliderRect.GetComponent<Slider>();
            Set(sliderRect.gameObject.AddComponent<BottomSlider>(), "slider", slider);
            sliderRect.gameObject.SetActive(true);
            RectTransform rect = Ui("FilterMenu", canvas);
            rect.gameObject.SetActive(false);
            FilterMenu menu = rect.gameObject.AddComponent<FilterMenu>();
            // Three filters: a default shader, the warm shader with a strength, and one with no
            // material.
            menu.FilterModelList = new List<FilterModel>
            {
                new FilterModel { Name = "原图", MmMaterial = new Material(Shader.Find("BELREDOR/UI/Default")) },
                new FilterModel { Name = "暖色", MmMaterial = warm },
                new FilterModel { Name = "无" },
            };
            RectTransform filters = Ui("Filters", rect, typeof(ToggleGroup));
            Set(menu, "showText", Ui("Text", Ui("Filter button", canvas), typeof(Text)).GetComponent<Text>());
            Set(menu, "FilterPrefable", Template(preview));
            Set(menu, "FilterPrefableParent", filters);
            Set(menu, "filterCamera", camera);
            Set(menu, "filterToggleGroup", filters.GetComponent<ToggleGroup>());
            Set(menu, "bottomSlider", sliderRect.GetComponent<BottomSlider>());
            // Activated only once every private field is set.
            rect.gameObject.SetActive(true);

            menu.OpenMenu();
            Toggle[] toggles = filters.GetComponentsInChildren<Toggle>();
            Assert.Equal(new[] { "原图", "暖色", "无" }, toggles.Select(t => t.GetComponentInChildren<Text>().text));
            // Each preview shows the current page picture.
            Assert.All(toggles, t => Assert.Same(pageTexture, t.GetComponent<FilletImage>().texture));

            toggles[1].isOn = true;
            Material chosen = camera.materal;
            // The camera gets the material of the chosen tile, which is a copy and not warm
            // itself, so warm keeps 0.5 when the slider moves.
            Assert.Same(toggles[1].GetComponent<FilletImage>().material, chosen);
            Assert.NotSame(warm, chosen);
            Assert.Equal((0.5f, true), (slider.value, sliderRect.gameObject.activeSelf));
            slider.value = 0.8f;
            // Moving the slider to 0.8 sets the camera's strength only.
            Assert.Equal((0.8f, 0.5f), (camera.GetFilerValue(), warm.GetFloat("_Value")));
            Assert.True(CoursewareManager.IsAlter);
            // The page stores the filter as shader name, colon, strength:
            // BELREDOR/Filter/Warm:0.8, and the courseware is marked as changed.
            Assert.Equal("BELREDOR/Filter/Warm:0.8", CoursewareManager.CurrentPM.filter);
            // GetMaterial finds a filter by shader name and returns the list's own material, not
            // the copy.
            Assert.Same(warm, menu.GetMaterial("BELREDOR/Filter/Warm"));

            // The default shader has no strength: the camera reports -1, the slider hides, and the
            // toggle group turns the warm toggle off.
            toggles[0].isOn = true;
            Assert.Equal(-1f, camera.GetFilerValue());
            Assert.False(sliderRect.gameObject.activeSelf);
            Assert.False(toggles[1].isOn);
            // A filter without material clears the camera's material and the page's filter record.
            toggles[2].isOn = true;
            Assert.Null(camera.materal);
            Assert.Null(CoursewareManager.CurrentPM.filter);

            // Reopening after the page picture changed keeps the three toggles rather than adding
            // more, points each preview at the new picture, and leaves each backgroud child
            // disabled.
            menu.CloseMenu();
            var newPage = new Texture2D(4, 4);
            pageImage.texture = newPage;
            menu.OpenMenu();
            Assert.Equal(3, filters.childCount);
            Assert.All(toggles, t => Assert.Same(newPage, t.GetComponent<FilletImage>().texture));
            Assert.All(toggles, t => Assert.False(t.transform.Find("backgroud").GetComponent<FilletImage>().enabled));
        }
    }
}
