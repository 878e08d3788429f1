/*
 * Horizontal scroll list of guide items, with an add button kept as the last child of content. Any
 * scroll hides the delete button that a long press may have shown. AddBtnClick takes a pooled
 * item, places it just before the add button and numbers it. It registers with LElementManage,
 * whose callback fills in the text once the guide element is created. DestroyItem returns the
 * items to the pool.
 */
using BELREDOR.Misc;
using BELREDOR.PB;
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    public class YGuideContent : MonoBehaviour
    {
        public RectTransform content;
        public ScrollRect scrollRect;
        public RectTransform addBtn;
        void Start()
        {
            scrollRect.onValueChanged.AddListener(DeleteHide);
        }

        public void DeleteHide(Vector2 pos)
        {

            if (YGuideMenu.Instance.deleteGamgbject != null)
            {
                YGuideMenu.Instance.deleteGamgbject.SetActive(false);
            }


        }

        public void AddBtnClick()
        {
            int childCount = content.childCount;

            // Refuses to add while the item just before the add button still has no text. With
            // only the add button present there is nothing to check.
            if (childCount > 1 && content.GetChild(childCount - 2).GetComponent<YGuideItem>().guideText.text.Length == 0)
                return;

            var itemObject = LGameobjectPool.Instance.Get(ObjectType.EduGuideBtn);
            itemObject.transform.SetParent(content);

            var rect = itemObject.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(420 * ConstValues.ZoomRatio, 103 * ConstValues.ZoomRatio);
            YGuideItem item = itemObject.GetComment<YGuideItem>();
            YGuideMenu.Instance.UpDelete += item.SetItemIndex;

            // Example: [A, add] becomes [A, add, new] after SetParent. Moving the add button last
            // gives [A, new, add], so the new item is numbered 2.
            int siblingIndex = content.childCount - 1;

            addBtn.SetSiblingIndex(siblingIndex);
            item.guideText.fontSize = (int)(26 * ConstValues.ZoomRatio);
            item.indexText.fontSize = (int)(28 * ConstValues.ZoomRatio);

            item.indexText.text = (item.transform.GetSiblingIndex() + 1).ToString();

            // Once the guide element exists, the callback fills in the text, cut to 25 characters
            // plus "...", and stores the model.
            SingletonNotMono<LElementManage>.Instance.AddEduGuidGameObject((mode) =>
            {
                item.guideText.text = mode.text.Length > 25 ? mode.text.Substring(0, 25) + "..." : mode.text;
                item.guideModel = mode;
            });

            if(YGuideMenu.Instance.deleteGamgbject != null)
            {
                YGuideMenu.Instance.deleteGamgbject.SetActive(false);
            }

            // After 0.1 s, tweens the view to its right end over 0.2 s so the new item is visible.
            Observable.Timer(TimeSpan.FromSeconds(0.1f)).Subscribe(_ =>
            {
                scrollRect.DOHorizontalNormalizedPos(1, 0.2f, false);
            });
        }

        public void DestroyItem()
        {
            int childCount = content.childCount;
            // Runs childCount - 1 times, each time releasing whichever child is first. That is one
            // pass fewer than there are children, matching the single add button kept last.
            for (int index = 1; index < childCount; index++)
            {
                Transform childTrans = content.GetChild(0);
                if (childTrans != null)
                {
                    var item = childTrans.GetComponent<YGuideItem>();
                    if (item != null)
                        item.Release();
                    LGameobjectPool.Instance.Release(ObjectType.EduGuideBtn, childTrans.gameObject);
                }
            }
        }
    }
}
