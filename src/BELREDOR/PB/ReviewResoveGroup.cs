/*
 * Rebuilds one element group on the current page of LReviewPageManage. AddChild files the children
 * by kind, and their tagged matrix strings set the group's matrix or its width, height and layer.
 * CreatGroup then looks up each child's element on the page by id and fills an
 * LReviewGroupGameObject. Without any tagged child, the group is built from LUtil.CreatTempGroup,
 * but only when at least two children were found. The overload fills a caller's group with the
 * parsed values and passes the model to a callback.
 */
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace BELREDOR.PB
{
    public class ReviewResoveGroup
    {
        /// <summary>
        /// CreatGroup() reads these lists as images, text boxes, then dynamic elements; the
        /// overload reads them as images, dynamic elements, then text boxes.
        /// </summary>
        private List<ETextBoxModel> textBox_child_list;
        private List<EImageModel> image_child_list;
        private List<EDynamicModel> dynamic_child_list;
        public int Id;
        /// <summary>
        /// Taken as it is from the text after the GM tag.
        /// </summary>
        string matrix;
        float Width;
        float Hight;
        /// <summary>
        /// Kept as a float here and cast to int on the model.
        /// </summary>
        public float Layer;
        /// <summary>
        /// Decides which branch CreatGroup() takes; it is cleared by the first child with a GM or
        /// GW tag.
        /// </summary>
        bool isOldMolde = true;

        public ReviewResoveGroup(int id)
        {
            Id = id;
            textBox_child_list = new List<ETextBoxModel>();
            image_child_list = new List<EImageModel>();
            dynamic_child_list = new List<EDynamicModel>();
        }

        public void AddChild(ElementModel item, ElementType type)
        {
            switch (type)
            {
                case ElementType.Image:
                    image_child_list.Add(item as EImageModel);
                    break;
                case ElementType.TextBox:
                    textBox_child_list.Add(item as ETextBoxModel);
                    break;
                case ElementType.Dynamic:
                    dynamic_child_list.Add(item as EDynamicModel);
                    break;
            }
            // An empty or untagged matrix leaves earlier values in place. When both tags appear,
            // GM wins, and later children override earlier ones.
            if (!string.IsNullOrEmpty(item.matrix))
            {
                if (item.matrix.Contains("GM"))
                {
                    // The split is by the characters G and M, so any G or M in the string also
                    // cuts it; for "aGMb" the pieces are "a" and "b", which gives "b".
                    this.matrix = item.matrix.Split("GM".ToArray(), System.StringSplitOptions.RemoveEmptyEntries)[1];
                    isOldMolde = false;
                }
                else if (item.matrix.Contains("GW"))
                {
                    string str = item.matrix.Split("GW".ToArray(), System.StringSplitOptions.RemoveEmptyEntries)[1];
                    // Example: "1GW0.25H0.5L2.6" gives str "0.25H0.5L2.6", so Width = 0.25 ×
                    // CanvasWidth. The rest, "0.5L2.6", then gives Hight = 0.5 × CanvasHeight and
                    // Layer 2.6, which becomes 2 on the model.
                    Width = float.Parse(str.Split("H".ToArray(), System.StringSplitOptions.RemoveEmptyEntries)[0]) * ConstValues.CanvasWidth;
                    str = str.Split("H".ToArray(), System.StringSplitOptions.RemoveEmptyEntries)[1];
                    Hight = float.Parse(str.Split("L".ToArray(), System.StringSplitOptions.RemoveEmptyEntries)[0]) * ConstValues.CanvasHeight;
                    Layer = float.Parse(str.Split("L".ToArray(), System.StringSplitOptions.RemoveEmptyEntries)[1]);
                    isOldMolde = false;
                }
            }
        }

        public LReviewGroupGameObject CreatGroup()
        {
            List<LElementGamObject> childs = new List<LElementGamObject>();
            List<ElementModel> childModels = new List<ElementModel>();
            foreach (EImageModel item in image_child_list)
            {
                // Children with no element on the page are dropped from both lists alike, which
                // keeps the lists index-aligned.
                LElementGamObject go = SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.GetElementById(item.element_id, ElementType.Image);
                if (go != null)
                {
                    childs.Add(go);
                    childModels.Add(item);
                }
            }
            foreach (ETextBoxModel item in textBox_child_list)
            {
                LElementGamObject go = SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.GetElementById(item.element_id, ElementType.TextBox);
                if (go != null)
                {
                    childs.Add(go);
                    childModels.Add(item);
                }
            }
            foreach (EDynamicModel item in dynamic_child_list)
            {
                LElementGamObject go = SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.GetElementById(item.element_id, ElementType.Dynamic);
                if (go != null)
                {
                    childs.Add(go);
                    childModels.Add(item);
                }
            }
            LReviewGroupGameObject groupGo = new LReviewGroupGameObject(SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.page_element_transform);
            if (isOldMolde)
            {
                // With one child found or none, Creat is not called, and the group object is
                // returned as constructed.
                if (childModels.Count > 1)
                {
                    EGroupMpdel groupModel = LUtil.CreatTempGroup(childs);
                    groupModel.layer = 0;
                    groupModel.page_id = SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.page_id;
                    groupGo.Creat(groupModel, null, null);
                }
            }
            else
            {
                EGroupMpdel groupModel = new EGroupMpdel(ConstValues.GetID());
                groupModel.Childs.AddRange(childs);
                groupModel.ChildModels.AddRange(childModels);
                groupModel.matrix = matrix;
                groupModel.Width = Width;
                groupModel.Height = Hight;
                groupModel.layer = (int)Layer;
                // New-style groups get a fresh id from ConstValues.GetID and are restored with
                // Recover.
                groupGo.Recover(groupModel, null, null);
            }
            return groupGo;
        }

        /// <summary>
        /// Unlike CreatGroup(), this always uses the parsed values, so with no tagged child matrix
        /// is null and the sizes and layer are 0. The callback receives the model after the
        /// caller's group is recovered.
        /// </summary>
        public LReviewGroupGameObject CreatGroup(UnityAction<EGroupMpdel> callback, LReviewGroupGameObject group)
        {
            List<LElementGamObject> childs = new List<LElementGamObject>();
            List<ElementModel> childModels = new List<ElementModel>();
            foreach (EImageModel item in image_child_list)
            {
                LElementGamObject go = SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.GetElementById(item.element_id, ElementType.Image);
                if (go != null)
                {
                    childs.Add(go);
                    childModels.Add(item);
                }
            }
            foreach (EDynamicModel item in dynamic_child_list)
            {
                LElementGamObject go = SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.GetElementById(item.element_id, ElementType.Dynamic);
                if (go != null)
                {
                    childs.Add(go);
                    childModels.Add(item);
                }
            }
            foreach (ETextBoxModel item in textBox_child_list)
            {
                LElementGamObject go = SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.GetElementById(item.element_id, ElementType.TextBox);
                if (go != null)
                {
                    childs.Add(go);
                    childModels.Add(item);
                }
            }
            EGroupMpdel groupModel = new EGroupMpdel(ConstValues.GetID());
            groupModel.Childs.AddRange(childs);
            groupModel.ChildModels.AddRange(childModels);
            groupModel.matrix = matrix;
            groupModel.Width = Width;
            groupModel.Height = Hight;
            groupModel.layer = (int)Layer;
            group.Recover(groupModel, null, null);
            callback?.Invoke(groupModel);
            return group;
        }
    }
}
