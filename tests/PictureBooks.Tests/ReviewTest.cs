using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using BELREDOR.Courseware;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.PB;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PictureBooks.Tests
{
    /// <summary>
    /// The review screen as its scene and prefabs would give it. The pool's page, image, text-box
    /// and group prefabs, the thumbnail and the mask dialog are built in code; loading PBReview
    /// builds what that scene holds: the pages under PBReview/Canvas/Work Canvas/Works/Pages, the
    /// thumbnail strip, the note bar, the filter camera and an EventSystem. Decks go on the
    /// backend stand-in; a figure's bundle gets a figure prefab built in code.
    /// </summary>
    public abstract class ReviewTest : ServiceTest
    {
        internal static readonly Color32 Green = new Color32(40, 180, 70, 255), Blue = new Color32(40, 90, 220, 255), Red = new Color32(220, 40, 40, 255);
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        private static int nextId = new System.Random().Next(100000, 900000) * 100;

        protected RectTransform Pages, Strip;
        protected MScrollText Note;

        protected ReviewTest()
        {
            UseBackend();
            var pool = Resources.Load<LGameObjectData>("Page/GameObjectData").prefabList;
            GameObject page = Ui("Page", null, typeof(RawImage)).gameObject;
            foreach (string part in new[] { "Element", "TempElement", "EduGuide", "Draw" })
            {
                Stretch(Ui(part, page.transform));
            }
            pool.Find(p => p.prefabType == ObjectType.RevievPageItem).prefab = Prefab(page);
            RectTransform image = Ui("Image", null, typeof(RawImage), typeof(AInterImage));
            image.GetComponent<AInterImage>().MText = Ui("Caption", image, typeof(Text)).GetComponent<Text>();
            pool.Find(p => p.prefabType == ObjectType.RevievImageElement).prefab = Prefab(image.gameObject);
            pool.Find(p => p.prefabType == ObjectType.RevievTextBoxElement).prefab = Prefab(TextBoxPrefab());
            pool.Find(p => p.prefabType == ObjectType.RevievGroup).prefab = Prefab(Ui("Group", null, typeof(RawImage), typeof(AinterGroup)).gameObject);
            RectTransform thumb = Ui("Thumb", null, typeof(FilletImage), typeof(TopPageIconTrigger));
            Ui("Number", thumb, typeof(Text));
            Resources.Provide("Prefabs/Top/top_page_icon_review", thumb.gameObject);
            Resources.Provide("Prefabs/Dialogues/MaskDialogue", Ui("Mask", null, typeof(MaskDialogue)).gameObject);
            Resources.Provide("Prefabs/Dialogues/Loading", Ui("Loading", null, typeof(Loading)).gameObject);
            SceneManager.sceneLoaded += BuildScene;
        }

        public override void Dispose()
        {
            SceneManager.sceneLoaded -= BuildScene;
            Singleton<LReviewpageCtrl>.Instance.Clear();
            CoursewareManager.ClearData();
            EngineLoop.RunFrame();
            base.Dispose();
        }

        internal static RectTransform Stretch(RectTransform rect)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            return rect;
        }

        internal static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, Any).GetValue(target);
        }

        private static GameObject Prefab(GameObject go)
        {
            Resources.Provide("Test/" + go.name, go);
            return go;
        }

        private static GameObject TextBoxPrefab()
        {
            LInputField input = Wired<LInputField>(null, i =>
            {
                i.gameObject.AddComponent<RawImage>();
                i.textViewport = Stretch(Ui("Viewport", i.transform));
                i.m_TextComponent = Stretch(Ui("Text", i.textViewport, typeof(Text))).GetComponent<Text>();
                i.gameObject.AddComponent<AinterTextBox>();
            });
            return input.gameObject;
        }

        private void BuildScene(Scene scene, LoadSceneMode mode)
        {
            if (scene.name != EnumSceneType.PBReview.ToString())
            {
                return;
            }
            new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
            new GameObject("FilterCamera", typeof(Camera), typeof(FilterCamera));
            RectTransform canvas = Ui("Canvas", new GameObject("PBReview").transform, typeof(Canvas), typeof(GraphicRaycaster));
            Pages = Stretch(Ui("Pages", Stretch(Ui("Works", Stretch(Ui("Work Canvas", canvas))))));
            Wired<ReviewThum>(canvas, thum =>
            {
                ((RectTransform)thum.transform).sizeDelta = new Vector2(1800, 200);
                ScrollRect scroll = thum.gameObject.AddComponent<ScrollRect>();
                scroll.viewport = Ui("Viewport", thum.transform);
                scroll.content = Strip = Ui("Content", scroll.viewport);
                Set(thum, ("contentRect", Strip), ("scrollRect", scroll));
            });
            Note = NoteBar(canvas, Pages);
        }

        /// <summary>The note bar of a page, with its two text copies.</summary>
        internal static MScrollText NoteBar(RectTransform parent, RectTransform page)
        {
            return Wired<MScrollText>(parent, note =>
            {
                note.text1 = Ui("Text1", note.transform, typeof(Text)).GetComponent<Text>();
                note.text2 = Ui("Text2", note.transform, typeof(Text)).GetComponent<Text>();
                Set(note, "pageRect", page);
            });
        }

        protected static string Asset(string key)
        {
            return Backend.AssetsUrl + "/" + key;
        }

        protected static int NewId()
        {
            return Interlocked.Increment(ref nextId);
        }

        /// <summary>
        /// A page model as the backend keeps it: an image background (theme, -1 for a colour in
        /// color), its thumbnail, note and music, and its elements sorted into their lists.
        /// </summary>
        protected static JsonObject Page(string theme, string icon, params JsonObject[] elements)
        {
            string id = "page" + NewId();
            var page = new JsonObject
            {
                ["page_id"] = id, ["theme_id"] = theme == null ? -1 : 1, ["theme_url"] = theme, ["icon_url"] = icon, ["note"] = "",
                ["sound_id"] = 0, ["is_play"] = 1, ["volume"] = 100, ["effect_ids"] = "", ["filter"] = "",
                ["image_list"] = new JsonArray(), ["textbox_list"] = new JsonArray(), ["line_list"] = new JsonArray(),
                ["dynamic_list"] = new JsonArray(), ["videos"] = new JsonArray(), ["edu_guides"] = new JsonArray()
            };
            foreach (JsonObject e in elements)
            {
                string list = (string)e["list"];
                e.Remove("list");
                e["page_id"] = id;
                ((JsonArray)page[list]).Add(e);
            }
            return page;
        }

        private static JsonObject Element(string list, int x, int y)
        {
            return new JsonObject
            {
                ["list"] = list, ["element_id"] = NewId(), ["group_id"] = -1000, ["layer"] = 1, ["matrix"] = "1,0,0,1," + x + "," + y,
                ["Width"] = 200, ["Height"] = 200, ["scale"] = "1", ["min_scale"] = "0.5", ["max_scale"] = "2", ["transparency"] = 255
            };
        }

        protected static JsonObject Image(string url, int x = 0, int y = 0, string ossId = "0")
        {
            JsonObject e = Element("image_list", x, y);
            e["oss_id"] = ossId;
            e["oss_url"] = url;
            return e;
        }

        protected static JsonObject TextBox(string fillUrl, string text, int transparency = 255)
        {
            JsonObject e = Element("textbox_list", 0, 300);
            e["fill_url"] = fillUrl;
            e["text"] = text;
            e["text_size"] = 36;
            e["shape"] = "12|12|12|12";
            e["transparency"] = transparency;
            return e;
        }

        protected static JsonObject Figure(int task, int x, int y, int soundId = 0, string soundUrl = null)
        {
            JsonObject e = Element("dynamic_list", x, y);
            e["task_id"] = task;
            e["sound_id"] = soundId;
            e["sound_url"] = soundUrl;
            return e;
        }

        /// <summary>Puts a deck of these pages on the backend; gives its id.</summary>
        protected static string Deck(params JsonObject[] pages)
        {
            string id = "deck" + NewId();
            var ids = new JsonArray();
            lock (Backend.Store)
            {
                foreach (JsonObject page in pages)
                {
                    ids.Add((string)page["page_id"]);
                    Backend.Store.Pages[(string)page["page_id"]] = page;
                }
                Backend.Store.Coursewares.Add(new JsonObject { ["courseware_id"] = id, ["courseware_name"] = id, ["user_id"] = NewId(), ["page_ids"] = ids });
            }
            return id;
        }

        /// <summary>
        /// A new animated figure on the backend (task and bundle). Bundles are built by the
        /// engine's editor, so once the app has downloaded it, the bundle gets the figure prefab it
        /// would hold: the skeleton with its caption, and the tap area as first child.
        /// </summary>
        protected static int FigureTask()
        {
            int task = NewId();
            lock (Backend.Store)
            {
                Backend.Store.Categories.Add(new JsonObject { ["category_id"] = task, ["parent_id"] = -1, ["deep"] = 3, ["type"] = "material", ["asset_type"] = 2, ["task_id"] = task });
                Backend.Store.PutObject(global::Backend.Store.AssetsBucket, "dynamics/" + task + ".bundle", Encoding.ASCII.GetBytes("figure"));
            }
            AssetBundle bundle = Ok<AssetBundle>((ok, err) => ABServices.LoadBynamicAB(task, ok, err));
            RectTransform figure = Ui("figure", null, typeof(SkeletonGraphic), typeof(AInterBynamic));
            Ui("Tap", figure, typeof(RawImage)).sizeDelta = new Vector2(200, 200);
            Text caption = Ui("Caption", figure, typeof(Text)).GetComponent<Text>();
            caption.raycastTarget = false;
            figure.GetComponent<AInterBynamic>().MText = caption;
            Set(bundle, "m_Asset", Prefab(figure.gameObject));
            return task;
        }

        /// <summary>Starts the app and opens the deck in review at the page; runs until the mask is down.</summary>
        protected Dialogue Review(string deck, JsonObject page)
        {
            Player.Program.Start();
            // The first frame runs PictureBookManager.Start, which hooks the review up; a reply
            // handed in before it would find no one listening.
            EngineLoop.RunFrame();
            CoursewareManager.ReviewCourseware(deck, (string)page["page_id"]);
            Dialogue mask = null;
            RunUntil(() => OMScenesManager.CurrentScene == EnumSceneType.PBReview && !(mask ??= DialogueManager.Instance.GetDialogue(EnumDialogue.MaskDialogue)).gameObject.activeSelf && Pages.childCount > 0, 15f);
            return mask;
        }

        /// <summary>Presses and releases the mouse on the middle of the rect.</summary>
        protected static void Tap(RectTransform target)
        {
            var corners = new Vector3[4];
            target.GetWorldCorners(corners);
            Input.SetMousePosition((corners[0] + corners[2]) / 2);
            Input.SetMouseButton(0, true);
            EngineLoop.RunFrame();
            Input.SetMouseButton(0, false);
            EngineLoop.RunFrame();
        }
    }
}
