// Stand-in for UnityEngine.Event and KeyCode: the current GUI event is what a test sets on
// Event.current; it lasts until the end of that frame.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    public class Event
    {
        private static Event s_Current;

        static Event()
        {
            EngineLoop.LateUpdating += () => s_Current = null;
        }

        public static Event current
        {
            get => s_Current;
            set => s_Current = value;
        }

        public KeyCode keyCode { get; set; }
    }
}
