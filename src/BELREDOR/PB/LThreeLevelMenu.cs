/*
 * Drives a menu panel made of two collapsible sections stacked above a recycled scroll list, and
 * turns taps, drags and long presses on list items into scene elements. Expanding or collapsing a
 * section resizes its mask and parent, tweens the sections below it to new anchored Y positions
 * through lazily built LMoveRectTransform wrappers, and then recomputes the list height from the
 * space left over. ShowAll collapses the other section before expanding one, so it never leaves
 * both sections expanded. Item thumbnails load asynchronously and are applied only while the item
 * still shows the same model. The long-press highlight and its subscriptions are static fields,
 * and drag icons come from a singleton pool, so all of them are shared by every instance.
 */
using BELREDOR.Misc;
using BELREDOR.Net.Http;
using BELREDOR.Net.Json;
using UnityEngine;
using UniRx;
using BELREDOR;
using System;
using UnityEngine.UI;
using DG.Tweening;

namespace BELREDOR.PB
{
    public class LThreeLevelMenu : MonoBehaviour
    {

        /// <summary>
        /// References for the first collapsible section; firstHideSize is its collapsed mask
        /// height, and only content taller than it shows the toggle button.
        /// </summary>
        [Header("First")]
        [SerializeField]
        protected LMenulayout firstlayout;
        //mask
        [SerializeField]
        protected RectTransform maskFirstRectTransform;
        //content
        [SerializeField]
        protected RectTransform conentFirstRectTransform;
        //父级
        [SerializeField]
        protected RectTransform firstRectTransform;
        [SerializeField]
        protected Button firstButton;
        [SerializeField]
        protected RectTransform firstButtonSprite;
        [SerializeField]
        protected float firstHideSize;


        /// <summary>
        /// Same layout for the second section; secondHideSize is its collapsed height.
        /// </summary>
        [Header("Second")]
        [SerializeField]
        protected LMenulayout Secondlayout;
        //mask
        [SerializeField]
        protected RectTransform maskSecondRectTransform;
        //content
        [SerializeField]
        protected RectTransform conentSecondRectTransform;
        //父级
        [SerializeField]
        protected RectTransform SecondRectTransform;
        [SerializeField]
        protected Button SecondButton;
        [SerializeField]
        protected RectTransform SecondButtonSprite;
        [SerializeField]
        protected float secondHideSize;

        /// <summary>
        /// The third section is the scroll list; its parent and mask are resized after toggles so
        /// the list fills what the two sections leave.
        /// </summary>
        [Header("Third")]
        [SerializeField]
        protected LLoopCreatGameObject loopCreatGameObject;
        //父级
        [SerializeField]
        protected RectTransform ThirdRectTransform;
        //mask
        [SerializeField]
        protected RectTransform maskThirdRectTransform;
        /// <summary>
        /// Instantiated once, on the first long press, into the shared LongImage.
        /// </summary>
        [SerializeField]
        protected GameObject LongImageProfable;
        [SerializeField]
        protected Color longClickSelectColor;
        [SerializeField]
        protected Color longClickNoSelectColor;
        /// <summary>
        /// Cache for MScroll, filled on first access.
        /// </summary>
        UnityEngine.UI.ScrollRect mScroll;
        /// <summary>
        /// Static, so one highlight is shared by every menu instance and moved to whichever item
        /// was long-pressed last.
        /// </summary>
        public static RawImage LongImage;
        public static RectTransform LongImageRectTransform;
        /// <summary>
        /// The tap and blank-tap subscriptions of the last long press on the shared LongImage. A
        /// new long press disposes them, so a tap acts for the item pressed last only.
        /// </summary>
        public static IDisposable LongImageClick, LongImageBlankClick;

        LMoveRectTransform firstMoveRectTransform;
        LMoveRectTransform secondMoveRectTransform;
        LMoveRectTransform thirdMoveRectTransform;


