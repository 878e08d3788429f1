// Stand-in for UnityEngine.Screen, Input, Touch, TouchPhase and KeyCode. The screen, the pointer
// and the keys are devices: a test sets the resolution (Screen.SetResolution), the mouse
// (SetMousePosition, SetMouseButton), the fingers (SetTouch, ReleaseTouch) and key presses
// (PressKey); at the start of each frame Input latches that state, so that GetMouseButtonDown/Up,
// GetKeyDown and the touch phases hold for that one frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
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
        ASCIICapable,
        NumbersAndPunctuation,
        URL,
        NumberPad,
        PhonePad,
        NamePhonePad,
        EmailAddress,
        NintendoNetworkAccount,
        Social,
        Search
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private sealed class Finger
        {
            public Vector2 Position;
            public Vector2 Reported;
            public bool Began;
            public bool Lifted;
        }

        private static readonly bool[] s_Held = new bool[3];
        private static readonly bool[] s_PendingDown = new bool[3];
        private static readonly bool[] s_PendingUp = new bool[3];
        private static readonly bool[] s_Down = new bool[3];
        private static readonly bool[] s_Up = new bool[3];
        private static readonly SortedDictionary<int, Finger> s_Fingers = new SortedDictionary<int, Finger>();
        private static Touch[] s_Touches = new Touch[0];
        private static Vector3 s_MousePosition;
        private static readonly HashSet<KeyCode> s_PendingKeys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();

        static Input()
        {
            EngineLoop.FrameStarting += Latch;
            EngineLoop.ResetRequested += Clear;
        }

        public static Vector3 mousePosition => s_MousePosition;

        public static bool GetMouseButton(int button) => s_Held[button];

        public static bool GetMouseButtonDown(int button) => s_Down[button];

        public static bool GetMouseButtonUp(int button) => s_Up[button];

        public static bool GetKeyDown(KeyCode key) => s_KeysDown.Contains(key);

        public static int touchCount => s_Touches.Length;

        public static Touch[] touches => (Touch[])s_Touches.Clone();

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

        /// <summary>Stand-in device: presses and releases a key (Android's back button is Escape).</summary>
        public static void PressKey(KeyCode key)
        {
            s_PendingKeys.Add(key);
        }

        /// <summary>Stand-in device: puts a finger down at a screen point, or moves it there.</summary>
        public static void SetTouch(int fingerId, Vector2 position)
        {
            if (!s_Fingers.TryGetValue(fingerId, out Finger f) || f.Lifted)
            {
                f = new Finger { Reported = position };
                s_Fingers[fingerId] = f;
            }
            f.Position = position;
        }

        /// <summary>Stand-in device: lifts a finger; its touch ends in the next frame that reports it.</summary>
        public static void ReleaseTouch(int fingerId)
        {
            if (s_Fingers.TryGetValue(fingerId, out Finger f))
            {
                f.Lifted = true;
            }
        }

        private static void Latch()
        {
            for (int b = 0; b < 3; b++)
            {
                s_Down[b] = s_PendingDown[b];
                s_Up[b] = s_PendingUp[b];
                s_PendingDown[b] = s_PendingUp[b] = false;
            }
            s_KeysDown.Clear();
            s_KeysDown.UnionWith(s_PendingKeys);
            s_PendingKeys.Clear();
            var touches = new List<Touch>();
            foreach (KeyValuePair<int, Finger> pair in s_Fingers.ToArray())
            {
                Finger f = pair.Value;
                TouchPhase phase = !f.Began ? TouchPhase.Began
                    : f.Lifted ? TouchPhase.Ended
                    : f.Position != f.Reported ? TouchPhase.Moved
                    : TouchPhase.Stationary;
                touches.Add(new Touch { fingerId = pair.Key, position = f.Position, deltaPosition = f.Position - f.Reported, phase = phase });
                f.Reported = f.Position;
                f.Began = true;
                if (phase == TouchPhase.Ended)
                {
                    s_Fingers.Remove(pair.Key);
                }
            }
            s_Touches = touches.ToArray();
        }

        private static void Clear()
        {
            Array.Clear(s_Held, 0, 3);
            Array.Clear(s_PendingDown, 0, 3);
            Array.Clear(s_PendingUp, 0, 3);
            Array.Clear(s_Down, 0, 3);
            Array.Clear(s_Up, 0, 3);
            s_Fingers.Clear();
            s_Touches = new Touch[0];
            s_MousePosition = Vector3.zero;
            s_PendingKeys.Clear();
            s_KeysDown.Clear();
        }
    }
}
