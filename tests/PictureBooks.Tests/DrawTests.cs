/*
 * Drives the two drawing surfaces with simulated mouse strokes and checks single pixels of what
 * they drew. The board test builds a raycast canvas holding the board, colour swatches and mode
 * buttons, with their private fields wired through Set, then reads the board's Texture2D. The
 * camera test wires the brush camera's materials and reads its render texture back. Stroke is the
 * input path for every drawing step: press, one frame per interpolated move, release.
 * LDrawParameter holds static drawing state, and Dispose resets its drawing flag.
 */
using System.Reflection;
using BELREDOR.Draw;
using BELREDOR.Draw02;
using BELREDOR.PictureBooks.UI;
using BELREDOR.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Draw02Mode = BELREDOR.Draw02.LDrawModeEnum;

namespace PictureBooks.Tests
{
    public class DrawTests : AppTest
    {
        /// <summary>
        /// Pixels are compared as Color32, so each check is an exact byte match rather than a float
        /// comparison.
        /// </summary>
        private static readonly Color32 Red = new Color32(255, 0, 0, 255), Blue = new Color32(0, 0, 255, 255), White = new Color32(255, 255, 255, 255);

        /// <summary>E11: on the graffiti board, the pen paints its stroke, also after one released off the board, the eraser clears across it and the fill repaints only the area it starts in.</summary>
        [Fact]
        public void E11_PenEraserAndFillChangeTheRightPixelsOfTheBoard()
        {
            // The 200x100 board sits centred on a 400x200 screen, so screen (x, y) is board pixel
            // (x - 100, y - 50); the first stroke at screen y 100 runs along board row 50.
            Screen.SetResolution(400, 200, true);
            RawImage board = Surface(new Vector2(200, 100));
            LDrawPiexlRect canvas = board.gameObject.AddComponent<LDrawPiexlRect>();
            GraffitiBoard(canvas);
            GraffitiBasePanel panel = new GameObject("Colours").AddComponent<GraffitiBasePanel>();
            LColorTriggerItem red = Swatch(Color.red), blue = Swatch(Color.blue);
            // With a 10 px brush, row 54 (4 px off the stroke) is painted and row 60 (10 px off)
            // stays transparent.
            LDrawParameter.LBrushSize = 10;
            EngineLoop.RunFrame();

            red.OnPointerClick();
            ModeButton(Draw02Mode.Brush).SetActive();
            Stroke(new Vector2(120, 100), new Vector2(280, 100), 8);
            Texture2D picture = (Texture2D)board.texture;
            Color32 At(int x, int y) => picture.GetPixel(x, y);
            Assert.False(panel.gameObject.activeSelf);
            Assert.Equal(Red, At(100, 50));
            Assert.Equal(Red, At(60, 54));
            Assert.Equal(0, At(60, 60).a);

            // A stroke released off the board is ended there; the next stroke paints as it goes.
            Stroke(new Vector2(120, 135), new Vector2(350, 135), 8);
            // Board pixel (150, 68) lies on the line from where the stroke above left the board,
            // about (200, 85), to this stroke's start, (20, 15), so it stays transparent only if
            // the two strokes were not joined.
            Stroke(new Vector2(120, 65), new Vector2(280, 65), 8);
            Assert.Equal(Red, At(100, 15));
            Assert.Equal(0, At(150, 68).a);

            ModeButton(Draw02Mode.Rubber).SetActive();
            // The eraser runs down screen x 200, board column 100, so (100, 50) is cleared while
            // (60, 50) of the first stroke keeps its red.
            Stroke(new Vector2(200, 60), new Vector2(200, 140), 8);
            Assert.Equal(0, At(100, 50).a);
            Assert.Equal(Red, At(60, 50));

            blue.OnPointerClick();
            ModeButton(Draw02Mode.FloodFill).SetActive();
            // Zero steps makes a tap at board (10, 10); the fill reaches the far corner and (100,
            // 50), which the eraser cleared, but leaves the red at (60, 50).
            Stroke(new Vector2(110, 60), new Vector2(110, 60), 0);
            Assert.Equal(Blue, At(10, 10));
            Assert.Equal(Blue, At(100, 50));
            Assert.Equal(Blue, At(199, 99));
            Assert.Equal(Red, At(60, 50));
        }

