using BELREDOR.Net.Json;

namespace BELREDOR.PB
{
    /// <summary>
    /// Puts elements into a new group at once, so the caller can read the group's children right
    /// after; undo takes the group apart and redo builds it again around the same children.
    /// </summary>
    public class GroupCommand : ICommand
    {
        private readonly LGroupGameObject group;
        private readonly EGroupMpdel model;

        public GroupCommand(LGroupGameObject group, EGroupMpdel model)
        {
            this.group = group;
            this.model = model;
        }

        public void Execute()
        {
            group.canvas = null;
            group.graphicRaycaster = null;
            group.Creat(model, null, null);
        }

        public void UnDo()
        {
            group.UnGroup();
        }

        public void Clear()
        {
        }
    }
}