        protected UnityEngine.UI.ScrollRect MScroll
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed ScrollRect as missing, so
                // the lookup runs again then, and on every access while GetComponent finds none.
                if (mScroll == null)
                {
                    // The ScrollRect is looked up on the parent of the list's own object;
                    // EeventTriggter hands it to the drag observable.
                    mScroll = loopCreatGameObject.transform.parent.GetComponent<ScrollRect>();
                }
                return mScroll;
            }
        }

        protected LMoveRectTransform FirstMoveRectTransform
        {
            get
            {
                // The wrappers are built on first use, so the serialized RectTransforms must be
                // assigned before any show or hide call.
                if (firstMoveRectTransform == null)
                {
                    firstMoveRectTransform = new LMoveRectTransform(firstRectTransform);
                }
                return firstMoveRectTransform;
            }
        }

        protected LMoveRectTransform SecondMoveRectTransform
        {
            get
            {
                if (secondMoveRectTransform == null)
                {
                    secondMoveRectTransform = new LMoveRectTransform(SecondRectTransform);
                }
                return secondMoveRectTransform;
            }
        }

        protected LMoveRectTransform ThirdMoveRectTransform
        {
            get
            {
                if (thirdMoveRectTransform == null)
                {
                    thirdMoveRectTransform = new LMoveRectTransform(ThirdRectTransform);
                }
                return thirdMoveRectTransform;
            }
        }

        protected int LoadPageID = 1;

        /// <summary>
        /// Which section is expanded; ShowAll reads them to collapse the other section first.
        /// </summary>
        protected bool isFirstShowAll;
        protected bool isSecondShowAll;

        protected float conentFirstRectTransformY;
        protected float conentSecondRectTransformY;

        /// <summary>
        /// The item each collapsed section scrolls to; HideAll dereferences them whenever content
        /// is taller than the hide size, so they must be set before then.
        /// </summary>
        protected RectTransform firstRect;
        protected RectTransform secondRect;

        /// <summary>
        /// Each public toggle only forwards its section's serialized references to the shared
        /// ShowAll or HideAll.
        /// </summary>
        public virtual void ShowFirstAll()
        {
            ShowAll(AllShowType.First, firstHideSize, firstButtonSprite, firstButton, conentFirstRectTransform, maskFirstRectTransform);
        }

        public virtual void HideFirstAll()
        {
            HideAll(AllShowType.First, firstHideSize, firstButtonSprite, firstButton, conentFirstRectTransform, maskFirstRectTransform);
        }

        public virtual void ShowSecondAll()
        {
            ShowAll(AllShowType.Second, secondHideSize, SecondButtonSprite, SecondButton, conentSecondRectTransform, maskSecondRectTransform);
        }

        public virtual void HideSecondAll()
        {
            HideAll(AllShowType.Second, secondHideSize, SecondButtonSprite, SecondButton, conentSecondRectTransform, maskSecondRectTransform);
        }

        /// <summary>
        /// Expands a section to its full content height when the content exceeds hideSize;
        /// otherwise it only hides the toggle button and moves nothing, leaving the list size as it
        /// was.
        /// </summary>
        void ShowAll(AllShowType type, float hideSize, RectTransform sprite, Button button, RectTransform content, RectTransform mask)
        {
            // A Y scale of -1 flips the button's icon vertically while expanded; HideAll sets it
            // back to 1.
            sprite.localScale = new Vector3(1, -1, 1);
            if (content.rect.height > hideSize)
            {
                //显示按钮
                button.gameObject.SetActive(true);
                //box盒子
                Text text = button.transform.GetComponentInChildren<Text>();
                // Label shown while the section is expanded; HideAll swaps in the other label.
                text.text = "收起";
                //显示
                Vector2 size = content.sizeDelta;
                //设置展开区域
                mask.sizeDelta = size;
                // The parent gets 60 more than the mask: with content 400 high the mask becomes
                // 400, the parent 460, the second section moves to -476 and the third to -(492 +
                // second section height).
                size.y += 60;
                switch (type)
                {
                    case AllShowType.First:
                        //设置父级
                        if (isSecondShowAll)
                        {
                            // Collapses the second section before the first section's own
                            // positions are set, which keeps only one section expanded.
                            HideSecondAll();
                        }
                        //设置展开区域
                        firstRectTransform.sizeDelta = size;
                        //向下移动60刚刚好高度 设置content坐标
                        content.DOLocalMoveY(0, 0.3f);
                        // Positions are negative anchored Y values; 16 is added below the first
                        // section and 32 above the third.
                        SecondMoveRectTransform.DOAnchorPosY((size.y + 16) * -1, 0.3f);
                        //下个RectTransform 位置改变
                        ThirdMoveRectTransform.DOAnchorPosY((size.y + 32 + SecondRectTransform.rect.height) * -1, 0.3f);
                        isFirstShowAll = true;
                        break;
                    case AllShowType.Second:
                        if (isFirstShowAll)
                        {
                            // This collapse also records firstHeight, which the third section's
                            // position below depends on.
                            HideFirstAll();
                        }
                        SecondRectTransform.sizeDelta = size;
                        content.DOLocalMoveY(0, 0.3f);
                        //下个RectTransform 位置改变
                        ThirdMoveRectTransform.DOAnchorPosY((size.y + 32 + firstHeight) * -1, 0.3f);
                        isSecondShowAll = true;
                        break;
                }
                // The list takes the height left out of 1226 after both sections and 32: sections
                // 460 and 300 high leave 1226 - 460 - 300 - 32 = 434.
                ThirdRectTransform.sizeDelta = new Vector2(ThirdRectTransform.rect.width, 1226 - firstRectTransform.rect.height - SecondRectTransform.rect.height - 32);
                // The list mask is kept the same size as its parent.
                maskThirdRectTransform.sizeDelta = ThirdRectTransform.sizeDelta;
            }
            else
            {
                button.gameObject.SetActive(false);
            }
        }

        protected bool firstIsLast;
        protected bool secondIsLast;

        /// <summary>
        /// Height of the first section after its last collapse; the Second cases place the third
        /// section with it.
        /// </summary>
        float firstHeight;


        /// <summary>
        /// 数据隐藏
        /// </summary>
        /// <param name="type"></param>
        /// <param name="hideSize"></param>
        /// <param name="sprite"></param>
        /// <param name="button"></param>
        /// <param name="content"></param>
        /// <param name="mask"></param>
        void HideAll(AllShowType type, float hideSize, RectTransform sprite, Button button, RectTransform content, RectTransform mask)
        {
            //设置图片状态
            sprite.localScale = new Vector3(1, 1, 1);
            // Collapses a section: content taller than hideSize is clipped to a hideSize-high mask
            // with the toggle button left visible, while shorter content takes its full height and
            // the button is hidden.
            if (content.rect.height > hideSize)
            {
                //显示按钮
                button.gameObject.SetActive(true);
                //box盒子
                Text text = button.transform.GetComponentInChildren<Text>();
                text.text = "展开";
                //设置展开区域
                mask.sizeDelta = new Vector2(mask.rect.width, hideSize);
                Vector2 size = mask.sizeDelta;
                // As in ShowAll the parent gets 60 more than the mask, so with hideSize 200 the
                // parent becomes 260 and the second section moves to -276.
                size.y += 60;
                switch (type)
                {
                    case AllShowType.First:
                        //设置父级
                        firstRectTransform.sizeDelta = size;
                        //记录之前的高度
                        firstHeight = size.y;
                        //content 设置坐标
                        if (firstIsLast)
                        {
                            // Scrolls the content so the tracked item stays in the clipped view:
                            // an item at local Y -250 and 50 high moves the content to 250 - 50 =
                            // 200, or to 250 - 100 - 30 = 120 when firstIsLast is set.
                            conentFirstRectTransform.DOLocalMoveY(Mathf.Abs(firstRect.localPosition.y) - firstRect.rect.height * 2 - 30, 0.3f);
                        }
                        else
                        {
                            conentFirstRectTransform.DOLocalMoveY(Mathf.Abs(firstRect.localPosition.y) - firstRect.rect.height, 0.3f);
                        }
                        SecondMoveRectTransform.DOAnchorPosY((size.y + 16) * -1, 0.3f);
                        //下个RectTransform 位置改变
                        ThirdMoveRectTransform.DOAnchorPosY((size.y + 32 + SecondRectTransform.rect.height) * -1, 0.3f);
                        isFirstShowAll = false;
                        break;
                    case AllShowType.Second:
                        // Only the second section's mask is tweened back to local Y 0 here.
                        mask.DOLocalMoveY(0, 0.3f);
                        //设置父级
                        SecondRectTransform.sizeDelta = size;
                        //content 设置坐标
                        if (secondIsLast)
                        {
                            conentSecondRectTransform.DOLocalMoveY(Mathf.Abs(secondRect.localPosition.y) - secondRect.rect.height * 2 - 30, 0.3f);
                        }
                        else
                        {
                            conentSecondRectTransform.DOLocalMoveY(Mathf.Abs(secondRect.localPosition.y) - secondRect.rect.height, 0.3f);
                        }
                        //下个RectTransform 位置改变
                        ThirdMoveRectTransform.DOAnchorPosY((size.y + 32 + firstHeight) * -1, 0.3f);
                        isSecondShowAll = false;
                        break;
                }

            }
            else
            {
                // Content that fits needs no toggle: mask and parent take the content size with no
                // extra 60, and the content is not moved.
                button.gameObject.SetActive(false);
                Vector2 size = content.sizeDelta;
                mask.sizeDelta = size;
                switch (type)
                {
                    case AllShowType.First:
                        firstRectTransform.sizeDelta = size;
                        //记录之前的高度
                        firstHeight = size.y;
                        SecondMoveRectTransform.DOAnchorPosY((size.y + 16) * -1, 0.3f);
                        ThirdMoveRectTransform.DOAnchorPosY((size.y + 32 + SecondRectTransform.rect.height) * -1, 0.3f);
                        isFirstShowAll = false;
                        break;
                    case AllShowType.Second:
                        //设置父级
                        SecondRectTransform.sizeDelta = size;
                        //下个RectTransform 位置改变
                        ThirdMoveRectTransform.DOAnchorPosY((size.y + 32 + firstHeight) * -1, 0.3f);
                        isSecondShowAll = false;
                        break;
                }
            }

            // Runs on both branches, unlike ShowAll, which resizes the list only when it expands.
            ThirdRectTransform.sizeDelta = new Vector2(ThirdRectTransform.rect.width, 1226 - firstRectTransform.rect.height - SecondRectTransform.rect.height - 32);
            maskThirdRectTransform.sizeDelta = ThirdRectTransform.sizeDelta;
        }




        /// <summary>
        /// Fills a list item from its model: the thumbnail is requested over HTTP, and the name is
        /// written only when non-empty, so an empty name keeps the item's previous text.
        /// </summary>
        protected virtual void ShowUI(AssetModel model, RectTransform rect)
        {
            HttpHelper.LoadTexture(model.thum_url, (Texture2D tex) =>
            {
                // The load completes later, so the item may already be destroyed, or recycled for
                // another item, by then.
                if (rect != null && loopCreatGameObject.Shows(rect, model))
                {
                    //赋值图片
                    if (tex != null)
                    {
                        // Reached only with a non-null texture; a null one leaves the previous
                        // picture in place.
                        rect.Find("Picture").GetComponent<RawImage>().texture = tex;
                    }
                    //赋值名字
                    if (!string.IsNullOrEmpty(model.name))
                    {
                        rect.Find("Name").GetComponent<Text>().text = model.name;
                    }
                }
            }
                , (string err) =>
                {
                    // On failure the item gets the shared default texture, under the same
                    // still-showing check as on success.
                    Debug.LogWarning("图片加载失败！");
                    if (rect != null && loopCreatGameObject.Shows(rect, model))
                    {
                        rect.Find("Picture").GetComponent<RawImage>().texture = ConstValues.DefaultTexture;
                    }
                }, 0);

        }

        /// <summary>
        /// Moves the shared highlight over the long-pressed item and draws it above the other list
        /// children.
        /// </summary>
        protected virtual void LongClick(AssetModel model, RectTransform rect)
        {
            //先改变子父级，再改变顺序
            Debug.Log("长按加载" + model.name);
            // Ends the tap handlers of the previous long press before the highlight moves.
            LongImageClick?.Dispose();
            LongImageBlankClick?.Dispose();
            if (LongImage == null)
            {
                // Created only once, under the first item pressed; later presses reactivate the
                // same object.
                GameObject highlight = GameObject.Instantiate(LongImageProfable, rect);
                LongImage = highlight.GetComponent<RawImage>();
                LongImageRectTransform = highlight.GetComponent<RectTransform>();
            }
            else
            {
                LongImageRectTransform.gameObject.SetActive(true);
            }
            // Parenting to the item first lets zeroed offsets fit the highlight to that item's
            // anchor rect; each pair of lines below zeroes one offset, Y then X.
            LongImageRectTransform.SetParent(rect);
            LongImageRectTransform.offsetMax = new Vector2(LongImageRectTransform.offsetMax.x, 0);
            LongImageRectTransform.offsetMax = new Vector2(0, LongImageRectTransform.offsetMax.y);
            LongImageRectTransform.offsetMin = new Vector2(LongImageRectTransform.offsetMin.x, 0);
            LongImageRectTransform.offsetMin = new Vector2(0, LongImageRectTransform.offsetMin.y);
            // SetParent keeps world position by default, so the highlight stays over the item
            // while becoming a child of the list, and last sibling draws it on top.
            LongImageRectTransform.SetParent(loopCreatGameObject.transform);
            LongImageRectTransform.SetAsLastSibling();
        }

        /// <summary>
        /// Does nothing in this class; it is virtual so derived menus can fill it.
        /// </summary>
        protected virtual void OnInitializeItem(GameObject item, int wrapIndex, int realIndex)
        {

        }


        /// <summary>
        /// Takes an icon from the shared IconPool, puts it last under the object named
        /// ThemePanelManagel so it draws over that object's other children, and gives it the item's
        /// picture; GameObject.Find runs on every call and returns null if no active object has
        /// that name.
        /// </summary>
        public static RectTransform CreatGame(RectTransform rect)
        {
            GameObject icon = SingletonNotMono<IconPool>.Instance.Get();
            icon.transform.SetParent(GameObject.Find("ThemePanelManagel").transform);
            icon.transform.SetAsLastSibling();
            icon.GetComment<RawImage>().texture = rect.Find("Picture").GetComponent<RawImage>().texture;
            return icon.GetComment<RectTransform>();
        }


        /// <summary>
        /// Wires one list item's drag, tap and long press to element creation. baseModel.Value is
        /// read when each event fires, so a recycled item adds whatever model it shows at that
        /// moment.
        /// </summary>
        protected virtual void EeventTriggter(IReactiveProperty<AssetModel> baseModel,
            UnityEngine.EventSystems.UIBehaviour comment)
        {
            RawImage image = comment.GetComponent<RawImage>();
            // The drag uses a CreatGame icon as its moving proxy and returns it to the pool
            // through the release callback; the emitted position then places the new element.
            comment.OnHorizontalDragAddVerticalSlideDragAsObservable(MScroll, (RectTransform rect) =>
            {
                return CreatGame(rect);
            }, (RectTransform target) =>
            {
                SingletonNotMono<IconPool>.Instance.Release(target.gameObject);
            }).Subscribe((data) =>
            {
                SingletonNotMono<LElementManage>.Instance.AddElement(baseModel.Value, data.position
                            , image.transform.Find("Picture").GetComponent<RawImage>().texture, null);
            }).AddTo(comment.gameObject);
            comment.OnHorizontalDragAddVerticalSlideClickAsObservable().Subscribe((data) =>
            {
                // Both bounds are ints, so Unity's integer Range applies with an exclusive
                // maximum: on a 1920 wide screen x lies in 860 to 1059.
                float x = UnityEngine.Random.Range(Screen.width / 2 - 100, Screen.width / 2 + 100);
                float y = UnityEngine.Random.Range(Screen.height / 2 - 100, Screen.height / 2 + 100);
                SingletonNotMono<LElementManage>.Instance.AddElement(baseModel.Value, new Vector2(x, y),
                    comment.transform.Find("Picture").GetComponent<RawImage>().texture, null);

            }).AddTo(comment.gameObject);
            comment.OnHorizontalDragAddVerticalSlideLongClickAsObservable().Subscribe((data) =>
            {
                // The long press hands over the item's RectTransform so the highlight can be
                // fitted to it.
                LongClick(baseModel.Value, comment.GetComponent<RectTransform>());
            }).AddTo(image.gameObject);
        }
    }
}
