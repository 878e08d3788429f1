namespace BELREDOR.PB
{
    /// <summary>
    /// Locks an unlocked element or unlocks a locked one; toggling again undoes it.
    /// </summary>
    public class LockCommand : ICommand
    {
        private readonly LElementGamObject element;

        public LockCommand(LElementGamObject element)
        {
            this.element = element;
        }

        public void Execute()
        {
            element.Lock();
        }

        public void UnDo()
        {
            element.Lock();
        }

        public void Clear()
        {
        }
    }
}
