using BELREDOR.Courseware;
using BELREDOR.Net.Json;
using UnityEngine;

namespace BELREDOR.PB
{
    /// <summary>
    /// Deletes an element (a group with its children) from the page and from the page model;
    /// undo puts the models back and rebuilds the same element objects from them, so other
    /// commands that hold the element keep working on it.
    /// </summary>
    public class DeleteCommand : ICommand
    {
        private readonly LElementGamObject element;
        private ElementModel model;

        public DeleteCommand(LElementGamObject element, ElementModel model)
        {
            this.element = element;
            this.model = model;
        }

        public void Execute()
        {
            model = element.Refresh() ?? model;
            RemoveModel(model);
            element.DeleteElement();
        }

        public void UnDo()
        {
            AddModel(model);
            Restore(element, model);
        }

        public void Clear()
        {
        }

        internal static ElementType TypeOf(object item)
        {
            if (item is EImageModel || item is LImageGameObject)
            {
                return ElementType.Image;
            }
            if (item is ETextBoxModel || item is LTextboxGameObject)
            {
                return ElementType.TextBox;
            }
            return item is EDynamicModel || item is LEDynamicGameObject ? ElementType.Dynamic : ElementType.Group;
        }

        private static void RemoveModel(ElementModel model)
        {
            if (model is EGroupMpdel group)
            {
                group.ChildModels.ForEach(RemoveModel);
            }
            else
            {
                CoursewareManager.DeleteElement(TypeOf(model), model.element_id);
            }
        }

        private static void AddModel(ElementModel model)
        {
            PageModel page = CoursewareManager.CurrentPM;
            switch (model)
            {
                case EGroupMpdel group:
                    group.ChildModels.ForEach(AddModel);
                    break;
                case EImageModel image:
                    page.image_list.Add(image);
                    break;
                case ETextBoxModel textbox:
                    page.textbox_list.Add(textbox);
                    break;
                case EDynamicModel dynamic:
                    page.dynamic_list.Add(dynamic);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds a deleted element object from its model. A group first rebuilds its children,
        /// then reads its place and size back from their matrices as a page load does.
        /// </summary>
        private static void Restore(LElementGamObject element, ElementModel model)
        {
            Revive(element);
            if (element is LGroupGameObject group)
            {
                EGroupMpdel groupModel = model as EGroupMpdel;
                ResoveGroup resove = new ResoveGroup(groupModel.element_id);
                int waiting = groupModel.Childs.Count;
                UnityEngine.Events.UnityAction done = () =>
                {
                    if (--waiting == 0)
                    {
                        resove.CreatGroup(x => group.SetGroupLayerOrder(x.layer), group);
                    }
                };
                foreach (LElementGamObject child in groupModel.Childs)
                {
                    ElementModel childModel = groupModel.ChildModels.Find(x => x.element_id == child.element_id);
                    resove.AddChild(childModel, TypeOf(childModel));
                    Revive(child);
                    child.Recover(childModel, done, error =>
                    {
                        Debug.LogError(error);
                        done();
                    });
                }
            }
            else
            {
                element.Recover(model, null, Debug.LogError);
            }
        }

        /// <summary>
        /// A deleted element has given its object back; it gets a fresh one (an animated figure
        /// loads its own in Recover) and forgets the old object's canvas.
        /// </summary>
        private static void Revive(LElementGamObject element)
        {
            element.canvas = null;
            element.graphicRaycaster = null;
            if (element.element_gameObect == null && !(element is LEDynamicGameObject))
            {
                element.CreatGameObject();
            }
        }
    }
}
