using BELREDOR.Net.Json;

namespace BELREDOR.PB
{
    /// <summary>
    /// Takes a group apart, leaving its children on the page where they are; undo builds the
    /// group again from the model taken before, at its old place, size and layer.
    /// </summary>
    public class UnGroupCommand : ICommand
    {
        private readonly LGroupGameObject group;
        private readonly EGroupMpdel model;
        private readonly int layer;

        public UnGroupCommand(LGroupGameObject group, EGroupMpdel model)
        {
            this.group = group;
            this.model = model;
            layer = group.element_layer;
        }

        public void Execute()
        {
            group.UnGroup();
        }

        public void UnDo()
        {
            group.canvas = null;
            group.graphicRaycaster = null;
            group.Creat(model, null, null);
            group.SetGroupLayerOrder(layer);
        }

        public void Clear()
        {
        }
    }
}
