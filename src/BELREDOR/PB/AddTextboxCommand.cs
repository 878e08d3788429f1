/*
 * Undoable command that fills a text box the caller made from its model, placing it with the
 * texture and position after raising the page's top layer.
 */
using BELREDOR.Net.Json;
using UnityEngine;
using UnityEngine.Events;

namespace BELREDOR.PB
{
    /// <summary>
    /// Adds a text box on top of the current page; undo deletes it again and redo brings it back
    /// as it was.
    /// </summary>
    public class AddTextboxCommand : ICommand
    {
        private readonly LTextboxGameObject textbox;
        private readonly ETextBoxModel model;
        private readonly Vector3 position;
        private readonly Texture texture;
        private readonly UnityAction callback;
        private readonly UnityAction<string> error;
        private DeleteCommand removal;
        private bool done;
        private bool failed;

        public AddTextboxCommand(LTextboxGameObject textbox, ETextBoxModel model, Vector3 position, Texture texture, UnityAction callback, UnityAction<string> error)
        {
            this.textbox = textbox;
            this.model = model;
            this.position = position;
            this.texture = texture;
            this.callback = callback;
            this.error = error;
        }

        public void Execute()
        {
            // The text box exists from the start, so done, not a null check, tells a redo from the
            // first run; a redo undoes the last deletion.
            if (done)
            {
                if (!failed)
                {
                    removal.UnDo();
                }
                return;
            }
            // Set before Creat, so a failed creation is not tried again on redo.
            done = true;
            LPageManage.Instance.current_pageObject.TopLayer++;
            textbox.SetTextureAddPos(texture, position);
            textbox.Creat(model, callback, x =>
            {
                failed = true;
                error?.Invoke(x);
            });
        }

        public void UnDo()
        {
            if (!failed)
            {
                // The model is passed as the fallback DeleteCommand keeps when the text box's
                // Refresh returns nothing.
                removal = new DeleteCommand(textbox, model);
                removal.Execute();
            }
        }

        public void Clear()
        {
        }
    }
}
