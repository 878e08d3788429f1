/*
 * Handles pointer input on an asset placed on a page: dragging moves it, a single click selects it
 * or brings it to the front, and a quick second click opens its pose menu. Each handler first
 * works out which transform the input acts on. For a Dynamic asset inside a group that is the
 * grandparent, for other group items or a lone Dynamic asset it is the parent, and otherwise it is
 * the object itself. The start and end of a drag go through onBeignDrag and onEndDrag so the move
 * becomes one undo step. The drag end also sets CoursewareManager.IsAlter, which TopMenus reads
 * when quitting or saving. The multi-select and alpha-setting modes held by AssetsOperateManager
 * redirect clicks and drags to those tools.
 */
using BELREDOR.Dialogue;
using BELREDOR.Misc;
using BELREDOR.PB;
using BELREDOR.Service;
using BELREDOR.Courseware;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
	public class AssetItemTrigger :UITouchBase, IBeginDragHandler, IDragHandler, IEndDragHandler,ISingleClickHander,IDoubleClickHandler
	{
        /// <summary>
        /// Decides how the target transform is resolved and which menus a click opens; Dynamic and
        /// InterImage take their own branches below.
        /// </summary>
        [SerializeField]
        private AssetType interType;

        public AssetType InterType
        {
            get
            {
                return interType;
            }

            set
            {
                interType = value;
            }
        }

        RawImage image;
        AssetItemTrigger itemTrigger;

        /// <summary>
        /// Shared by every instance; by default it forwards to ActiveItemMenu. The clicks below
        /// pass whether this is a group item and whether interType is Dynamic.
        /// </summary>
        public static UnityAction<AssetItemTrigger,bool,bool> activeItem = (trigger, isGroup, isSub) => ActiveItemMenu.Instance.ActiveItem(trigger, isGroup, isSub);

        /// <summary>
        /// Unscaled time of the last click that did not complete a double click; it is reset to 0
        /// after a double click.
        /// </summary>
        float previousClickTime = 0;
        /// <summary>
        /// Set when the asset sits inside a group, which moves the resolved target one level up.
        /// </summary>
        public bool isGroupItem;
        /// <summary>
        /// A locked asset refuses all drag handling, but the click handlers do not check it.
        /// </summary>
        public bool isLock;
        /// <summary>
        /// True only between a begin-drag on a member of the multi-selection and the matching
        /// end-drag; while it is set, OnDrag moves the whole selection instead of this asset.
        /// </summary>
        bool mulDraging;

        public int categoryId;
        /// <summary>
        /// Supplies properties for a Dynamic double click and the sound for a Dynamic single click;
        /// the other paths call GetComponent&lt;AInterBase&gt; instead.
        /// </summary>
        public AInterBase interBase;

        /// <summary>
        /// A drag of the element the trigger resolves to is one undo step: its start and end go to
        /// LElementManage.
        /// </summary>
        public UnityAction<Transform> onBeignDrag = target => LElementManage.Instance.TransformStartElement(target.GetComponent<AInterBase>());
        public UnityAction<Transform> onDrag;
        public UnityAction<Transform> onEndDrag = target => LElementManage.Instance.TransformEndElement(target.GetComponent<AInterBase>());
        public UnityAction<Transform> onSingleClick;
        public UnityAction<Transform> onDoubleClick;
        public void OnBeginDrag(PointerEventData eventData)
        {
            // Returns before onBeignDrag, and OnDrag and OnEndDrag also return early when locked,
            // so no unmatched undo start or end is recorded.
            if (isLock)
            {              
				DialogueManager.Instance.OpenDialogue(EnumDialogue.Recommend);
				DialogueManager.Instance.ShowDetail(EnumDialogue.Recommend, 0, "当前素材<color=#1C86EE>已锁定</color>，无法移动。\n <color=#1C86EE>请解锁</color>后重试");
				return;
            }
            // A group move starts only when the resolved target is already in the multi-selection;
            // dragging an unselected asset in that mode still moves just that asset.
            if (AssetsOperateManager.Instance.MultiSelect)
            {
                Transform currentTran = transform;
                if (isGroupItem)
                {
                    currentTran = interType == AssetType.Dynamic ? transform.parent.parent : transform.parent;
                }
                else if (interType == AssetType.Dynamic)
                {
                    currentTran = transform.parent;
                }
                if (AssetsOperateManager.Instance.mulSelectObject.Contains(currentTran))
                {
                    mulDraging = true;
                }
            }
            // Open panels are closed only outside the multi-select and alpha modes; in those modes
            // they are left as they are.
            if (!AssetsOperateManager.Instance.MultiSelect && !AssetsOperateManager.Instance.SetingAlpha)
            {
                OnTouchDetect(compatiblePanel);
            }
            if (onBeignDrag != null)
            {
                if (isGroupItem)
                {
                    if (interType == AssetType.Dynamic)
                    {
                        onBeignDrag(transform.parent.parent);
                    }
                    else
                    {
                        onBeignDrag(transform.parent);
                    }
                }
                else if (interType == AssetType.Dynamic)
                {
                    onBeignDrag(transform.parent);
                }
                else
                {
                    onBeignDrag(transform);
                }
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (isLock)
            {
                return;
            }
            if (mulDraging)
            {
                // MoveAll receives the same per-event pointer delta that the single-asset branches
                // below add to position.
                AssetsOperateManager.Instance.MoveAll(eventData.delta);
            }
            else if (isGroupItem)
            {
                if (interType == AssetType.Dynamic)
                {
                    transform.parent.parent.position += (Vector3)eventData.delta;
                }
                else
                {
                    transform.parent.position += (Vector3)eventData.delta;
                }
            }
            else if (InterType == AssetType.Dynamic)
            {
                transform.parent.position += (Vector3)eventData.delta;
            }
            else
            {
                transform.position += (Vector3)eventData.delta;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (isLock)
            {
                return;
            }
            // Cleared first so the next drag checks multi-selection membership again.
            mulDraging = false;
            // Marks the courseware as changed, so TopMenus asks before quitting and re-renders the
            // thumbnail on save.
            CoursewareManager.IsAlter = true;
            // Must resolve the same target as OnBeginDrag so that LElementManage pairs the start
            // and end on one element.
            if (onEndDrag != null)
            {
                if (isGroupItem)
                {
                    if (interType == AssetType.Dynamic)
                    {
                       onEndDrag(transform.parent.parent);
                    }
                    else
                    {
                        onEndDrag(transform.parent);
                    }
                }
                else if (interType == AssetType.Dynamic)
                {
                    onEndDrag(transform.parent);
                }
                else
                {
                   onEndDrag(transform);
                }
            }
        }

        public void OnDoubleClick(PointerEventData eventData)
        {

            OnTouchDetect(compatiblePanel);
            // For a group item, curTransform.parent is the group. A Dynamic asset in a group
            // resolves to asset, then parent, then group, which matches the drag target.
            Transform curTransform = interType == AssetType.Dynamic ? transform.parent : transform;
            if (isGroupItem)
            {
                AssetsOperateManager.Instance.activeTranform = curTransform.parent;
                // Passes the group's own AssetItemTrigger with AssetType.InterGroup and no
                // properties, so the menu acts on the whole group.
                PoseMenu.Instance.ActiveAsset(curTransform.parent.position, AssetType.InterGroup, curTransform.parent.GetComponent<AssetItemTrigger>(), null);
            }
            else if (interType == AssetType.Dynamic)
            {
                AssetsOperateManager.Instance.activeTranform = curTransform;
                PoseMenu.Instance.ActiveAsset(curTransform.position, interType, this,interBase.Properties());
            }
            else
            {
                AssetsOperateManager.Instance.activeTranform = this.transform;
                PoseMenu.Instance.ActiveAsset(transform.position, interType, this, GetComponent<AInterBase>().Properties());
            }
        }

        public void OnSingleClick(PointerEventData eventData)
        {
            // The default target is the parent for group items and Dynamic assets and this object
            // otherwise; in multi-select mode a Dynamic group item is lifted one more level, to
            // the group.
            Transform currentTransform = isGroupItem || interType == AssetType.Dynamic ? transform.parent : transform;

            // In multi-select or alpha mode the click goes only to that tool and leaves
            // previousClickTime alone, so it never starts a double click.
            if (AssetsOperateManager.Instance.MultiSelect)
            {
                if (isGroupItem && interType == AssetType.Dynamic)
                {
                    currentTransform = currentTransform.parent;
                }
                AssetsOperateManager.Instance.AddMulSelectList(currentTransform);
            }
            else if (AssetsOperateManager.Instance.SetingAlpha)
            {
                AssetsOperateManager.Instance.ActiveAlphaTransform(currentTransform);
            }
            else
            {
                float currentTime = Time.unscaledTime;
                // For example, clicks at 5.0 s and 5.2 s count as a double click when
                // DOUBLE_INTERVAL is above 0.2. The first of those clicks has already run the
                // single-click actions below.
                if (currentTime - previousClickTime < ConstValues.DOUBLE_INTERVAL)
                {
                    OnDoubleClick(eventData);
                    // Resetting to 0 makes a third quick click start a new pair instead of opening
                    // the pose menu again.
                    previousClickTime = 0;
                }
                else
                {
                    previousClickTime = currentTime;
                    OnTouchDetect(compatiblePanel);

                    if (isGroupItem)
                    {
                        if (activeItem != null)
                        {
                            activeItem(this, true, interType == AssetType.Dynamic);
                        }
                        if (interType == AssetType.Dynamic)
                        {
                            // Moves the group, not the asset, to the end of its sibling list,
                            // which in Unity UI draws it above its siblings.
                            currentTransform.parent.SetAsLastSibling();
                        }
                        else
                        {
                            currentTransform.SetAsLastSibling();
                        }
                    }
                    else
                    {
                        if (interType == AssetType.Dynamic)
                        {
                            activeItem(this, false, true);
                            RelateAssetMenu.Instance.ActiveRelatedAsset(currentTransform.GetComponent<AInterBynamic>());
                            AInterBynamic aInterBynamic = interBase as AInterBynamic;
                            if(aInterBynamic != null)
                            {
                                aInterBynamic.PlaySound();
                            }
                        }
                        else
                        {
                            activeItem(this, false, false);
                        }

                        // Raises this object within its own parent; for a Dynamic asset that is
                        // not the parent transform resolved above.
                        transform.SetAsLastSibling();

                        // Image assets also open the related-assets menu filtered by their
                        // category_id.
                        if (InterType == AssetType.InterImage)
                        {
                            RelateAssetMenu.Instance.ActiveRelatedAsset(GetComponent<AInterBase>().Properties().category_id);
                        }

                        if (onSingleClick != null)
                        {
                            onSingleClick(transform);
                        }
                    }
                }
            }
        }
    }
}
