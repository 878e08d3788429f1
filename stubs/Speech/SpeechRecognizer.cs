// Stand-in for the device's speech recogniser (the native plug-in behind the app's IVoice). It
// is a device: it keeps whether it is listening and logs each start and stop, and it recognises
// nothing, so it never hands back any text.
using UnityEngine;

namespace Speech
{
    public sealed class SpeechRecognizer
    {
        private bool m_Listening;

        public void Start()
        {
            m_Listening = true;
            Debug.Log("Speech recogniser: listening");
        }

        public void Stop()
        {
            if (m_Listening)
            {
                m_Listening = false;
                Debug.Log("Speech recogniser: stopped, nothing recognised");
            }
        }
    }
}
