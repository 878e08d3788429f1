using BELREDOR.Courseware;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using UnityEngine;

namespace BELREDOR.PB
{
    /// <summary>
    /// Puts a copy of an element, slightly offset, on top of the page; undo deletes the copy and
    /// redo brings it back.
    /// </summary>
    public class CopyCommand : ICommand
    {
        private readonly LElementGamObject source;
        private LElementGamObject copy;
        private DeleteCommand removal;

        public CopyCommand(LElementGamObject source)
        {
            this.source = source;
        }

        public void Execute()
        {
            if (copy != null)
            {
                removal.UnDo();
                return;
            }
            ElementModel model = null;
            if (!(source is LGroupGameObject))
            {
                LPageManage.Instance.current_pageObject.TopLayer++;
                model = CoursewareManager.AddElement(DeleteCommand.TypeOf(source)) as ElementModel;
            }
            copy = source.CopyElement(new Vector3(30f, -30f, 0f) * ConstValues.ZoomRatio, model, null);
        }

        public void UnDo()
        {
            removal = new DeleteCommand(copy, null);
            removal.Execute();
        }

        public void Clear()
        {
        }
    }
}
