// Stand-in for UnityEngine.Screen, Input, Touch, TouchPhase and KeyCode. The screen and the mouse
// are devices: a test sets the resolution (Screen.SetResolution) and the mouse (SetMousePosition,
// SetMouseButton); at the start of each frame Input latches that state, so that
// GetMouseButtonDown/Up hold for that one frame. There are no fingers and no keys.
using System;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27
    }

    public static class Screen
    {
        private static int s_Width = 2048;
        private static int s_Height = 1536;

        static Screen()
        {
            EngineLoop.ResetRequested += () => SetResolution(2048, 1536, true);
        }

        public static int width => s_Width;

        public static int height => s_Height;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width;
            s_Height = height;
            Canvas.FitScreenCanvases();
        }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public enum TouchScreenKeyboardType
    {
        Default,
        NumbersAndPunctuation,
        NumberPad,
        EmailAddress
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly bool[] s_Held = new bool[3];
        private static readonly bool[] s_PendingDown = new bool[3];
        private static readonly bool[] s_PendingUp = new bool[3];
        private static readonly bool[] s_Down = new bool[3];
        private static readonly bool[] s_Up = new bool[3];
        private static Vector3 s_MousePosition;

        static Input()
        {
            EngineLoop.FrameStarting += Latch;
            EngineLoop.ResetRequested += Clear;
        }

        public static Vector3 mousePosition => s_MousePosition;

        public static bool GetMouseButton(int button) => s_Held[button];

        public static bool GetMouseButtonDown(int button) => s_Down[button];

        public static bool GetMouseButtonUp(int button) => s_Up[button];

        /// <summary>No keyboard: no key goes down.</summary>
        public static bool GetKeyDown(KeyCode key) => false;

        /// <summary>No touch screen: the pointer is the mouse.</summary>
        public static int touchCount => 0;

        public static Touch[] touches => new Touch[0];

        /// <summary>Stand-in device: moves the mouse to a screen point.</summary>
        public static void SetMousePosition(Vector2 position)
        {
            s_MousePosition = position;
        }

        /// <summary>Stand-in device: presses or releases a mouse button (0 left, 1 right, 2 middle).</summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            if (s_Held[button] == pressed)
            {
                return;
            }
            s_Held[button] = pressed;
            (pressed ? s_PendingDown : s_PendingUp)[button] = true;
        }

        private static void Latch()
        {
            for (int b = 0; b < 3; b++)
            {
                s_Down[b] = s_PendingDown[b];
                s_Up[b] = s_PendingUp[b];
                s_PendingDown[b] = s_PendingUp[b] = false;
            }
        }

        private static void Clear()
        {
            Array.Clear(s_Held, 0, 3);
            Array.Clear(s_PendingDown, 0, 3);
            Array.Clear(s_PendingUp, 0, 3);
            Array.Clear(s_Down, 0, 3);
            Array.Clear(s_Up, 0, 3);
            s_MousePosition = Vector3.zero;
        }
    }
}
