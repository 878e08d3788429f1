using System;
using System.Linq;
using System.Text.Json.Nodes;
using BELREDOR.Courseware;
using BELREDOR.Dialogue;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using BELREDOR.Utils;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace PictureBooks.Tests
{
    /// <summary>
    /// Base of the editor tests: the app started as the player does, the pool's and the editor's
    /// prefabs built in code, the Main scene's objects built when the app loads that scene, and a
    /// book opened for a fresh user from a copy of a seed deck.
    /// </summary>
    public abstract class EditorTest : ServiceTest
    {
        protected const string SeedDeck = "2024seeddeck0001";
        protected UserBaseModel User;
        protected TopMenus Top;

        protected static LPageGameObject Page => LPageManage.Instance.current_pageObject;
        protected static LThumManage Thums => LThumManage.Instance;

        protected EditorTest()
        {
            UseBackend();
            ProvidePrefabs();
            SceneManager.sceneLoaded += OnSceneLoaded;
            Player.Program.Start();
            RunUntil(() => OssServices.ObjectUrl("") != null);
            User = SignIn();
        }

        public override void Dispose()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            // The figure bundles a test filled are not kept for the next test.
            SetStatic(typeof(ABServices), "abDic", null);
            base.Dispose();
        }


        protected static GameObject Prefab(string path, GameObject go)
        {
            Resources.Provide(path, go);
            return go;
        }

        /// <summary>The prefabs of the object pool, the page thumbnail and the dialogs the editor opens.</summary>
        private static void ProvidePrefabs()
        {
            GameObject page = Ui("PageItem", null, typeof(RawImage)).gameObject;
            Ui("Element", page.transform);
            Ui("EduGuide", page.transform);
            Ui("Draw", page.transform);

            GameObject image = Ui("ImageElement", null, typeof(RawImage), typeof(AInterImage), typeof(AssetItemTrigger)).gameObject;
            image.GetComponent<AInterImage>().MText = Ui<Text>(image.transform, "Text");
            image.GetComponent<AssetItemTrigger>().interBase = image.GetComponent<AInterImage>();

            GameObject textbox = Ui("TextBoxElement", null, typeof(RawImage), typeof(LInputField), typeof(AinterTextBox), typeof(AssetItemTrigger)).gameObject;
            LInputField input = textbox.GetComponent<LInputField>();
            input.textViewport = Ui("Text Area", textbox.transform);
            input.m_TextComponent = Ui<Text>(input.textViewport, "Text");
            textbox.GetComponent<AssetItemTrigger>().InterType = AssetType.InterTextbox;
            textbox.GetComponent<AssetItemTrigger>().interBase = textbox.GetComponent<AinterTextBox>();

            GameObject guide = Ui("EduGuide", null, typeof(RawImage)).gameObject;
            Ui<InputField>(guide.transform, "Input").textComponent = Ui<Text>(guide.transform, "Text");
            Ui<Text>(guide.transform, "Index");

            GameObject guideItem = Ui("EduGuideBtn", null, typeof(RawImage), typeof(YGuideItem)).gameObject;
            YGuideItem item = guideItem.GetComponent<YGuideItem>();
            item.indexText = Ui<Text>(guideItem.transform, "Index");
            item.guideText = Ui<Text>(guideItem.transform, "Guide");
            Set(item, "indexImge", Ui<RawImage>(guideItem.transform, "IndexImage"));
            Set(item, "deleteImg", Ui("Delete", guideItem.transform).transform);

            LGameObjectData data = Resources.Load<LGameObjectData>("Page/GameObjectData");
            foreach ((ObjectType type, GameObject go) in new[]
            {
                (ObjectType.PageItem, page), (ObjectType.ImageElement, image), (ObjectType.TextBoxElement, textbox),
                (ObjectType.Group, Ui("Group", null, typeof(RawImage), typeof(AinterGroup)).gameObject), (ObjectType.Icon, Ui("Icon", null, typeof(RawImage)).gameObject),
                (ObjectType.Frame, Ui("Frame", null, typeof(RawImage)).gameObject), (ObjectType.EduGuide, guide), (ObjectType.EduGuideBtn, guideItem),
            })
            {
                data.prefabList.First(x => x.prefabType == type).prefab = Prefab("Test/" + type, go);
            }

            GameObject thum = Ui("page_icon_item", null, typeof(FilletImage)).gameObject;
            Ui("RawImage", thum.transform, typeof(RawImage));
            Ui("Music", thum.transform, typeof(RawImage));
            Prefab("Prefabs/Left/page_icon_item", thum);
            GameObject topIcon = Ui("top_page_icon", null, typeof(FilletImage)).gameObject;
            Ui("Text", topIcon.transform, typeof(Text));
            Prefab("Prefabs/Top/top_page_icon", topIcon);

            Dialog<MaskDialogue>("MaskDialogue");
            LoadingScene loading = Dialog<LoadingScene>("LoadingScene");
            Set(loading, "longIng", Ui("Loading", loading.transform).gameObject);
            SaveDialogue save = Dialog<SaveDialogue>("Save");
            save.effectGo = Ui("Effect", save.transform).gameObject;
            save.effectRT = (RectTransform)save.effectGo.transform;
            save.successfulGo = Ui("Successful", save.transform).gameObject;
            save.failureGo = Ui("Failure", save.transform).gameObject;
            save.stateText = Ui<Text>(save.transform, "State");
            Dialog<QuiteDialogue>("Quite");
            ShowErrorDialogue error = Dialog<ShowErrorDialogue>("ShowError");
            Set(error, "title", Ui<Text>(error.transform, "Title"));
            Set(error, "btnText", Ui<Text>(error.transform, "Button"));
            SelectedTypeDialogue kind = Dialog<SelectedTypeDialogue>("SelectedType");
            kind.flagRT = Ui("Flag", kind.transform);
            Dialog<Loading>("Loading");
        }

        /// <summary>A dialog prefab, hidden until it is shown.</summary>
        private static T Dialog<T>(string name) where T : Dialogue
        {
            GameObject go = Ui(name, null, typeof(T)).gameObject;
            go.SetActive(false);
            return Prefab("Prefabs/Dialogues/" + name, go).GetComponent<T>();
        }

        /// <summary>The objects of the Main scene that the editor's code finds or was wired to.</summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name != EnumSceneType.Main.ToString())
            {
                return;
            }
            GameObject canvas = Ui("Canvas", null, typeof(Canvas), typeof(GraphicRaycaster)).gameObject;
            var works = Ui("Works", Ui("Work Canvas", canvas.transform).transform, typeof(LpageCtrl));
            works.sizeDelta = new Vector2(2048, 1152);
            RectTransform pages = Ui("Pages", works);
            pages.anchorMin = Vector2.zero;
            pages.anchorMax = Vector2.one;

            GameObject left = Ui("Left", null, typeof(Canvas)).gameObject;
            ScrollRect scroll = Ui<ScrollRect>(Ui("Background", left.transform).transform, "Scroll Pages");
            scroll.content = Ui("Content", scroll.transform);
            LeftPageLayoutMenu strip = left.AddComponent<LeftPageLayoutMenu>();
            Set(strip, "content", scroll.content);
            Set(strip, "scrollRect", scroll);
            Set(left.AddComponent<LeftPageMenu>(), "addBtn", Ui<Button>(left.transform, "Add"));

            var camera = new GameObject("Render Camera", typeof(Camera), typeof(RenderCanvas), typeof(FilterCamera));
            camera.GetComponent<Camera>().targetTexture = new RenderTexture(Screen.width, Screen.height, 24);

            GameObject ticker = Ui("LScroll", canvas.transform).gameObject;
            ticker.SetActive(false);
            LScroll lScroll = ticker.AddComponent<LScroll>();
            lScroll.m_Content = Ui("Content", ticker.transform);
            lScroll.lScrollInput = lScroll.m_Content.gameObject.AddComponent<LScrollInput>();
            lScroll.lScrollInput.textComponent = Ui<Text>(lScroll.m_Content, "Text");
            ticker.SetActive(true);

            Top = Ui<TopMenus>(canvas.transform, "Top");
            Set(Top, "unDo", Ui<Button>(Top.transform, "Undo"));
            Set(Top, "reDo", Ui<Button>(Top.transform, "Redo"));
            Ui<Bottom>(canvas.transform, "Bottom");
            Ui<PageCopyOrDeleMenu>(canvas.transform, "Page Menu");
            // The asset bar, which each page opened fills with the chosen theme's tiles.
            GameObject assets = Ui("Assets", canvas.transform).gameObject;
            assets.SetActive(false);
            Set(assets.AddComponent<AssetsMenu>(), "assetItemPrefab", Prefab("Test/AssetItem", Ui("AssetItem", null, typeof(RawImage), typeof(AssetItem)).gameObject));
            assets.SetActive(true);
        }

        /// <summary>Opens a book for editing, as the home screen does, and waits until it is rebuilt.</summary>
        protected void Open(Action open)
        {
            CoursewareManager.IsCreateOrOpeningCM = true;
            open();
            RunUntil(() => !CoursewareManager.IsCreateOrOpeningCM, 20f);
            Assert.NotNull(CoursewareManager.CurrentCM);
        }

        /// <summary>The user's own copy of the seed deck, opened at its first page.</summary>
        protected void OpenCopy()
        {
            Open(() => CoursewareManager.OpenTemplate(SeedDeck, 0, User.user_id));
            RunUntil(() => Page.GetElementCount() == 3);
        }

        /// <summary>
        /// A figure's bundle holds a prefab made in the engine's editor, which the bundle stand-in
        /// does not carry: the bundle is loaded through the app and the figure prefab put in it.
        /// </summary>
        protected static void FigureBundle(int taskId)
        {
            AssetBundle bundle = Ok<AssetBundle>((ok, err) => ABServices.LoadBynamicAB(taskId, ok, err));
            GameObject figure = Ui("Figure", null, typeof(SkeletonGraphic), typeof(AInterBynamic)).gameObject;
            Ui("FollowUI", figure.transform, typeof(RawImage), typeof(AssetItemTrigger));
            figure.GetComponent<AInterBynamic>().MText = Ui<Text>(figure.transform, "Text");
            Set(bundle, "m_Asset", Prefab("Test/Figure" + taskId, figure));
        }

        /// <summary>Drops the figure 小鸟 (task 502) in the middle of the open page, after its three elements, and returns it.</summary>
        protected static LEDynamicGameObject AddBird()
        {
            FigureBundle(502);
            LElementManage.Instance.AddElement(new CategoryAssetModel { name = "小鸟", category_id = 115, asset_type = 2, task_id = 502, scale = "1" }, new Vector3(Screen.width / 2, Screen.height / 2), null);
            RunUntil(() => Page.GetElementCount() == 4);
            return Element<LEDynamicGameObject>();
        }

        /// <summary>The first pixel of a seeded image of the backend's assets, and of a texture.</summary>
        protected static Color32 Pixel(string assetKey)
        {
            var texture = new Texture2D(2, 2);
            lock (Backend.Store)
            {
                texture.LoadImage(Backend.Store.GetObject("assets", assetKey));
            }
            return texture.GetPixel(0, 0);
        }

        protected static (Vector3, Vector3, Vector3) Pose(LElementGamObject element)
        {
            RectTransform rect = element.element_rectTransform;
            return (rect.localPosition, rect.localEulerAngles, rect.localScale);
        }

        /// <summary>The page as the backend stores it; null when it has none.</summary>
        protected static JsonObject StoredPage(string pageId)
        {
            lock (Backend.Store)
            {
                return Backend.Store.Pages.TryGetValue(pageId, out JsonObject page) ? (JsonObject)page.DeepClone() : null;
            }
        }

        /// <summary>The pages of the thumbnail strip, in its order.</summary>
        protected static string[] Strip() => Thums.ParentTranform.Cast<Transform>().Select(t => Thums.GetThumGameObject(t.gameObject)?.page_id).Where(x => x != null).ToArray();

        protected static int DecksOf(int userId)
        {
            lock (Backend.Store)
            {
                return Backend.Store.Coursewares.Count(c => (int)c["user_id"] == userId);
            }
        }

        /// <summary>The message of the error dialog while it shows, else null.</summary>
        protected static string ErrorShown()
        {
            Dialogue error = DialogueManager.Instance.GetDialogue(EnumDialogue.ShowError);
            return error.gameObject.activeSelf ? error.transform.Find("Title").GetComponent<Text>().text : null;
        }

        /// <summary>The elements lying on the current page, lowest layer first.</summary>
        protected static LElementGamObject[] Elements()
        {
            Transform parent = Page.page_element_transform;
            return Enumerable.Range(0, parent.childCount).Select(i => parent.GetChild(i).GetComponentInChildren<AInterBase>())
                .Where(x => x != null).Select(x => Page.GetLElementGamObjectByAinterBase(x.MInterType, x)).Where(x => x != null)
                .OrderBy(x => x.element_layer).ToArray();
        }

        protected static T Element<T>(int index = 0) where T : LElementGamObject => Elements().OfType<T>().ElementAt(index);

        protected static AInterBase Inter(LElementGamObject element) => element.element_gameObect.GetComponentInChildren<AInterBase>();
    }
}
