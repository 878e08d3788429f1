/*
 * Shows the current courseware page's note as a one-line strip at the bottom of the page. If the
 * note is wider than the strip, it scrolls like a marquee, using two copies of the text. Start
 * waits a few frames, sizes and places the strip from pageRect, records the strip's left-middle
 * and center world points, then hides the object. Show later activates it, and OnEnable builds the
 * note with ResetText and either starts scrolling or centers the text. Update slides both copies
 * left each frame, and pointer and drag handlers let the user take over. OnDisable clears the text
 * and flags so the next enable starts fresh.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using BELREDOR.Misc;
using BELREDOR.PB;
using BELREDOR.Courseware;


namespace BELREDOR.PB
{
    public class MScrollText : MonoBehaviour, IBeginDragHandler, IDragHandler, IPointerDownHandler
    {
        public static MScrollText Instance;
        /// <summary>
        /// Share of the page width the strip takes. HEIGHT is multiplied by ConstValues.ZoomRatio
        /// wherever it is used.
        /// </summary>
        private const float RATIO = 0.9f; //文本底边宽比例
        private const int HEIGHT = 120;
        /// <summary>
        /// Gap between the end of one copy and the start of the other, so the copies sit
        /// textPreferWidth + TEXT_OFFSET apart.
        /// </summary>
        private const int TEXT_OFFSET = 500;
        private const float SCROLL_SPEED = 3;
        private bool needScroll = false;
        /// <summary>
        /// Set by a pointer down or drag start and cleared only in OnDisable, so touching the strip
        /// stops auto scrolling until it is hidden again.
        /// </summary>
        private bool stopScroll = false;
        public Text text1;
        public Text text2;
        private float textPreferWidth;
        /// <summary>
        /// World points taken in Start: the strip's left-middle and its center. outLeftPosX and
        /// outRightPosX are derived from startTextPos in OnEnable.
        /// </summary>
        private Vector3 startTextPos;
        private Vector3 centerPos;
        private float outLeftPosX;
        private float outRightPosX;

        private RectTransform m_rectTranform;
        private RectTransform m_text1Rect;
        private RectTransform m_text2Rect;
        [SerializeField] private RectTransform pageRect;
        private string note = string.Empty;

        [SerializeField] bool needMoveUP = true;
        readonly Vector2 leftPivot = new Vector2(0, 0.5f);
        readonly Vector2 centerPivot = new Vector2(0.5f, 0.5f);

        private RectTransform MRectTranform
        {
            get
            {
                return m_rectTranform ?? GetComponent<RectTransform>();
            }
        }
        private RectTransform Text1Rect
        {
            get
            {
                return m_text1Rect ?? text1.GetComponent<RectTransform>();
            }
        }
        private RectTransform Text2Rect
        {
            get
            {
                return m_text2Rect ?? text2.GetComponent<RectTransform>();
            }
        }

        void OnEnable()
        {
            // ResetText rebuilds note from the current page, and an empty note leaves the strip
            // blank.
            ResetText();
            if (string.IsNullOrEmpty(note)) { return; }
            text1.text = note;
            // The width the text needs on one line, which decides between scrolling and centering.
            textPreferWidth = text1.preferredWidth;
            text1.transform.position = MRectTranform.position;
            var _size = new Vector2(textPreferWidth, HEIGHT * ConstValues.ZoomRatio);
            Text1Rect.sizeDelta = _size;
            // 判断是否需要滚动，文本宽度小于文本底真的宽度则无需滚动
            if (textPreferWidth > MRectTranform.sizeDelta.x)
            {
                needScroll = true;
                text2.text = note;
                Text2Rect.sizeDelta = _size;
                // Example: a preferred width of 1000 puts the second copy 1500 units right of the
                // first, so one copy trails the other with a 500 unit gap.
                text2.transform.position = text1.transform.position + new Vector3(textPreferWidth + TEXT_OFFSET, 0, 0);
                // With the left pivot that OnDisable restores, a copy whose x falls below
                // outLeftPosX has moved its whole width past the strip's left edge. outRightPosX
                // is the mirrored bound used for rightward drags.
                outLeftPosX = startTextPos.x - textPreferWidth;
                outRightPosX = startTextPos.x + textPreferWidth;
            }
            else
            {
                // Notes that fit are not scrolled; the text is centered on the strip instead.
                Text1Rect.pivot = centerPivot;
                Text1Rect.position = centerPos;
            }
        }

        void OnDisable()
        {
            needScroll = false;
            stopScroll = false;
            // Clearing note matters because ResetText appends to it for notes with several parts.
            note = string.Empty;
            Text1Rect.pivot = leftPivot;
            text1.text = string.Empty;
            text2.text = string.Empty;
        }


        IEnumerator Start()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            // After two end-of-frame waits, sizes the strip to RATIO of the page width and the
            // scaled HEIGHT, with a bottom-center pivot.
            Vector2 size = pageRect.sizeDelta;
            MRectTranform.sizeDelta = new Vector2(size.x * RATIO, HEIGHT * ConstValues.ZoomRatio);
            MRectTranform.pivot = new Vector2(0.5f, 0);
            Vector2 pos = MRectTranform.anchoredPosition;
            if (needMoveUP)
            {
                // With the bottom-center pivot, this puts the strip's bottom edge half the page
                // height below its anchor, centered horizontally.
                pos.y = -size.y / 2;
                pos.x = 0;
            }
            MRectTranform.anchoredPosition = pos;

            yield return new WaitForEndOfFrame();

            Vector3[] posArray = new Vector3[4];
            // Unity fills the corners as bottom-left, top-left, top-right, bottom-right. Averaging
            // indices 0 and 1 gives the left-middle point, and averaging 0 and 2 gives the center.
            MRectTranform.GetWorldCorners(posArray); //posArray:1左下 2左上 3右上 4右下
            startTextPos = (posArray[0] + posArray[1]) / 2; //左边中心
            centerPos = (posArray[0] + posArray[2]) / 2;    //中心点
            MRectTranform.position = startTextPos;
            MRectTranform.pivot = leftPivot;
            Text1Rect.position = startTextPos;
            // The strip stays hidden until Show. Instance is set only after this setup.
            gameObject.SetActive(false);
            Instance = this;
        }

        void Update()
        {
            //普通拖动的时候不进行自动滚动
            if (stopScroll) { return; }
            if (!needScroll) { return; }
            // Moves a fixed 3 units per frame, not scaled by frame time.
            var _scrollOffset = new Vector3(SCROLL_SPEED, 0, 0);
            Text1Rect.position -= _scrollOffset;
            Text2Rect.position -= _scrollOffset;
            // At most one copy wraps per frame. It is placed one spacing to the right of the other
            // copy, so the loop continues without a break.
            if (text1.transform.position.x < outLeftPosX)
            {
                Text1Rect.position = Text2Rect.position + new Vector3(textPreferWidth + TEXT_OFFSET, 0, 0);
            }
            else if (text2.transform.position.x < outLeftPosX)
            {
                Text2Rect.position = Text1Rect.position + new Vector3(textPreferWidth + TEXT_OFFSET, 0, 0);
            }
        }

        #region IBeginDragHandler, IDragHandler, IPointerDownHandler
        public void OnPointerDown(PointerEventData eventData)
        {
            stopScroll = true;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            stopScroll = true;
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Drags move the text only when it scrolls; a short, centered note stays put.
            if (!needScroll) { return; }
            var _dragOffset = new Vector3(eventData.delta.x, 0, 0);
            Text1Rect.position += _dragOffset;
            Text2Rect.position += _dragOffset;
            // The wrap follows the drag direction. Moving right sends a copy that passed
            // outRightPosX to the left of the other copy, and moving left mirrors Update.
            if (eventData.delta.x >= 0)
            {
                if (text1.transform.position.x > outRightPosX)
                {
                    Text1Rect.position = Text2Rect.position - new Vector3(textPreferWidth + TEXT_OFFSET, 0, 0);
                }
                else if (text2.transform.position.x > outRightPosX)
                {
                    Text2Rect.position = Text1Rect.position - new Vector3(textPreferWidth + TEXT_OFFSET, 0, 0);
                }
            }
            else
            {
                if (text1.transform.position.x < outLeftPosX)
                {
                    Text1Rect.position = Text2Rect.position + new Vector3(textPreferWidth + TEXT_OFFSET, 0, 0);
                }
                else if (text2.transform.position.x < outLeftPosX)
                {
                    Text2Rect.position = Text1Rect.position + new Vector3(textPreferWidth + TEXT_OFFSET, 0, 0);
                }
            }
        }
        #endregion

        private void ResetText()
        {
            // Splits the page note on ':' into numbered parts, so "a:b" becomes "   1. a   2. b".
            // A note without ':' is used as it is.
            var _note = CoursewareManager.CurrentPageNote;
            if (string.IsNullOrEmpty(_note))
            {
                note = string.Empty;
                return;
            }
            var _noteArray = _note.Split(':');
            if (_noteArray.Length > 1)
            {
                for (int index = 0; index < _noteArray.Length; index++)
                {
                    _noteArray[index] = $"   {index + 1}{". "}{_noteArray[index]}";
                    // Appends, so note must be empty on entry, which is how OnDisable leaves it.
                    note += _noteArray[index];
                }
            }
            else
            {
                note = _noteArray[0];
            }
        }


        public void Show()
        {
            var _note = CoursewareManager.CurrentPageNote;
            // Pages without a note never show the strip.
            if (string.IsNullOrEmpty(_note)) { return; }
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            if(!gameObject.activeInHierarchy) { return; }
            gameObject.SetActive(false);
        }
    }
}
