/*
 * Makes a thumbnail icon in a scroll list pass its drag events on to the ScrollRect, so dragging
 * on an icon scrolls the list. A click without a drag activates the thumbnail object registered
 * for target.
 */
using BELREDOR.Courseware;
using BELREDOR.Dialogue;
using BELREDOR.PB;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 带ThumItem的素材翻页点击脚本
/// </summary>
public class TopPageIconTrigger : ItemTrigger
{
    public ScrollRect scrollRect;
    public GameObject target;

    public void Init(GameObject target, ScrollRect scroll)
    {
        scrollRect = scroll;
        this.target = target;
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        // OnPointerClick returns while draging is set, so a drag is not taken as a click.
        draging = true;
        if (scrollRect != null)
        {
            scrollRect.OnBeginDrag(eventData);
        }
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if (scrollRect != null)
        {
            scrollRect.OnDrag(eventData);
        }
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        draging = false;
        if (scrollRect != null)
        {
            scrollRect.OnEndDrag(eventData);
        }
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (draging)
        {
            return;
        }
        if (target != null)
        {
            // Looks up the thumbnail object for target in LThumManage; if none is found the click
            // does nothing.
            LThumGameObject lThumGameObject = SingletonNotMono<LThumManage>.Instance.GetThumGameObject(target);
            if (lThumGameObject != null)
            {
                lThumGameObject.OnClick(false);
            }
        }
    }      
}
