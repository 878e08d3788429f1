using System.Collections.Generic;

namespace BELREDOR.PB
{
    /// <summary>
    /// Moves elements one step up (TopOne) or down (BuuttomOne): each changes layers with the
    /// nearest element above or below it that is not moving too, so elements moved together stay
    /// together. Undo gives every element on the page its old layer back.
    /// </summary>
    public class SetMangyOneLayerCommand : SetMangyLayerCommand
    {
        public SetMangyOneLayerCommand(List<LElementGamObject> elements, LayerStyle style) : base(elements, style)
        {
        }

        protected override void Move(LPageGameObject page)
        {
            bool up = style == LayerStyle.TopOne;
            if (up)
            {
                elements.Reverse();
            }
            List<LElementGamObject> top = page.TopElements();
            foreach (LElementGamObject element in elements)
            {
                LElementGamObject next = null;
                foreach (LElementGamObject other in top)
                {
                    bool beyond = up ? other.element_layer > element.element_layer : other.element_layer < element.element_layer;
                    bool nearer = next == null || (up ? other.element_layer < next.element_layer : other.element_layer > next.element_layer);
                    if (beyond && nearer && !elements.Contains(other))
                    {
                        next = other;
                    }
                }
                if (next != null)
                {
                    int layer = element.element_layer;
                    element.SetLayerOrder(next.element_layer);
                    next.SetLayerOrder(layer);
                }
            }
        }
    }
}
