/*
 * Builds a horizontal strip of page thumbnails for review and turns a tap on one into a page
 * change. LoadPageIcon is an MEC coroutine that lays the thumbnails out by hand from ZoomRatio and
 * sizes the content and its parent. It also forwards each thumbnail's drag events to the
 * ScrollRect, so the strip still scrolls when a drag starts on an image. GetCurrentIndex supplies
 * the page to enlarge, and previousPage and currentPageThum track the enlarged thumbnail and the
 * last page sent on.
 */
using DG.Tweening;
using MEC;
using BELREDOR.Courseware;
using BELREDOR.Misc;
using BELREDOR.PB;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace BELREDOR.PictureBooks.UI
{
  public class ReviewThum : MonoBehaviour
  {
    private readonly Vector3 normalScale = new Vector3(0.85f, 0.85f, 0.85f);
    private GameObject prefeb;
    [SerializeField]
    private RectTransform contentRect;
    [SerializeField]
    private ScrollRect scrollRect;
    private Transform previousPage;
    private Transform currentPageThum;

    public IEnumerator<float> LoadPageIcon(List<Texture> list)
    {
      // Copying the list keeps the layout tied to the textures passed in, even if the caller's
      // list changes during the one-frame wait.
      List<Texture> thumList = new List<Texture>();
      thumList.AddRange(list);
      yield return 0.0f;
      if (!this.prefeb)
        this.prefeb = Resources.Load("Prefabs/Top/top_page_icon_review") as GameObject;
      if (thumList.Count != 0)
      {
        float spaing = 18f * ConstValues.ZoomRatio;
        Vector2 primarySize = new Vector2(272f, 153f);
        Vector2 size = primarySize * ConstValues.ZoomRatio;
        float localPosY = 14f * ConstValues.ZoomRatio;
        float parentWidth = 1800f * ConstValues.ZoomRatio;
        // With ZoomRatio 1, thumbnail centers fall at 154, 444, 734 and so on. The first sits at
        // the spacing plus half a width (18 + 136), and each next one is a width plus the spacing
        // (290) further along.
        List<Vector3> localPosList = new List<Vector3>()
        {
          new Vector3(spaing + size.x * 0.5f, localPosY, 0.0f)
        };
        for (int index = 1; index < thumList.Count; ++index)
          localPosList.Add(localPosList[index - 1] + new Vector3(spaing + size.x, 0.0f, 0.0f));
        // Content width is 290 per thumbnail at ZoomRatio 1, and the parent takes that width up to
        // a cap of 1800. For example, 3 thumbnails give 870 and 10 give 1800.
        this.contentRect.sizeDelta = new Vector2((size.x + spaing) * thumList.Count, this.contentRect.sizeDelta.y);
        RectTransform parentRect = this.contentRect.parent.GetComponent<RectTransform>();
        if (this.contentRect.rect.width < parentWidth)
          parentRect.sizeDelta = new Vector2(this.contentRect.rect.width, parentRect.sizeDelta.y);
        else
          parentRect.sizeDelta = new Vector2(parentWidth, parentRect.sizeDelta.y);
        this.contentRect.localPosition = new Vector3(-parentRect.rect.width * 0.5f, 0.0f, 0.0f);
        int currentIndex = this.GetCurrentIndex();
        // The scroll position is the current index over the count, e.g. index 2 of 10 gives 0.2.
        float normalizedPosition = (float) currentIndex / thumList.Count;
        this.scrollRect.horizontalNormalizedPosition = normalizedPosition;
        for (int index = 0; index < thumList.Count; ++index)
        {
          GameObject ins = UnityEngine.Object.Instantiate<GameObject>(this.prefeb);
          RectTransform rect = ins.GetComponent<RectTransform>();
          FilletImage image = rect.GetComponent<FilletImage>();
          image.texture = thumList[index];
          rect.SetParent(this.contentRect);
          rect.sizeDelta = size;
          if (index == currentIndex)
          {
            rect.localScale = Vector3.one;
            this.previousPage = rect;
          }
          else
            rect.localScale = this.normalScale;
          rect.localPosition = localPosList[index];
          rect.GetComponentInChildren<Text>().text = (index + 1).ToString();
          rect.ResetChildren(ConstValues.ZoomRatio);
          TopPageIconTrigger pageIconTrigger = rect.GetComponent<TopPageIconTrigger>();
          // The prefab's own TopPageIconTrigger is removed, and the subscriptions below handle
          // this thumbnail's input instead.
          UnityEngine.Object.Destroy(pageIconTrigger);
          // One flag per thumbnail, captured by its closures, so a click is ignored while that
          // thumbnail's drag is in progress.
          bool isDrag = false;
          image.OnBeginDragAsObservable().Subscribe(eventData =>
          {
            this.scrollRect.OnBeginDrag(eventData);
            isDrag = true;
          });
          image.OnDragAsObservable().Subscribe(eventData => this.scrollRect.OnDrag(eventData));
          image.OnEndDragAsObservable().Subscribe(eventData =>
          {
            this.scrollRect.OnEndDrag(eventData);
            isDrag = false;
          });
          image.OnPointerClickAsObservable().Subscribe(eventData =>
          {
            if (!isDrag)
            {
              if (this.previousPage != null)
                this.previousPage.DOScale(this.normalScale, 0.2f);
              this.previousPage = image.transform;
              this.previousPage.DOScale(Vector3.one, 0.2f);
              // currentPageThum starts null, so the first tap always sends a page, even on the
              // thumbnail enlarged at load. Later taps on the same thumbnail only replay the scale
              // tween.
              if (this.currentPageThum != this.previousPage)
              {
                this.currentPageThum = this.previousPage;
                Texture texture = rect.GetComponent<FilletImage>().texture;
                // The page is found from the texture shown, and an empty id stops before
                // ThumClick.
                string pageIdByTexture = SingletonNotMono<LReviewThumManage>.Instance.GetPageIDByTexture(texture);
                if (string.IsNullOrEmpty(pageIdByTexture))
                  return;
                Singleton<LReviewpageCtrl>.Instance.ThumClick(pageIdByTexture);
              }
            }
          });
        }
      }
    }

    public int GetCurrentIndex()
    {
      // Linear search of the courseware's page_ids for the current page's id. Returns 0 when there
      // is no current page or the id is not found.
      int currentIndex = 0;
      if (CoursewareManager.CurrentPM != null)
      {
        for (int index = 0; index < CoursewareManager.CurrentCM.page_ids.Count; ++index)
        {
          if (CoursewareManager.CurrentCM.page_ids[index].Equals(CoursewareManager.CurrentPM.page_id))
            return currentIndex = index;
        }
      }
      return currentIndex;
    }
  }
}
