namespace BELREDOR.PB
{
    /// <summary>
    /// Mirrors an element left to right; mirroring again undoes it.
    /// </summary>
    public class MirrorCommand : ICommand
    {
        private readonly LElementGamObject element;

        public MirrorCommand(LElementGamObject element)
        {
            this.element = element;
        }

        public void Execute()
        {
            element.MirrorElement();
        }

        public void UnDo()
        {
            element.MirrorElement();
        }

        public void Clear()
        {
        }
    }
}
