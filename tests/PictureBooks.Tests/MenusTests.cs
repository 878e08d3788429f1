/*
 * Tests for single UI pieces. Each builds its own canvas hierarchy with Ui and adds the component
 * under test. It then drives that component either through mouse input and engine frames or by
 * calling its handlers directly. Assertions come only after the frames the behaviour needs have
 * run.
 */
using System.Collections.Generic;
using BELREDOR.Misc;
using BELREDOR.PB;
using BELREDOR.PictureBooks.UI;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace PictureBooks.Tests
{
    public class MenusTests : AppTest
    {
        class GestureCounter : MonoBehaviour, ISingleClickHander, IDoubleClickHandler, ILongPressHandler
        {
            public int singles, doubles, longs;
            public void OnSingleClick(PointerEventData eventData) => singles++;
            public void OnDoubleClick(PointerEventData eventData) => doubles++;
            public void OnLongPress(PointerEventData eventData) => longs++;
        }

        /// <summary>
        /// Sets the mouse and advances exactly one frame, so consecutive calls are one frame apart.
        /// </summary>
        static void Press(Vector2 at, bool down)
        {
            Input.SetMousePosition(at);
            Input.SetMouseButton(0, down);
            EngineLoop.RunFrame();
        }

        /// <summary>U1: the app's gesture dispatch raises CustomExecuteEvents' click, double click and long press.</summary>
        [Fact]
        public void U1_GestureDispatchRaisesClickDoubleClickAndLongPress()
        {
            new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
            RectTransform item = Ui("Item", Ui("Canvas", null, typeof(Canvas), typeof(GraphicRaycaster)), new Vector2(200, 200), typeof(RawImage));
            // The counter goes on Item, the parent of the Face RawImage laid over it, not on the
            // Face itself.
            GestureCounter counter = Ui("Face", item, new Vector2(200, 200), typeof(RawImage)).parent.gameObject.AddComponent<GestureCounter>();
            GestureDispatcher.Create();
            Vector2 centre = new Vector2(Screen.width / 2, Screen.height / 2);

            // Two press and release pairs over four consecutive frames are expected to give one
            // single click, one double click and no long press.
            Press(centre, true);
            Press(centre, false);
            Press(centre, true);
            Press(centre, false);
            Assert.Equal((1, 1, 0), (counter.singles, counter.doubles, counter.longs));

            // Holding the button without release must raise a long press within 3 seconds;
            // RunUntil keeps running frames until then.
            Press(centre, true);
            RunUntil(() => counter.longs == 1, 3f);
            Press(centre, false);
            // A press 3 pixels below centre moves 60 pixels sideways while held, then is released;
            // the unchanged counts show that such a drag, and the release after the long press,
            // raise no click.
            Press(centre + new Vector2(0, 3), true);
            Press(centre + new Vector2(60, 3), true);
            Press(centre + new Vector2(60, 3), false);
            Assert.Equal((1, 1, 1), (counter.singles, counter.doubles, counter.longs));
        }

        /// <summary>U1: after HideOther, ShowAll puts a horizontal grid's items back in their order.</summary>
        [Fact]
        public void U1_GridShowAllRestoresHorizontalOrder()
        {
            RectTransform gridRect = Ui("Grid", Ui("Canvas", null, typeof(Canvas)), new Vector2(400, 400));
            var items = new List<Transform>();
            for (int i = 0; i < 6; i++)
            {
                items.Add(Ui("item" + i, gridRect, new Vector2(100, 100)));
            }
            LGrid grid = gridRect.gameObject.AddComponent<LGrid>();
            grid.arrangeType = ArrangeType.Horizontal;
            grid.Init();
            Vector3 lastPos = items[5].localPosition;

            // After hiding all but item 1, the expected active flags keep items 1 and 5 on and the
            // other four off.
            grid.HideOther(items[1].gameObject);
            Assert.Equal(new[] { false, true, false, false, false, true }, items.ConvertAll(t => t.gameObject.activeSelf));
            grid.ShowAll();

            // ShowAll must leave each item at its original sibling index and put item 5 back where
            // Init placed it.
            for (int i = 0; i < items.Count; i++)
            {
                Assert.Same(items[i], gridRect.GetChild(i));
            }
            Assert.Equal(lastPos, items[5].localPosition);
        }

        /// <summary>E10: a long caption scrolls after 3 s; rolling an empty one stops it.</summary>
        [Fact]
        public void E10_CaptionScrollsAndStopsForEmptyText()
        {
            RectTransform area = Ui("Caption", Ui("Canvas", null, typeof(Canvas)), new Vector2(300, 40));
            ScrollText scroll = area.gameObject.AddComponent<ScrollText>();
            scroll.mRectTranform = area;
            scroll.text1Rect = Ui("Text1", area, new Vector2(100, 40), typeof(Text));
            scroll.text2Rect = Ui("Text2", area, new Vector2(100, 40), typeof(Text));
            scroll.text1 = scroll.text1Rect.GetComponent<Text>();
            scroll.text2 = scroll.text2Rect.GetComponent<Text>();

            // Forty full-width characters are far wider than the 100 wide texts and the 300 wide
            // area, so the caption must scroll.
            scroll.Roll(new string('字', 40));
            Vector3 start = scroll.text1Rect.position;
            // 3.3 seconds runs just past the 3 second delay before scrolling starts, so text1
            // should have moved left.
            EngineLoop.RunFor(3.3f);
            Assert.True(scroll.text1Rect.position.x < start.x, "a caption wider than its area scrolls");

            // Rolling an empty string must stop the motion: ten more frames leave text1 where it
            // was, and its text becomes empty.
            scroll.Roll("");
            Vector3 stopped = scroll.text1Rect.position;
            EngineLoop.RunFrames(10);
            Assert.Equal(stopped, scroll.text1Rect.position);
            Assert.Equal("", scroll.text1.text);
        }

        /// <summary>B5: a photo drags out of its list sideways (without moving the list) and the list slides up and down; a list-less trigger takes a drag too.</summary>
        [Fact]
        public void B5_DragTriggerTellsItemDragFromListSlide()
        {
            RectTransform canvas = Ui("Panel", Ui("Canvas", null, typeof(Canvas)), new Vector2(400, 400));
            ScrollRect list = canvas.gameObject.AddComponent<ScrollRect>();
            list.horizontal = false;
            list.content = Ui("Content", canvas, new Vector2(400, 2000));
            RectTransform photo = Ui("Photo", list.content, new Vector2(100, 100), typeof(RawImage));
            var trigger = photo.gameObject.AddComponent<ObservableHorizontalDragAddVerticalSlideTrigger>();
            RectTransform copy = null;
            var drops = new List<PointerEventData>();
            // The first callback builds the drag copy under the panel at zero size and the second
            // hides it; each emitted PointerEventData is collected in drops.
            trigger.OnHorizontalDragAddVerticalSlideAsObservable(list, r => copy = Ui("Copy", canvas, Vector2.zero), r => r.gameObject.SetActive(false)).Subscribe(drops.Add);

            Vector2 contentStart = list.content.anchoredPosition;
            // Four mostly sideways steps, 130 across and 12 up in total, count as one item drag.
            // The result is one drop, the copy hidden and sized like the photo, and the content
            // moved by only 2.
            Drag(trigger, new Vector2(30, 0), new Vector2(30, 2), new Vector2(30, 0), new Vector2(40, 10));
            Assert.Single(drops);
            Assert.False(copy.gameObject.activeSelf);
            Assert.Equal(copy.sizeDelta, photo.sizeDelta);
            Assert.Equal(contentStart.y + 2, list.content.anchoredPosition.y);

            // Upward steps of 20, 20, 20 and 40 add up to 100: no new drop, and the list content
            // moves up by exactly those 100.
            Drag(trigger, new Vector2(0, 20), new Vector2(0, 20), new Vector2(0, 20), new Vector2(0, 40));
            Assert.Single(drops);
            Assert.Equal(contentStart.y + 2 + 100, list.content.anchoredPosition.y);

            var bare = Ui("Bare", canvas, new Vector2(50, 50)).gameObject.AddComponent<ObservableHorizontalDragAddVerticalSlideTrigger>();
            bare.OnHorizontalDragAddVerticalSlideAsObservable(null, r => Ui("Copy2", canvas, Vector2.zero), null).Subscribe(drops.Add);
            Drag(bare, new Vector2(30, 0), new Vector2(30, 0), new Vector2(30, 0));
            Assert.Equal(2, drops.Count);
        }

        /// <summary>
        /// Calls the trigger's handlers directly, without the event system, in the order down,
        /// begin drag, one drag per step, end drag, up. One PointerEventData is reused; each step
        /// sets its delta and advances its position from screen centre.
        /// </summary>
        static void Drag(ObservableHorizontalDragAddVerticalSlideTrigger trigger, params Vector2[] steps)
        {
            Vector2 at = new Vector2(Screen.width / 2, Screen.height / 2);
            var data = new PointerEventData(null) { button = PointerEventData.InputButton.Left, position = at };
            trigger.OnPointerDown(data);
            trigger.OnBeginDrag(data);
            foreach (Vector2 step in steps)
            {
                at += step;
                data.delta = step;
                data.position = at;
                trigger.OnDrag(data);
            }
            trigger.OnEndDrag(data);
            trigger.OnPointerUp(data);
        }

        /// <summary>U1: Lmask2dImage culls its clippables outside the rect it shares with the masks above it.</summary>
        [Fact]
        public void U1_MaskCullsClippablesOutsideItsRect()
        {
            // Outer spans -200 to 200, and Inner, 400 wide and moved to 300, spans 100 to 500, so
            // the rect both masks share is 100 to 200.
            RectTransform outer = Ui("Outer", Ui("Canvas", null, typeof(Canvas)), new Vector2(400, 400));
            outer.gameObject.SetActive(false);
            Lmask2dImage outerMask = outer.gameObject.AddComponent<Lmask2dImage>();
            outerMask.targetCom = outer;
            RectTransform inner = Ui("Inner", outer, new Vector2(400, 400));
            inner.anchoredPosition = new Vector2(300, 0);
            Lmask2dImage innerMask = inner.gameObject.AddComponent<Lmask2dImage>();
            innerMask.targetCom = inner;
            RawImage right = Ui("Right", inner, new Vector2(50, 50), typeof(RawImage)).GetComponent<RawImage>();
            RawImage left = Ui("Left", inner, new Vector2(50, 50), typeof(RawImage)).GetComponent<RawImage>();
            // In Outer's space Right sits at 300 + 150 = 450, beyond 200. Left sits at 300 - 150 =
            // 150, and its 125 to 175 span fits inside 100 to 200.
            right.rectTransform.anchoredPosition = new Vector2(150, 0);
            left.rectTransform.anchoredPosition = new Vector2(-150, 0);
            outer.gameObject.SetActive(true);
            innerMask.AddClippable(right);
            innerMask.AddClippable(left);

            EngineLoop.RunFrame();
            Assert.True(right.canvasRenderer.cull, "outside the outer mask");
            Assert.False(left.canvasRenderer.cull, "inside both masks");
        }
    }
}
