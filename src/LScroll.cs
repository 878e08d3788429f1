/*
 * Drives a single-line note strip: the note can be dragged within its view and, when wider than
 * the field, scrolls leftwards as a marquee. Dragging follows the ScrollRect approach: it turns
 * pointer positions into view-local points, moves the content and pulls it back when an edge would
 * come inside the view. A drag stops the marquee first. The marquee coroutine shifts the content
 * each frame and, on reaching the left edge, doubles the text and jumps right by one text width.
 * Edits in the field update CoursewareManager.CurrentPageNote and restart scrolling, while OpenUI,
 * CloseUI and the turn methods show, hide or move the strip.
 */
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using BELREDOR.Courseware;
using BELREDOR.Misc;
using BELREDOR.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LScroll : Singleton<LScroll>
{
    public RectTransform m_Content;
    public Bounds m_ContentBounds;
    public Bounds m_ViewBounds;
    private RectTransform m_ViewRect;

    private Vector2 m_PointerStartLocalCursor = Vector2.zero;
    protected Vector2 m_ContentStartPosition = Vector2.zero;

    private readonly Vector3[] m_Corners = new Vector3[4];

    public bool m_Horizontal;
    public bool m_Vertical;

    [HideInInspector]
    public LScrollInput lScrollInput;

    public bool isStart;
    string contenStr;

    #region 循环滚动
    /// <summary>
    /// text is the note as displayed, built by ResetText, and width is its preferred width, which
    /// is the distance the content jumps back on each loop.
    /// </summary>
    string text; //要显示的文本内容
    float width; //文本宽度
    /// <summary>
    /// The y position is saved by TrunOut and restored by TrunIn; it is 0 until TrunOut runs.
    /// </summary>
    float shownPosY;
    #endregion

    private void Start()
    {
        lScrollInput.onEndEdit.AddListener((str)=> {
            if (!string.IsNullOrEmpty(str))
            {
                // An edit is stored and scrolling requested only when the text differs from the
                // note last read by ResetText; Play does nothing while scrolling runs.
                if (!lScrollInput.text.Equals(contenStr))
                {
                    CoursewareManager.CurrentPageNote = lScrollInput.text;
                    Play();
                }
            }
            else
            {
                // An empty edit clears the stored note and brings the placeholder back.
                CoursewareManager.CurrentPageNote = string.Empty;
                lScrollInput.m_Placeholder.gameObject.SetActive(true);
            }
        });
    }

    protected RectTransform viewRect
    {
        get
        {
            if (m_ViewRect == null)
            {
                m_ViewRect = (RectTransform)transform;
            }
            return m_ViewRect;
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Stopping first puts the content back at x 0 with the plain text, so the drag starts from
        // a still layout.
        StopPlay();
        UpdateBounds();
        m_PointerStartLocalCursor = eventData.position;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
        m_ContentStartPosition = m_Content.anchoredPosition;
    }

    public void OnEndDrag(PointerEventData eventData)
    {

    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 localCursor;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out localCursor))
            return;
        UpdateBounds();

        var pointerDelta = localCursor - m_PointerStartLocalCursor;
        Vector2 position = m_ContentStartPosition + pointerDelta;

        // Offset to get content into place in the view.
        Vector2 offset = CalculateOffset(position - m_Content.anchoredPosition);
        position += offset;

        SetContentAnchoredPosition(position);
    }

    private Vector2 CalculateOffset(Vector2 delta)
    {
        return InternalCalculateOffset(ref m_ViewBounds, ref m_ContentBounds, m_Horizontal, m_Vertical, ref delta);
    }

    /// <summary>
    /// Returns how far to move the content so that an edge which delta would bring inside the view
    /// goes back to the view's edge. Example: with the view x from -200 to 200, content from -300
    /// to 300 and delta.x 150, the content spans -150 to 450; its left edge is inside, so offset.x
    /// is -200 - -150 = -50.
    /// </summary>
    internal static Vector2 InternalCalculateOffset(ref Bounds viewBounds, ref Bounds contentBounds, bool horizontal, bool vertical, ref Vector2 delta)
    {
        Vector2 offset = Vector2.zero;

        Vector2 min = contentBounds.min;
        Vector2 max = contentBounds.max;

        if (horizontal)
        {
            min.x += delta.x;
            max.x += delta.x;
            if (min.x > viewBounds.min.x)
                offset.x = viewBounds.min.x - min.x;
            else if (max.x < viewBounds.max.x)
                offset.x = viewBounds.max.x - max.x;
        }

        if (vertical)
        {
            min.y += delta.y;
            max.y += delta.y;
        
            if (max.y < viewBounds.max.y)
                offset.y = viewBounds.max.y - max.y;
            else if (min.y > viewBounds.min.y)
                offset.y = viewBounds.min.y - min.y;
        }

        return offset;
    }

    protected void SetContentAnchoredPosition(Vector2 position)
    {
        // Axes that are not enabled keep the content's current coordinate, and bounds are
        // refreshed only when the position really changes.
        if (!m_Horizontal)
            position.x = m_Content.anchoredPosition.x;
        if (!m_Vertical)
            position.y = m_Content.anchoredPosition.y;

        if (position != m_Content.anchoredPosition)
        {
            m_Content.anchoredPosition = position;
            UpdateBounds();
        }
    }
    protected void UpdateBounds()
    {
        m_ViewBounds = new Bounds(viewRect.rect.center, viewRect.rect.size);
        m_ContentBounds = GetBounds();

        if (m_Content == null)
            return;

        // Make sure content bounds are at least as large as view by adding padding if not.
        // One might think at first that if the content is smaller than the view, scrolling should be allowed.
        // However, that's not how scroll views normally work.
        // Scrolling is *only* possible when content is *larger* than view.
        // We use the pivot of the content rect to decide in which directions the content bounds should be expanded.
        // E.g. if pivot is at top, bounds are expanded downwards.
        // This also works nicely when ContentSizeFitter is used on the content.
        Vector3 contentSize = m_ContentBounds.size;
        Vector3 contentPos = m_ContentBounds.center;
        Vector2 contentPivot = m_Content.pivot;
        AdjustBounds(ref m_ViewBounds, ref contentPivot, ref contentSize, ref contentPos);
        m_ContentBounds.size = contentSize;
        m_ContentBounds.center = contentPos;
    }

    protected static void AdjustBounds(ref Bounds viewBounds, ref Vector2 contentPivot, ref Vector3 contentSize, ref Vector3 contentPos)
    {
        // Content smaller than the view is grown to the view size, and its center moves according
        // to the pivot. Example: view width 400, content 300 and pivot x 0 give excess 100, a
        // center moved by +50 and size 400, so the bounds grow to the right.
        Vector3 excess = viewBounds.size - contentSize;
        if (excess.x > 0)
        {
            contentPos.x -= excess.x * (contentPivot.x - 0.5f);
            contentSize.x = viewBounds.size.x;
        }
        if (excess.y > 0)
        {
            contentPos.y -= excess.y * (contentPivot.y - 0.5f);
            contentSize.y = viewBounds.size.y;
        }
    }

    private Bounds GetBounds()
    {
        if (m_Content == null)
            return new Bounds();

        m_Content.GetWorldCorners(m_Corners);
        var viewWorldToLocalMatrix = viewRect.worldToLocalMatrix;
        return InternalGetBounds(m_Corners, ref viewWorldToLocalMatrix);
    }

    internal static Bounds InternalGetBounds(Vector3[] corners, ref Matrix4x4 viewWorldToLocalMatrix)
    {
        var vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        var vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        // All four corners are turned into view-local points, and their min and max form an
        // axis-aligned box that also covers a rotated content rect.
        for (int j = 0; j < 4; j++)
        {
            var v = viewWorldToLocalMatrix.MultiplyPoint3x4(corners[j]);
            vMin = Vector3.Min(v, vMin);
            vMax = Vector3.Max(v, vMax);
        }

        var bounds = new Bounds(vMin, Vector3.zero);
        bounds.Encapsulate(vMax);
        return bounds;
    }


    IEnumerator StartPlay()
    {

        ResetText();
        if (!string.IsNullOrEmpty(text))
        {
            // Scrolling runs only when the text is wider than the field's original width; shorter
            // notes stay still.
            width = lScrollInput.preferredWidth;
            if (width > lScrollInput.OriginalWidth)
            {
                isStart = true;
                lScrollInput.isPlay = true;
                while (isStart)
                {
                    yield return null;
                    // Each frame the content moves 3 units left, and once x reaches 0 or less the
                    // text is rebuilt and the content jumps right.
                    Vector2 postion = m_Content.anchoredPosition;
                    postion -= new Vector2(3, 0);
                    m_Content.anchoredPosition = postion;
                    if (postion.x <= 0)
                    {
                        ChanegePostion();
                    }
                }
            }
        }
    }

    public void ChanegePostion()
    {
        if (width == 0)
        {
            width = lScrollInput.preferredWidth;
        }
        // The jump by width happens through WaitChange, one frame after the text is replaced. The
        // new text is four spaces and the note twice, rebuilt from text each time, so it does not
        // grow across loops.
        StartCoroutine("WaitChange");
        lScrollInput.text = "    " + text + text;  //追加文本内容
    }

    IEnumerator WaitChange()
    {
        yield return null;
        m_Content.anchoredPosition3D += new Vector3(width, 0, 0);
    }

    public void Play()
    {
        if (gameObject == null)
        {
            return;
        }
        if (!isStart)
        {
            // The coroutine is started by name because StopPlay stops it with StopCoroutine by
            // name, which only matches coroutines started that way.
            StartCoroutine("StartPlay");
        }
    }

    public void StopPlay()
    {
        if (isStart)
        {
            // Content x goes back to 0 and the single copy of the text is restored before
            // ChanaeWidth is called.
            StopCoroutine("StartPlay");
            isStart = false;
            lScrollInput.isPlay = false;
            Vector3 contentPos = m_Content.anchoredPosition3D;
            contentPos.x = 0;
            m_Content.anchoredPosition3D = contentPos;
            lScrollInput.text = text;
            lScrollInput.ChanaeWidth();
        }
    }

    public void OpenUI()
    {
        gameObject.SetActive(true);
        // The field is filled with the stored note before Play, because StartPlay measures the
        // field's preferred width.
        lScrollInput.text = CoursewareManager.CurrentPageNote;
        Play();
    }
    public void CloseUI()
    {
        StopPlay();
        gameObject.SetActive(false);
        lScrollInput.text = string.Empty;
        lScrollInput.Init();
    }

    private void OnDestroy()
    {
        StopPlay();
    }

    void ResetText()
    {
        contenStr = CoursewareManager.CurrentPageNote;
        if (string.IsNullOrEmpty(contenStr))
        {
            text = string.Empty;
        }
        else
        {
            // When the note has several parts separated by ':', each part is numbered, e.g. "a:b"
            // becomes "   1. a   2. b". A note without ':' is used as it is.
            string[] contents = contenStr.Split(':');
            if (contents.Length > 1)
            {
                text = string.Empty;
                for (int i = 0; i < contents.Length; i++)
                {
                    contents[i] = string.Format("   {0}{1}{2}", i + 1, ". ", contents[i]);
                    text += contents[i];
                }
            }
            else
            {
                text = contents[0];
            }
        }
    }

    public void TrunOut()
    {
        var trans = transform as RectTransform;
        var old = trans.anchoredPosition;
        shownPosY = old.y;
        // TrunOut parks the strip far below by setting y to -10000 after saving its y, and TrunIn
        // tweens it back to the saved y over 0.4 seconds with DOTween.
        old.y = -10000;
        trans.anchoredPosition = old;
    }
    public void TrunIn()
    {
        var trans = transform as RectTransform;
        trans.DOAnchorPosY(shownPosY, 0.4f);
    }
}
