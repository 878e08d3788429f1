/*
 * Shows one string inside mRectTranform, centred when it fits and otherwise scrolling left without
 * end using two copies. Roll sets the text and starts the Rolling coroutine. After a 3 s pause,
 * Rolling moves both copies 3 units per frame and places whichever copy has passed the left bound
 * just behind the other. The drag handlers pause that movement and let the user slide both copies
 * by hand, wrapping them at either bound. needScroll and draging are the state the coroutine and
 * handlers share.
 */
using System.Collections;
using System.Collections.Generic;
using MEC;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollText : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    /// <summary>
    /// Gap in world units between the end of one copy and the start of the next.
    /// </summary>
    private const int TEXT_OFFSET = 500;

    private Vector3 dragDetla;
    private bool needScroll;

    public Text text1;
    public Text text2;

    private float textPreferWidth;
    private Vector3 startTextPos;
    private Vector3 centerPos;

    private Vector3 scrollSpeed = new Vector3(3, 0, 0);
    private readonly Vector2 leftPivot = new Vector2(0f, 0.5f);
    private readonly Vector2 centerPivot = new Vector2(0.5f, 0.5f);

    private float outLeftPosX;
    private float outRightPosX;

    public RectTransform mRectTranform;
    public RectTransform text1Rect;
    public RectTransform text2Rect;

    private bool isIntial;
    private bool draging;
    private CoroutineHandle handle;

    public void Roll(string str)
    {
        // The edge and centre points are taken once, in world space, on the first call.
        if (!isIntial)
        {
            var corners = new Vector3[4];
            // 0 左下 1 左上 2 右上 3 右下
            mRectTranform.GetWorldCorners(corners);
            // Midpoint of the left edge, where a left-pivoted copy starts.
            startTextPos = (corners[0] + corners[1]) * 0.5f;
            // Midpoint of the diagonal, which is the rect's centre, used for text that fits.
            centerPos = (corners[0] + corners[2]) * 0.5f;
            isIntial = true;
        }

        text1.text = string.Empty;
        text2.text = string.Empty;

        // Stops the previous loop first, also for an empty string. Otherwise two Rolling coroutines
        // would each move the text every frame, or the old one would go on with the cleared text.
        Timing.KillCoroutines(handle);
        needScroll = false;

        if (string.IsNullOrEmpty(str))
        {
            return;
        }

        // The left pivot makes the position below put the text's left edge on the box's left edge.
        text1Rect.pivot = leftPivot;
        text1.text = str;
        // Measured after the text is assigned, so the sizes follow the new string.
        textPreferWidth = text1.preferredWidth;
        text1Rect.position = startTextPos;
        var size = new Vector2(textPreferWidth, mRectTranform.rect.height);
        text1Rect.sizeDelta = size;

        if (textPreferWidth > mRectTranform.rect.width)
        {
            needScroll = true;

            text2.text = str;
            text2Rect.sizeDelta = size;
            // The copies start width + 500 apart: for an 800-unit text, text2 starts 1300 units
            // right of text1.
            text2.transform.position = text1.transform.position + new Vector3(textPreferWidth + TEXT_OFFSET, 0, 0);

            // A left-pivoted copy has fully left the box once its x is below outLeftPosX.
            // outRightPosX is the matching bound for dragging right.
            outLeftPosX = startTextPos.x - textPreferWidth;
            outRightPosX = startTextPos.x + textPreferWidth;
            handle = Timing.RunCoroutine(Rolling());
        }
        else
        {
            needScroll = false;
            // Centring switches the pivot back, since Roll sets the left pivot on every call.
            text1Rect.pivot = centerPivot;
            text1Rect.position = centerPos;
        }
    }

    /// <summary>
    /// Clearing needScroll ends the Rolling loop at its next condition check.
    /// </summary>
    void OnDestroy()
    {
        needScroll = false;
        draging = false;
    }

    private IEnumerator<float> Rolling()
    {
        yield return Timing.WaitForSeconds(3f);

        while (needScroll)
        {
            // Waits one frame per pass, so the speed is 3 units per frame and depends on frame
            // rate.
            yield return 0;

            if (!draging)
            {
                text1Rect.position -= scrollSpeed;
                text2Rect.position -= scrollSpeed;

                // At most one copy jumps per frame, and it lands width + 500 behind the other,
                // keeping the spacing.
                if (text1.transform.position.x < outLeftPosX)
                {
                    text1Rect.position = text2Rect.position + new Vector3(textPreferWidth + TEXT_OFFSET, 0, 0);
                }
                else if (text2.transform.position.x < outLeftPosX)
                {
                    text2Rect.position = text1Rect.position + new Vector3(textPreferWidth + TEXT_OFFSET, 0, 0);
                }
            }
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!needScroll)
        {
            return;
        }

        // Only x is copied; dragDetla's y and z stay 0, so a drag never moves the text vertically.
        dragDetla.x = eventData.delta.x;

        text1Rect.position += dragDetla;
        text2Rect.position += dragDetla;

        // The direction of this event's motion decides which bound is tested.
        if (eventData.delta.x >= 0)
        {
            if (text1.transform.position.x > outRightPosX)
            {
                text1Rect.position = text2Rect.position - new Vector3(textPreferWidth + TEXT_OFFSET, 0, 0);
            }
            else if (text2.transform.position.x > outRightPosX)
            {
                text2Rect.position = text1Rect.position - new Vector3(textPreferWidth + TEXT_OFFSET, 0, 0);
            }
        }
        else
        {
            if (text1.transform.position.x < outLeftPosX)
            {
                text1Rect.position = text2Rect.position + new Vector3(textPreferWidth + TEXT_OFFSET, 0, 0);
            }
            else if (text2.transform.position.x < outLeftPosX)
            {
                text2Rect.position = text1Rect.position + new Vector3(textPreferWidth + TEXT_OFFSET, 0, 0);
            }
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        draging = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        draging = false;
    }
}
