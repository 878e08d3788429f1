/*
 * Contracts for native-side features. IVoice covers initialize, start and end calls plus a string
 * result, and INativeSetting takes a location string.
 */
using UnityEngine;
using BELREDOR.Dialogue;
using BELREDOR.PB;

namespace BELREDOR.Native
{
    public delegate void SpeechRecognizeCallBack(string str);
    public interface IVoice
    {
        void Initialize();
        void StartVoice();
        void EndVoice();
        void OnResult(string str);
    }

    public interface INativeSetting
    {
        void NativeSet(string location);
    }
}
