/*
 * Tests the screen layout helpers and the developer components. The checks cover pooled copies
 * scaled by the zoom ratio, a two-colour page background shaded by its gradient, the request
 * component's answer and errors, a bundle viewer drawing textures on a canvas, and a folder
 * viewer's log. Each test builds its objects in code and registers prefabs through
 * Resources.Provide where a loader needs one. It then runs frames until the result appears. The
 * zoom ratio is static, so the scaling test puts the old value back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using BELREDOR.PictureBooks.UI;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PictureBooks.Tests
{
    /// <summary>The layout helpers the screens use (U1) and the developer components (U2).</summary>
    public class UiHelperTests : AppTest
    {
        /// <summary>U1: a pooled copy is scaled by the screen's zoom ratio with its root (offsets, font, grid layout) or only below it.</summary>
        [Fact]
        public void U1_PooledCopiesAreScaledWithOrWithoutTheirRoot()
        {
            // The offsets make the item 200 by 120, with font 31 and a grid of 80x40 cells; its
            // child label has font 40.
            RectTransform item = Ui("item", null, typeof(Text), typeof(GridLayoutGroup));
            item.offsetMin = new Vector2(-100, -60);
            item.offsetMax = new Vector2(100, 60);
            item.GetComponent<Text>().fontSize = 31;
            var grid = item.GetComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(80, 40);
            grid.spacing = new Vector2(10, 10);
            grid.padding = new RectOffset(20, 20, 8, 8);
            RectTransform label = Ui("label", item, typeof(Text));
            label.GetComponent<Text>().fontSize = 40;
            Resources.Provide("Prefabs/Test/Item", item.gameObject);
            // Saved here because ZoomRatio is shared by every test.
            float ratio = ConstValues.ZoomRatio;
            ConstValues.ZoomRatio = 0.5f;
            try
            {
                // All scales the root too: at 0.5, offsets -100/100 become -50/50, font 31 becomes
                // 15, cells 80x40 become 40x20, spacing 10 becomes 5, and padding 20/8 becomes
                // 10/4.
                Text all = new ObjectPool<Text>(item.gameObject, ResizeType.All).Get();
                var allGrid = all.GetComponent<GridLayoutGroup>();
                Assert.Equal((new Vector2(-50, -30), new Vector2(50, 30), 15), (all.rectTransform.offsetMin, all.rectTransform.offsetMax, all.fontSize));
                Assert.Equal((new Vector2(40, 20), new Vector2(5, 5), 10, 4), (allGrid.cellSize, allGrid.spacing, allGrid.padding.left, allGrid.padding.top));
                Assert.Equal(20, all.transform.GetChild(0).GetComponent<Text>().fontSize);

                // Children leaves the root as built: it stays 200 by 120 with font 31 and padding
                // 20, and only the label below it is halved from 40 to 20.
                Text below = new ObjectPool<Text>(item.gameObject, ResizeType.Children).Get();
                Assert.Equal((new Vector2(200, 120), 31, 20), (below.rectTransform.rect.size, below.fontSize, below.GetComponent<GridLayoutGroup>().padding.left));
                Assert.Equal(20, below.transform.GetChild(0).GetComponent<Text>().fontSize);
            }
            finally
            {
                ConstValues.ZoomRatio = ratio;
            }
        }

        /// <summary>U1: a page with a two-colour background shades its quad from the bottom colour up to the top one.</summary>
        [Fact]
        public void U1_GradientShadesAPageBackgroundBottomToTop()
        {
            RectTransform item = Ui("page", null, typeof(RawImage));
            Ui("Element", item);
            Ui("EduGuide", item);
            Resources.Provide("Prefabs/Test/PageItem", item.gameObject);
            // The page data's PageItem entry is pointed at this object, so Creat builds the page
            // from it.
            Resources.Load<LGameObjectData>("Page/GameObjectData").prefabList.Single(i => i.prefabType == ObjectType.PageItem).prefab = item.gameObject;
            var page = new LPageGameObject(Ui("Pages", null));
            // Two colours in theme_color give a gradient; the check below shows the first one at
            // the top and the second at the bottom.
            page.Creat(new PageModel("gradient-page") { theme_id = -1, theme_color = "#FF0000#0000FF" }, null);

            // The quad a raw image sends to its mesh effects: bottom-left, top-left, top-right, bottom-right.
            var mesh = new VertexHelper();
            UIVertex Corner(float x, float y) => new UIVertex { position = new Vector3(x, y), color = Color.white };
            // Two triangles of six vertices cover the unit quad, all starting white.
            mesh.AddUIVertexTriangleStream(new List<UIVertex> { Corner(0, 0), Corner(0, 1), Corner(1, 1), Corner(1, 1), Corner(1, 0), Corner(0, 0) });
            page.page_gameObect.GetComponent<Gradient>().ModifyMesh(mesh);
            var shaded = new List<UIVertex>();
            mesh.GetUIVertexStream(shaded);
            // Vertices at y 1 take the first colour (red), and those at y 0 take the second
            // (blue).
            Assert.All(shaded, v => Assert.Equal(v.position.y == 1 ? new Color32(255, 0, 0, 255) : new Color32(0, 0, 255, 255), v.color));
        }

        /// <summary>U2: the request component emits the text its url answers, or an error with the request's state and any error status.</summary>
        [Fact]
        public void U2_RequestComponentEmitsTheAnswerOrItsError()
        {
            var go = new GameObject("http");
            // Inactive until all three components have a url and a subscriber, so no request
            // starts early.
            go.SetActive(false);
            RxHttp page = go.AddComponent<RxHttp>();
            page.url = Backend.AssetsUrl + "/activity/index.html";
            string text = null;
            page.OnRequestCompleted.Subscribe(t => text = t);
            RxHttp refused = go.AddComponent<RxHttp>();
            // Nothing listens on port 1 of the local machine, so the request fails with an error
            // message.
            refused.url = "http://127.0.0.1:1/";
            Exception error = null;
            refused.OnRequestCompleted.Subscribe(t => { }, e => error = e);
            RxHttp missing = go.AddComponent<RxHttp>();
            // The backend holds no such asset, so this request ends with status 404.
            missing.url = Backend.AssetsUrl + "/activity/none.html";
            Exception notFound = null;
            missing.OnRequestCompleted.Subscribe(t => { }, e => notFound = e);
            go.SetActive(true);
            RunUntil(() => text != null && error != null && notFound != null);
            // The store is locked while it is read, as the backend also uses it.
            lock (Backend.Store)
            {
                // The emitted text is the stored asset's bytes decoded as UTF-8.
                Assert.Equal(System.Text.Encoding.UTF8.GetString(Backend.Store.GetObject("assets", "activity/index.html")), text);
            }
            Assert.StartsWith("Error", error.Message);
            Assert.StartsWith("Finished : 404", notFound.Message);
        }

        /// <summary>U2: the bundle viewer shows each texture of the bundle file the scene gives it on the canvas.</summary>
        [Fact]
        public void U2_BundleViewerShowsTheBundlesTextures()
        {
            var red = new Texture2D(4, 4);
            red.SetPixels32(Enumerable.Repeat(new Color32(255, 0, 0, 255), 16).ToArray());
            string file = Path.Combine(Application.persistentDataPath, "200581.assetbundle");
            // The file holds one 4x4 red PNG, so a single raw image is expected on the canvas.
            File.WriteAllBytes(file, red.EncodeToPNG());
            Transform canvas = Ui("Canvas", null, typeof(Canvas));
            var go = new GameObject("viewer");
            go.SetActive(false);
            ABTest viewer = go.AddComponent<ABTest>();
            viewer.file = file;
            go.SetActive(true);
            // Frames run until the viewer has added its one child.
            RunUntil(() => canvas.childCount == 1);
            var shown = (Texture2D)canvas.GetChild(0).GetComponent<RawImage>().texture;
            // The shown texture must be 4 wide and red at pixel (1, 1).
            Assert.Equal((4, Color.red), (shown.width, shown.GetPixel(1, 1)));
        }

        /// <summary>U2: the folder viewer logs the app's data folder and the folder above it.</summary>
        [Fact]
        public void U2_FolderViewerLogsTheAppFolders()
        {
            var go = new GameObject("view");
            go.AddComponent<HttpView>();
            // Exactly these two lines must be logged, in this order.
            List<string> logged = Logged(() => EngineLoop.RunFrame());
            Assert.Equal(new[] { Application.dataPath, Directory.GetParent(Application.dataPath).FullName }, logged);
        }
    }
}
