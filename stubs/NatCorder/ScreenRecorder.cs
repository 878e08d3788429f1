// Stand-in for NatCorder's screen recording: encodes nothing. It keeps the recording and pause
// state, and on stop writes a small placeholder .mp4 file under persistentDataPath and hands its
// path to the start callback on the main thread.
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace NatCorderU.Core
{
    public static class ScreenRecorder
    {
        private static readonly byte[] Placeholder =
        {
            0, 0, 0, 20, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'i', (byte)'s', (byte)'o', (byte)'m',
            0, 0, 2, 0, (byte)'i', (byte)'s', (byte)'o', (byte)'m'
        };

        private static readonly Stopwatch s_Clock = new Stopwatch();
        private static Action<string> s_Callback;

        static ScreenRecorder()
        {
            EngineLoop.ResetRequested += () =>
            {
                IsRecording = false;
                s_Callback = null;
                s_Clock.Reset();
            };
        }

        public static bool IsRecording { get; private set; }

        public static bool IsPaused => IsRecording && !s_Clock.IsRunning;

        public static void StartRecording(Action<string> callback)
        {
            if (IsRecording)
            {
                Debug.LogWarning("NatCorder: already recording");
                return;
            }
            IsRecording = true;
            s_Callback = callback;
            s_Clock.Restart();
            Debug.Log("NatCorder: recording started");
        }

        public static void PauseRecording()
        {
            if (!IsRecording)
            {
                return;
            }
            s_Clock.Stop();
            Debug.Log("NatCorder: recording paused");
        }

        public static void ResumeRecording()
        {
            if (IsRecording)
            {
                s_Clock.Start();
                Debug.Log("NatCorder: recording resumed");
            }
        }

        public static void StopRecording()
        {
            if (!IsRecording)
            {
                return;
            }
            IsRecording = false;
            s_Clock.Stop();
            string directory = Path.Combine(Application.persistentDataPath, "Recordings");
            Directory.CreateDirectory(directory);
            string path = Path.Combine(directory, "recording_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff") + ".mp4");
            File.WriteAllBytes(path, Placeholder);
            Debug.Log("NatCorder: recording stopped after " + s_Clock.Elapsed.TotalSeconds.ToString("0.0") + " s: " + path);
            Action<string> callback = s_Callback;
            s_Callback = null;
            EngineLoop.Post(() => callback?.Invoke(path));
        }
    }
}
