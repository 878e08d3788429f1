namespace BELREDOR.PB
{
    /// <summary>
    /// Gives a text box another style; undo gives back the old one. The box keeps its
    /// transparency either way.
    /// </summary>
    public class SetFontStyleCommand : ICommand
    {
        private readonly int newIndex;
        private readonly int oldIndex;
        private readonly LTextboxGameObject textbox;

        public SetFontStyleCommand(int newIndex, int oldIndex, LTextboxGameObject textbox)
        {
            this.newIndex = newIndex;
            this.oldIndex = oldIndex;
            this.textbox = textbox;
        }

        public void Execute()
        {
            textbox.SetStyle(newIndex, textbox.inputField.m_TextComponent.color.a);
        }

        public void UnDo()
        {
            textbox.SetStyle(oldIndex, textbox.inputField.m_TextComponent.color.a);
        }

        public void Clear()
        {
        }
    }
}
