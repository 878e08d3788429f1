using System.Collections.Generic;

namespace BELREDOR.PB
{
    /// <summary>
    /// Brings one element to the top of the page or sends it to the bottom; undo puts the layers
    /// back, its own (oldLayer) among them.
    /// </summary>
    public class SetLayerCommand : SetMangyLayerCommand
    {
        public SetLayerCommand(int oldLayer, LElementGamObject element, LayerStyle style) : base(new List<LElementGamObject> { element }, style)
        {
        }
    }
}
