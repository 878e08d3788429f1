/*
 * Rebuilds one element group on the current page of LPageManage. AddChild is called for each
 * element model of the group and files it by kind; a child whose matrix carries a "GM" or "GW" tag
 * sets the group's matrix, or its width, height and layer. CreatGroup then finds each child's
 * element object on the page by id and builds the group object. With no tagged child, the geometry
 * comes from LUtil.CreatTempGroup; otherwise a new group model gets the parsed values. The
 * overload fills a group that the caller passes and always uses the parsed values.
 */
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace BELREDOR.PB
{
    public class ResoveGroup
    {
        private List<ETextBoxModel> textBox_child_list;
        private List<EImageModel> image_child_list;
        private List<EDynamicModel> dynamic_child_list;
        public int Id;
        /// <summary>
        /// Text that follows the GM tag, passed on to the group model unparsed.
        /// </summary>
        string matrix;
        /// <summary>
        /// Width and Hight are fractions from a GW matrix, multiplied by the canvas size.
        /// </summary>
        float Width;
        float Hight;
        public float Layer;
        /// <summary>
        /// Stays true until a child brings a tagged matrix; it picks the branch taken in
        /// CreatGroup().
        /// </summary>
        bool isOldMolde = true;

        public ResoveGroup(int id)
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
            // Each tagged child overwrites the values, so the last one wins. GM is checked first,
            // and an untagged matrix changes nothing.
            if (!string.IsNullOrEmpty(item.matrix))
            {
                if (item.matrix.Contains("GM"))
                {
                    // Splitting on "GM".ToArray() cuts at every G or M character, not at the
                    // two-letter tag, and drops empty pieces; index 1 is the second piece, so
                    // "xGMabc" gives "x" and "abc", and the result is "abc".
                    this.matrix = item.matrix.Split("GM".ToArray(), System.StringSplitOptions.RemoveEmptyEntries)[1];
                    isOldMolde = false;
                }
                else if (item.matrix.Contains("GW"))
                {
                    string str = item.matrix.Split("GW".ToArray(), System.StringSplitOptions.RemoveEmptyEntries)[1];
                    // Example: "0GW0.5H0.25L3" splits on G and W into "0" and "0.5H0.25L3". The
                    // part before H gives Width 0.5 × CanvasWidth, and the rest, "0.25L3", gives
                    // Hight 0.25 × CanvasHeight and Layer 3. float.Parse uses the current culture.
                    Width = float.Parse(str.Split("H".ToArray(), System.StringSplitOptions.RemoveEmptyEntries)[0]) * ConstValues.CanvasWidth;
                    str = str.Split("H".ToArray(), System.StringSplitOptions.RemoveEmptyEntries)[1];
                    Hight = float.Parse(str.Split("L".ToArray(), System.StringSplitOptions.RemoveEmptyEntries)[0]) * ConstValues.CanvasHeight;
                    Layer = float.Parse(str.Split("L".ToArray(), System.StringSplitOptions.RemoveEmptyEntries)[1]);
                    isOldMolde = false;
                }
            }
        }

        public LGroupGameObject CreatGroup()
        {
            List<LElementGamObject> childs = new List<LElementGamObject>();
            List<ElementModel> childModels = new List<ElementModel>();
            foreach (EImageModel item in image_child_list)
            {
                // A child whose element is not on the page is left out of both lists, so Childs
                // and ChildModels stay index-aligned.
                LElementGamObject go = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetElementById(item.element_id, ElementType.Image);
                if (go != null)
                {
                    childs.Add(go);
                    childModels.Add(item);
                }
            }
            foreach (ETextBoxModel item in textBox_child_list)
            {
                LElementGamObject go = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetElementById(item.element_id, ElementType.TextBox);
                if (go != null)
                {
                    childs.Add(go);
                    childModels.Add(item);
                }
            }
            foreach (EDynamicModel item in dynamic_child_list)
            {
                LElementGamObject go = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetElementById(item.element_id, ElementType.Dynamic);
                if (go != null)
                {
                    childs.Add(go);
                    childModels.Add(item);
                }
            }
            LGroupGameObject groupGo = new LGroupGameObject(SingletonNotMono<LPageManage>.Instance.current_pageObject.page_element_transform);
            // Old-style groups get layer 0 and the current page's id and go through Creat;
            // new-style groups get a fresh id from ConstValues.GetID and go through Recover.
            if (isOldMolde)
            {
                EGroupMpdel groupModel = LUtil.CreatTempGroup(childs);
                groupModel.layer = 0;
                groupModel.page_id = SingletonNotMono<LPageManage>.Instance.current_pageObject.page_id;
                groupGo.Creat(groupModel, null, null);
            }
            else
            {
                EGroupMpdel groupModel = new EGroupMpdel(ConstValues.GetID());
                groupModel.Childs.AddRange(childs);
                groupModel.ChildModels.AddRange(childModels);
                groupModel.matrix = matrix;
                groupModel.Width = Width;
                groupModel.Height = Hight;
                // Layer is truncated to an integer, so 2.7 becomes 2.
                groupModel.layer = (int)Layer;
                groupGo.Recover(groupModel, null, null);
            }
            return groupGo;
        }

        /// <summary>
        /// This overload looks up images, then dynamic elements, then text boxes. It uses the
        /// parsed values even if no child was tagged, in which case matrix stays null and Width,
        /// Hight and Layer stay 0. The callback receives the new model after Recover.
        /// </summary>
        public LGroupGameObject CreatGroup(UnityAction<EGroupMpdel> callback,LGroupGameObject group)
        {
            List<LElementGamObject> childs = new List<LElementGamObject>();
            List<ElementModel> childModels = new List<ElementModel>();
            foreach (EImageModel item in image_child_list)
            {
                LElementGamObject go = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetElementById(item.element_id, ElementType.Image);
                if (go != null)
                {
                    childs.Add(go);
                    childModels.Add(item);
                }
            }
            foreach (EDynamicModel item in dynamic_child_list)
            {
                LElementGamObject go = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetElementById(item.element_id, ElementType.Dynamic);
                if (go != null)
                {
                    childs.Add(go);
                    childModels.Add(item);
                }
            }
            foreach (ETextBoxModel item in textBox_child_list)
            {
                LElementGamObject go = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetElementById(item.element_id, ElementType.TextBox);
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
