using System;
using System.Collections;
using BELREDOR.Misc;
using NatCorderU.Core;
using UnityEngine;

namespace BELREDOR.Resourses
{
    /// <summary>
    /// Screen recording through NatCorder. The screen at the end of the first recorded frame is
    /// kept as the cover; when the recording stops, the callback gets the video's path and the
    /// cover.
    /// </summary>
    public class ReplayCamManager : Singleton<ReplayCamManager>
    {
        Texture2D cover;

        public void StartRecording(Action<string, Texture2D> callback)
        {
            cover = null;
            StartCoroutine(TakeCover());
            ScreenRecorder.StartRecording(path => callback(path, cover));
        }

        IEnumerator TakeCover()
        {
            yield return new WaitForEndOfFrame();
            cover = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            cover.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            cover.Apply();
        }

        public void PauseRecording()
        {
            ScreenRecorder.PauseRecording();
        }

        public void ResumeRecording()
        {
            ScreenRecorder.ResumeRecording();
        }

        public void StopRecording()
        {
            ScreenRecorder.StopRecording();
        }
    }
}
