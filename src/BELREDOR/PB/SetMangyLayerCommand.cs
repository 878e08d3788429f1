/*
 * Execute snapshots the page's layer bounds and the layer of each top-level and moved element,
 * sorts the elements lowest first, then Move assigns new layers; UnDo writes that snapshot back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELREDOR.PB
{
    /// <summary>
    /// Brings elements to the top of the page (Top) or sends them to the bottom (Buttom), keeping
    /// their order among themselves; a group takes one layer per child. Undo gives every element
    /// on the page its old layer back.
    /// </summary>
    public class SetMangyLayerCommand : ICommand
    {
        protected readonly List<LElementGamObject> elements;
        protected readonly LayerStyle style;
        /// <summary>
        /// Keyed by element, so one that is both on the page and in the list is recorded once.
        /// </summary>
        private readonly Dictionary<LElementGamObject, int> oldLayers = new Dictionary<LElementGamObject, int>();
        private int oldTop;
        private int oldBottom;

        public SetMangyLayerCommand(List<LElementGamObject> elements, LayerStyle style)
        {
            // FindAll builds a new list, so sorting and Clear never touch the caller's list; null
            // entries are dropped.
            this.elements = elements.FindAll(x => x != null);
            this.style = style;
        }

        public void Execute()
        {
            LPageGameObject page = LPageManage.Instance.current_pageObject;
            oldTop = page.TopLayer;
            oldBottom = page.BottomLayer;
            oldLayers.Clear();
            foreach (LElementGamObject element in page.TopElements().Concat(elements))
            {
                oldLayers[element] = element.element_layer;
            }
            // Move relies on this ascending order to keep the elements' order among themselves.
            elements.Sort((a, b) => a.element_layer.CompareTo(b.element_layer));
            Move(page);
        }

        public void UnDo()
        {
            LPageGameObject page = LPageManage.Instance.current_pageObject;
            foreach (KeyValuePair<LElementGamObject, int> item in oldLayers)
            {
                item.Key.SetLayerOrder(item.Value);
            }
            page.TopLayer = oldTop;
            page.BottomLayer = oldBottom;
        }

        public void Clear()
        {
            elements.Clear();
            oldLayers.Clear();
        }

        /// <summary>
        /// The elements arrive sorted from the lowest layer up.
        /// </summary>
        protected virtual void Move(LPageGameObject page)
        {
            if (style == LayerStyle.Top)
            {
                foreach (LElementGamObject element in elements)
                {
                    // Example: TopLayer 10, an element at layer 3, then a three-child group at
                    // layer 5: the element gets 11, the group 12, and TopLayer ends at 14.
                    int order = page.TopLayer + 1;
                    page.TopLayer += Span(element);
                    element.SetLayerOrder(order);
                }
            }
            else
            {
                // Walking from the highest element down with BottomLayer 0, a three-child group
                // above takes -3 and the element below it -4, so their order holds.
                for (int i = elements.Count - 1; i >= 0; i--)
                {
                    page.BottomLayer -= Span(elements[i]);
                    elements[i].SetLayerOrder(page.BottomLayer);
                }
            }
        }

        private static int Span(LElementGamObject element)
        {
            LGroupGameObject group = element as LGroupGameObject;
            // An empty group still reserves one layer.
            return group != null ? Math.Max(group.child_element_list.Count, 1) : 1;
        }
    }
}
