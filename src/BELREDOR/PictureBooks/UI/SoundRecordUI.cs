using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// The hint shown while the microphone listens: a panel with one line of text.
    /// </summary>
    public class SoundRecordUI : MonoBehaviour
    {
        public static SoundRecordUI Instance;

        [SerializeField]
        private GameObject panel;
        [SerializeField]
        private Text hintText;

        private void Awake()
        {
            Instance = this;
        }

        public void Show(string hint)
        {
            hintText.text = hint;
            panel.SetActive(true);
        }

        public void Hide()
        {
            panel.SetActive(false);
        }
    }
}
