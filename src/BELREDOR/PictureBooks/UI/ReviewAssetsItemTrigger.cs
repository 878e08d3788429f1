/*
 * Lets a review-screen asset be dragged around and tapped to play its sound. The drag callbacks
 * move the asset or one of its ancestors, and they keep a dragging flag that the click handler
 * reads.
 */
using BELREDOR.Misc;
using BELREDOR.PB;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
namespace BELREDOR.PictureBooks.UI
{
  public class ReviewAssetsItemTrigger : ItemTrigger
  {
    public AssetType interType;
    public AInterBase interBase;
    /// <summary>
    /// True only between OnBeginDrag and OnEndDrag, so a click that arrives in that span plays
    /// nothing.
    /// </summary>
    private bool isDraging;
    [HideInInspector]
    public bool isGroupItem;

    public override void OnBeginDrag(PointerEventData eventData)
    {
      this.isDraging = true;
    }

    public override void OnDrag(PointerEventData eventData)
    {
      // The moved transform climbs one level for grouping and one level for Dynamic. A grouped
      // Dynamic item moves its grandparent, a grouped other item or a lone Dynamic item moves its
      // parent, and a lone other item moves itself, each by the pointer delta.
      if (this.isGroupItem)
      {
        if (this.interType == AssetType.Dynamic)
          this.transform.parent.parent.position += (Vector3) eventData.delta;
        else
          this.transform.parent.position += (Vector3) eventData.delta;
      }
      else if (this.interType == AssetType.Dynamic)
        this.transform.parent.position += (Vector3) eventData.delta;
      else
        this.transform.position += (Vector3) eventData.delta;
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
      this.isDraging = false;
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
      if (this.isDraging)
        return;
      // A lone Dynamic asset plays through its AInterBynamic. Every other case needs a nonzero
      // soundId and a non-empty soundUrl from Properties().
      if (!this.isGroupItem && this.interType == AssetType.Dynamic)
      {
        AInterBynamic aInterBynamic = this.interBase as AInterBynamic;
        if (aInterBynamic == null)
          return;
        aInterBynamic.PlaySound();
      }
      else
      {
        Properties properties = this.interBase.Properties();
        if (properties.soundId == 0 || string.IsNullOrEmpty(properties.soundUrl))
          return;
        Singleton<SoundManager>.Instance.PlaySound(SoundType.Record, properties.soundId, properties.soundUrl);
      }
    }
  }
}
