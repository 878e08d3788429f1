namespace BELREDOR.PB
{
    /// <summary>
    /// Shows another frame (pose) of an image's asset bundle; undo shows the old frame again.
    /// </summary>
    public class SetImagePosCommand : ICommand
    {
        private readonly string newName;
        private readonly string oldName;
        private readonly LImageGameObject image;

        public SetImagePosCommand(string newName, string oldName, LImageGameObject image)
        {
            this.newName = newName;
            this.oldName = oldName;
            this.image = image;
        }

        public void Execute()
        {
            image.SetPos(newName);
        }

        public void UnDo()
        {
            image.SetPos(oldName);
        }

        public void Clear()
        {
        }
    }
}
