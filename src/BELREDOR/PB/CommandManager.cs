using System.Collections.Generic;
using BELREDOR.Courseware;
using BELREDOR.Misc;
using BELREDOR.PictureBooks.UI;

namespace BELREDOR.PB
{
    /// <summary>
    /// Undo and redo of the editor's commands, one history per page: SetCurrentComment switches
    /// to the page's own history. A history keeps at most ConstValues.UnReCount steps; when it
    /// is full the oldest UnReClearCount are dropped. Every step marks the page altered, so it
    /// is saved when the editor leaves it; the top bar's undo and redo buttons follow the
    /// current history.
    /// </summary>
    public class CommandManager : SingletonNotMono<CommandManager>
    {
        private class History
        {
            public readonly List<ICommand> undo = new List<ICommand>();
            public readonly Stack<ICommand> redo = new Stack<ICommand>();
        }

        private readonly Dictionary<string, History> histories = new Dictionary<string, History>();
        private History current;

        public void SetCurrentComment(string pageId)
        {
            if (!histories.TryGetValue(pageId, out current))
            {
                current = new History();
                histories.Add(pageId, current);
            }
            ShowButtons();
        }

        /// <summary>
        /// Runs the command and makes it the last undo step; whatever could be redone is dropped.
        /// </summary>
        public void ExecuteCommand(ICommand command)
        {
            if (current == null)
            {
                SetCurrentComment(string.Empty);
            }
            command.Execute();
            current.undo.Add(command);
            if (current.undo.Count > ConstValues.UnReCount)
            {
                current.undo.GetRange(0, ConstValues.UnReClearCount).ForEach(x => x.Clear());
                current.undo.RemoveRange(0, ConstValues.UnReClearCount);
            }
            ClearRedo();
            CoursewareManager.IsAlter = true;
            ShowButtons();
        }

        public void UnDoCommand()
        {
            if (current == null || current.undo.Count == 0)
            {
                return;
            }
            ICommand command = current.undo[current.undo.Count - 1];
            current.undo.RemoveAt(current.undo.Count - 1);
            command.UnDo();
            current.redo.Push(command);
            CoursewareManager.IsAlter = true;
            ShowButtons();
        }

        public void ReDoCommand()
        {
            if (current == null || current.redo.Count == 0)
            {
                return;
            }
            ICommand command = current.redo.Pop();
            command.Execute();
            current.undo.Add(command);
            CoursewareManager.IsAlter = true;
            ShowButtons();
        }

        /// <summary>
        /// Forgets every page's history.
        /// </summary>
        public void Clear()
        {
            foreach (History history in histories.Values)
            {
                history.undo.ForEach(x => x.Clear());
                foreach (ICommand command in history.redo)
                {
                    command.Clear();
                }
            }
            histories.Clear();
            current = null;
            ShowButtons();
        }

        private void ClearRedo()
        {
            foreach (ICommand command in current.redo)
            {
                command.Clear();
            }
            current.redo.Clear();
        }

        private void ShowButtons()
        {
            if (current != null && current.undo.Count > 0)
            {
                TopMenus.ShowUndo();
            }
            else
            {
                TopMenus.HideUndo();
            }
            if (current != null && current.redo.Count > 0)
            {
                TopMenus.ShowRedo();
            }
            else
            {
                TopMenus.HideRedo();
            }
        }
    }
}
