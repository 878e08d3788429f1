using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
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
        /// of the app is wired in turn.
        /// </summary>
        internal static T Wire<T>(T component, int depth = 2) where T : Component
        {
            for (Type type = component.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type part = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
                    bool wired = field.IsPublic || field.IsDefined(typeof(SerializeField));
                    bool reference = typeof(Texture).IsAssignableFrom(part) || part == typeof(GameObject) || (typeof(Component).IsAssignableFrom(part) && !part.IsAbstract);
                    if (!wired || field.IsDefined(typeof(NonSerializedAttribute)) || !reference || field.GetValue(component) != null)
                    {
                        continue;
                    }
                    Array parts = Array.CreateInstance(part, field.FieldType.IsArray ? 5 : 1);
                    for (int i = 0; i < parts.Length; i++)
                    {
                        parts.SetValue(Part(component.transform, field.Name + i, part, depth), i);
                    }
                    field.SetValue(component, field.FieldType.IsArray ? parts : parts.GetValue(0));
                }
            }
            return component;
        }

        private static object Part(Transform parent, string name, Type type, int depth)
        {
            if (typeof(Texture).IsAssignableFrom(type))
            {
                return new Texture2D(2, 2);
            }
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            if (type == typeof(GameObject))
            {
                return go;
            }
            Text label = typeof(Selectable).IsAssignableFrom(type) ? Ui("label", go.transform, typeof(Text)).GetComponent<Text>() : null;
            Component component = go.GetComponent(type) ?? go.AddComponent(type);
            if (component is InputField input)
            {
                input.textComponent = label;
            }
            if (component is Dropdown dropdown)
            {
                dropdown.captionText = label;
                dropdown.options.Add(new Dropdown.OptionData("男"));
                dropdown.options.Add(new Dropdown.OptionData("女"));
            }
            if (depth > 0 && type.Assembly == typeof(HomeManager).Assembly)
            {
                Wire(component, depth - 1);
            }
            return component;
        }

        internal static RectTransform Ui(string name, Transform parent, params Type[] components)
        {
            var rect = (RectTransform)new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray()).transform;
            rect.SetParent(parent, false);
            return rect;
        }

        /// <summary>An inactive component of type T on its own object, wired, for the test to finish and show.</summary>
        internal static T Built<T>(Transform parent = null) where T : Component
        {
            RectTransform rect = Ui(typeof(T).Name, parent);
            rect.gameObject.SetActive(false);
            return Wire(rect.gameObject.AddComponent<T>());
        }

        /// <summary>
        /// Provides the prefab the code loads from Resources: a component of type T, wired, 100 by
        /// 100; a dialog's stays hidden until shown.
        /// </summary>
        internal static T Provide<T>(string path) where T : Component
        {
            T prefab = Built<T>();
            ((RectTransform)prefab.transform).sizeDelta = new Vector2(100, 100);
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
            scroll.content.anchorMin = new Vector2(0, 1);
            scroll.content.anchorMax = scroll.content.pivot = Vector2.one;
            scroll.content.gameObject.SetActive(false);
            return scroll.content.gameObject.AddComponent<GridAndLoop>();
        }

        private const string ItemPrefab = "Prefabs/HomeManager/PBItemPrefab";

        /// <summary>Decks of the user on the server, named name01, name02 ...; their ids.</summary>
        private static string[] Decks(int userId, int type, string name, int count)
        {
            string[] ids = Enumerable.Range(1, count).Select(i => Guid.NewGuid().ToString("N")).ToArray();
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

        private static RHomeItemTrigger[] Tiles(GridAndLoop grid) => grid.GetComponentsInChildren<RHomeItemTrigger>(true);

        private static string[] Names(GridAndLoop grid) => Tiles(grid).Select(t => t.nameText.text).ToArray();

        private static bool Shown(GridAndLoop grid) => Tiles(grid).All(t => t.thumImage.texture != null);

        [Fact]
        public void H1_DailySpaceFillsItsRowsOnceWithTheRecommendation()
        {
            UseBackend();
            Provide<RHomeItemTrigger>(ItemPrefab);
            HomeEverydayContent daily = Built<HomeEverydayContent>();
            daily.everydayPB = Row(daily.transform, "books");
            daily.everydayCW = Row(daily.transform, "courses");
            daily.everydayVideos = Row(daily.transform, "videos");
            daily.gameObject.SetActive(true);
            RunUntil(() => daily.everydayVideos.gameObject.activeSelf && Shown(daily.everydayPB) && Shown(daily.everydayCW));

            Assert.Equal(new[] { "小猫钓鱼", "森林音乐会" }, Names(daily.everydayPB));
            Assert.Equal(new[] { "认识颜色", "数一数" }, Names(daily.everydayCW));
            Assert.Equal((2, 2), (daily.everydayPB.maxIndex, daily.everydayCW.maxIndex));
            Assert.Equal(daily.everydayVideos.transform.childCount, daily.everydayVideos.maxIndex);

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
            Assert.Equal(0, Call<int, string>(cb => HomeServices.SetMySelectedCM(course, cb)).Item1);
            try
            {
                HomeUserContent rows = UserRows();
                RunUntil(() => rows.userCW.transform.childCount == 1 && Shown(rows.userPB));
                Assert.Equal(new[] { "绘本01", "绘本02", "绘本03", "绘本04", "绘本05" }, Names(rows.userPB));
                Assert.Contains("课件01", Names(rows.userCollect));
                Assert.Equal((true, false, false), (rows.pbMoreBtn.activeSelf, rows.cwMoreBtn.activeSelf, rows.videosMoreBtn.activeSelf));
                Assert.Equal((5, 1), (rows.userPB.maxIndex, rows.userCW.maxIndex));

                UserServices.SignOut();
                Assert.Equal(0, rows.userPB.transform.childCount + rows.userCW.transform.childCount + rows.userCollect.transform.childCount);
                Assert.Equal(0, rows.userPB.maxIndex);

                SignIn(phone);
                RunUntil(() => rows.userCW.transform.childCount == 1);
                Assert.Equal(5, rows.userPB.transform.childCount);
            }
            finally
            {
                HomeServices.SetMySelectedCM(course, (c, m) => { }, 0);
            }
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
            Dialogue dialog = DialogueManager.Instance.GetDialogue(EnumDialogue.UserDelete);
            Assert.Equal("用户课件请求失败，请重试", dialog.GetComponentInChildren<Text>().text);
            Assert.Equal(0, rows.userPB.transform.childCount);

            dialog.Operate();
            RunUntil(() => rows.userPB.transform.childCount == 2);
            Assert.False(dialog.gameObject.activeSelf);
        }

        /// <summary>H2: the "more" list makes at most 21 tiles for all the user's books and loads the next page of 30 when scrolled to it.</summary>
        [Fact]
        public void H2_MoreListPagesInAsItScrolls()
        {
            UseBackend();
            Provide<RHomeItemTrigger>(ItemPrefab);
            HomeServices.OnUserChange(true);
            int userId = SignIn().user_id;
            Decks(userId, 0, "课件", 35);
            GridAndLoop grid = Row(null, "more");
            var scroll = grid.GetComponentInParent<ScrollRect>();
            ((RectTransform)scroll.transform).sizeDelta = new Vector2(300, 400);
            var more = grid.gameObject.AddComponent<HomeUserMoreContent>();
            FieldInfo type = typeof(HomeUserMoreContent).GetField("modelType", BindingFlags.Instance | BindingFlags.NonPublic);
            type.SetValue(more, Enum.Parse(type.FieldType, "Courseware"));
            grid.gameObject.SetActive(true);
            RunUntil(() => grid.maxIndex == 35);
            Assert.Equal(21, grid.transform.childCount);
            Assert.Equal("课件21", Names(grid)[20]);
            Assert.Equal(30, HomeServices.CoursewareDic[-1].data.Count);

            scroll.content.anchoredPosition = new Vector2(0, 800);
            RunUntil(() => HomeServices.CoursewareDic[-1].data.Count == 35 && scroll.enabled);
            EngineLoop.RunFrames(2);
            var shown = Tiles(grid).OrderBy(t => -t.transform.localPosition.y).ThenBy(t => t.transform.localPosition.x).Select(t => t.nameText.text);
            Assert.Equal(Enumerable.Range(15, 21).Select(i => "课件" + i.ToString("00")), shown);
        }
    }
}
