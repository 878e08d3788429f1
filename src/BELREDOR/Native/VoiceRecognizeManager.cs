using Speech;

namespace BELREDOR.Native
{
    /// <summary>
    /// Voice input over the device's speech recogniser: StartVoice(callBack) listens until
    /// EndVoice, and each text the recogniser hands to OnResult goes to the callback of that
    /// listening.
    /// </summary>
    public class VoiceRecognizeManager : IVoice
    {
        private static VoiceRecognizeManager instance;
        private SpeechRecognizer recognizer;
        private SpeechRecognizeCallBack callBack;

        public static VoiceRecognizeManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new VoiceRecognizeManager();
                    instance.Initialize();
                }
                return instance;
            }
        }

        public void Initialize()
        {
            recognizer = new SpeechRecognizer();
        }

        public void StartVoice(SpeechRecognizeCallBack callBack)
        {
            this.callBack = callBack;
            StartVoice();
        }

        public void StartVoice()
        {
            recognizer.Start();
        }

        public void EndVoice()
        {
            recognizer.Stop();
        }

        public void OnResult(string str)
        {
            callBack?.Invoke(str);
        }
    }
}