        /// <summary>E11: a camera-brush drag of 2 px a frame, under the 5 px Interval, still stamps up to its end; the camera's fill repaints only the area it starts in.</summary>
        [Fact]
        public void E11_CameraBrushSlowDragDrawsPastItsFirstStampAndFillKeepsToItsArea()
        {
            Screen.SetResolution(400, 200, true);
            UITouchBase.OnTouchDetect = panels => { };
            Surface(new Vector2(400, 200));
            var holder = new GameObject("DrawCamera");
            // Unity defers Awake on an inactive object until it is activated, so the private
            // materials are in place before the component starts.
            holder.SetActive(false);
            DrawBrushCamera camera = holder.AddComponent<DrawBrushCamera>();
            Set(camera, "brushMaterial", new Material(Shader.Find("Brush")));
            Set(camera, "pencilMaterial", new Material(Shader.Find("Pencil")));
            holder.SetActive(true);
            LDrawParameter.DrawType = BELREDOR.Draw.LDrawModeEnum.Brush;
            // The 60 px stroke below in 30 steps moves 2 px a frame, under the 5 px Interval; m03,
            // the brush matrix's x translation, must still reach the end x of 160.
            LDrawParameter.Interval = 5;
            DrawCamverCtrl.Instance.StartDraw();

            Stroke(new Vector2(100, 100), new Vector2(160, 100), 30);
            var brush = (LBrush)typeof(DrawBrushCamera).GetField("brush", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(camera);
            Assert.Equal(160f, brush.Mmartrix.m03);

            var halves = new Texture2D(400, 200);
            // Paints columns 0 to 199 white; the fill started at (300, 100) must stop at column
            // 200.
            for (int x = 0; x < 200; x++)
            {
                for (int y = 0; y < 200; y++)
                {
                    halves.SetPixel(x, y, Color.white);
                }
            }
            Graphics.Blit(halves, camera.Render);
            LDrawParameter.DrawType = BELREDOR.Draw.LDrawModeEnum.FloodFill;
            LDrawParameter.LFillColor = Color.red;
            Stroke(new Vector2(300, 100), new Vector2(300, 100), 0);
            var result = new Texture2D(400, 200);
            // ReadPixels copies from the active render target, so the camera's texture is made
            // active first.
            RenderTexture.active = camera.Render;
            result.ReadPixels(new Rect(0, 0, 400, 200), 0, 0);
            Assert.Equal(Red, (Color32)result.GetPixel(399, 0));
            Assert.Equal(Red, (Color32)result.GetPixel(200, 199));
            Assert.Equal(White, (Color32)result.GetPixel(199, 100));
        }

        public override void Dispose()
        {
            // The drawing flag is static, so it is cleared to keep a stroke from carrying into the
            // next test.
            LDrawParameter.isDrawIng = false;
            base.Dispose();
        }

        /// <summary>A UI object named "Draw" of the given size in the middle of a raycast canvas, with an EventSystem.</summary>
        private static RawImage Surface(Vector2 size)
        {
            var canvas = new GameObject("Canvas");
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<GraphicRaycaster>();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var draw = new GameObject("Draw");
            RawImage image = draw.AddComponent<RawImage>();
            draw.transform.SetParent(canvas.transform, false);
            ((RectTransform)draw.transform).sizeDelta = size;
            return image;
        }

        private static LColorTriggerItem Swatch(Color color)
        {
            var swatch = new GameObject("Swatch");
            swatch.AddComponent<RawImage>().color = color;
            LColorTriggerItem item = swatch.AddComponent<LColorTriggerItem>();
            Set(item, "flag", new GameObject("Flag"));
            return item;
        }

        private static LDrawBtbItem ModeButton(Draw02Mode mode)
        {
            var button = new GameObject("Mode");
            LDrawBtbItem item = button.AddComponent<LDrawBtbItem>();
            Set(item, "type", mode);
            Set(item, "selectRawImage", button.AddComponent<RawImage>());
            Set(item, "colorRawImage", new GameObject("Colour").AddComponent<RawImage>());
            return item;
        }

        /// <summary>Presses the mouse, moves it to the end in the given number of frames and releases it there.</summary>
        private static void Stroke(Vector2 from, Vector2 to, int steps)
        {
            Input.SetMousePosition(from);
            Input.SetMouseButton(0, true);
            EngineLoop.RunFrame();
            // With steps 0 the loop is skipped and the stroke is a tap at one point; with 8 steps
            // from x 120 to 280, each frame moves 20 px.
            for (int i = 1; i <= steps; i++)
            {
                Input.SetMousePosition(Vector2.Lerp(from, to, (float)i / steps));
                EngineLoop.RunFrame();
            }
            Input.SetMousePosition(to);
            Input.SetMouseButton(0, false);
            EngineLoop.RunFrame();
        }
    }
}
