/*
 * Undoable command that builds an image or animated figure on the current page, raises the page's
 * top layer for it, and on redo revives it through the delete command that undo left behind.
 */
using BELREDOR.Net.Json;
using UnityEngine;
using UnityEngine.Events;

namespace BELREDOR.PB
{
    /// <summary>
    /// Adds an image or an animated figure on top of the current page; undo deletes it again and
    /// redo brings it back as it was.
    /// </summary>
    public class AddImageCommand : ICommand
    {
        private readonly ElementModel model;
        private readonly Vector3 position;
        private readonly Texture texture;
        private readonly UnityAction callback;
        private readonly UnityAction<string> error;
        private readonly bool isDynamic;
        private LElementGamObject element;
        private DeleteCommand removal;
        private bool failed;

        public AddImageCommand(ElementModel model, Vector3 position, Texture texture, UnityAction callback, UnityAction<string> error, bool isDynamic)
        {
            this.model = model;
            this.position = position;
            this.texture = texture;
            this.callback = callback;
            this.error = error;
            this.isDynamic = isDynamic;
        }

        public void Execute()
        {
            // A second Execute is a redo: the element already exists, so it undoes the last
            // deletion instead of building another; a failed creation has nothing to restore.
            if (element != null)
            {
                if (!failed)
                {
                    removal.UnDo();
                }
                return;
            }
            LPageGameObject page = LPageManage.Instance.current_pageObject;
            // TopLayer goes up only on the first run, never on redo.
            page.TopLayer++;
            element = isDynamic ? (LElementGamObject)new LEDynamicGameObject(page.page_element_transform) : new LImageGameObject(page.page_element_transform);
            element.SetTextureAddPos(texture, position);
            element.Creat(model, callback, x =>
            {
                // Set only when creation reports an error, so undo and redo never delete or
                // restore an element that was never made.
                failed = true;
                error?.Invoke(x);
            });
        }

        public void UnDo()
        {
            if (!failed)
            {
                // A new DeleteCommand on every undo, so the next redo reverses the latest
                // deletion.
                removal = new DeleteCommand(element, model);
                removal.Execute();
            }
        }

        public void Clear()
        {
        }
    }
}
