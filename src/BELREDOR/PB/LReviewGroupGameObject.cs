/*
 * Represents a group element on a review page: a pooled GameObject with a RawImage and an
 * AinterGroup that holds other element objects as children. Recover and Creat both go through
 * CreatElement, which takes a pooled object unless one is already set, applies the model's matrix
 * and size, and calls back. Each of them then registers the group with the current page, sorts the
 * model's children by element_layer, names them by index and reparents them. SetLayerOrder later
 * reads those names back as layer offsets.
 */
namespace BELREDOR.PB
{
    using BELREDOR.Net.Json;
    using BELREDOR.PictureBooks.UI;
    using System;
    using System.Collections.Generic;
    using UniRx;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    /// <summary>
    /// 绘本预览组件
    /// </summary>
    public class LReviewGroupGameObject : LElementGamObject
    {
        /// <summary>
        /// AinterGroup on the root, read in CreatGameObject.
        /// </summary>
        public AinterGroup ainter_group;
        /// <summary>
        /// Children in layer order; Recover skips any child already in the list.
        /// </summary>
        public List<LElementGamObject> child_element_list = new List<LElementGamObject>();
        public LReviewGroupGameObject(Transform parent)
        {
            this.parent_transform = parent;
        }

        /// <summary>
        /// Returns the root to the pool under the group type and clears the reference. The children
        /// are not touched.
        /// </summary>
        private void Destory()
        {
            if (this.element_gameObect != null)
            {
                LGameobjectPool.Instance.Release(ObjectType.RevievGroup, this.element_gameObect);
                this.element_gameObect = null;
            }
        }

        /// <summary>
        /// A given target is used where it stands. Otherwise a pooled object is placed under the
        /// constructor's parent. Both paths read RawImage and AinterGroup from the root.
        /// </summary>
        public override void CreatGameObject(GameObject target = null)
        {
            if (target != null)
            {
                this.element_gameObect = target;
                this.element_rectTransform = this.element_gameObect.GetComponent<RectTransform>();
            }
            else
            {
                this.element_gameObect = LGameobjectPool.Instance.Get(ObjectType.RevievGroup);
                this.element_rectTransform = this.element_gameObect.GetComponent<RectTransform>();
                this.element_rectTransform.SetParent(this.parent_transform);
            }

            this.element_rawImage = this.element_gameObect.GetComponent<RawImage>();
            this.ainter_group = this.element_gameObect.GetComponent<AinterGroup>();
        }

        /// <summary>
        /// An existing root is reused, so a second call only reapplies the matrix and the Width and
        /// Height size.
        /// </summary>
        protected override void CreatElement(ElementModel emodel, UnityAction callback, UnityAction<string> error)
        {
            if (emodel is EGroupMpdel)
            {
                if (this.element_gameObect == null)
                {
                    this.CreatGameObject();
                }

                EGroupMpdel model = emodel as EGroupMpdel;
                this.element_id = model.element_id;
                this.page_id = model.page_id;
                DataConversion.GetInstance().ToUnityTrans(element_rectTransform, model.matrix);
                element_rectTransform.sizeDelta = new Vector2(model.Width, model.Height);
                callback?.Invoke();
            }
            else
            {
                error?.Invoke("传入模型错误");
            }
        }
        public override void Recover(ElementModel emodel, UnityAction callback, UnityAction<string> error)
        {
            if (emodel is EGroupMpdel)
            {
                EGroupMpdel model = emodel as EGroupMpdel;
                this.CreatElement(model, () =>
                {
                    SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.AddElement(ElementType.Group, this);
                    int childCount = 0;
                    element_rectTransform.sizeDelta = new Vector2(model.Width, model.Height);
                    // Children are ordered by element_layer before they are named, so the name 0
                    // goes to the lowest layer.
                    model.Childs.Sort((LElementGamObject a, LElementGamObject b) =>
                    {
                        return a.element_layer.CompareTo(b.element_layer);
                    });
                    foreach (LElementGamObject child in model.Childs)
                    {
                        if (!this.child_element_list.Contains(child))
                        {
                            this.child_element_list.Add(child);
                        }
                        child.element_gameObect.name = childCount + "";
                        Vector3 pos = child.element_rectTransform.localPosition;
                        Vector3 eulerAngles = child.element_rectTransform.eulerAngles;
                        Vector3 scale = child.element_rectTransform.localScale;
                        // worldPositionStays is false and the values are written back, so each
                        // child keeps its saved local position and scale inside the group, along
                        // with its world rotation, instead of its world place.
                        child.element_rectTransform.SetParent(this.element_rectTransform, false);
                        child.element_rectTransform.localPosition = pos;
                        child.element_rectTransform.eulerAngles = eulerAngles;
                        child.element_rectTransform.localScale = scale;
                        child.SetInGroupItem(true);
                        childCount++;
                        // Text boxes and images check their mirroring again after the move,
                        // because the group's scale now affects their world scale.
                        if (child is LReviewTextboxGameObject)
                        {
                            LReviewTextboxGameObject textbox = child as LReviewTextboxGameObject;
                            textbox.ReversalText(textbox);
                        }
                        else if (child is LReviewImageGameObject)
                        {
                            LReviewImageGameObject image = child as LReviewImageGameObject;
                            image.ReversalText(image);
                        }
                    }
                    callback?.Invoke();
                }, (err) =>
                {
                    Destory();
                    error?.Invoke(err);
                });
            }
        }
        /// <summary>
        /// Builds a group around children that have no saved group matrix: the group takes the
        /// world position of the temporary model, and its children keep their world places and
        /// their layers, named by index in layer order.
        /// </summary>
        public override void Creat(ElementModel emodel, UnityAction callback, UnityAction<string> error)
        {
            // The model is cast with as. A model of another type fails in CreatElement, which
            // reports the error.
            EGroupMpdel model = emodel as EGroupMpdel;
            this.CreatElement(emodel, () =>
            {
                SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.AddElement(ElementType.Group, this);
                element_rectTransform.position = model.WorldPos;
                model.Childs.Sort((LElementGamObject a, LElementGamObject b) => a.element_layer.CompareTo(b.element_layer));
                int childCount = 0;
                foreach (LElementGamObject child in model.Childs)
                {
                    child.element_gameObect.name = childCount++ + "";
                    this.child_element_list.Add(child);
                    child.element_rectTransform.SetParent(this.element_rectTransform);
                    child.SetInGroupItem(true);
                }
                // Only the group's own layer is set here; the children keep theirs.
                SetGroupLayerOrder(model.layer);
                callback?.Invoke();
            }, (err) =>
            {
                Destory();
                error?.Invoke(err);
            });
        }

        /// <summary>
        /// Sets the group to order and each child to order plus the index in its name: order 10
        /// with children named 0, 1 and 2 gives 10, 11 and 12. A name that does not parse gives an
        /// offset of 0.
        /// </summary>
        public override void SetLayerOrder(int order)
        {
            this.SetGroupLayerOrder(order);
            int layer = 0;
            foreach (LElementGamObject child in this.child_element_list)
            {
                int.TryParse(child.element_gameObect.name, out layer);
                child.SetLayerOrder(order + layer);
                layer++;
            }
        }
        public void SetGroupLayerOrder(int order)
        {
            base.SetLayerOrder(order);
        }

        /// <summary>
        /// Deletes each non-null child. The group's own object is not released here.
        /// </summary>
        public void Delete()
        {
            foreach (LElementGamObject child in this.child_element_list)
            {
                if (child != null)
                {
                    child.DeleteElement();
                }
            }
        }
    }
}
