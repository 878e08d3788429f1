using UnityEngine;

namespace BELREDOR.Draw02
{
    /// <summary>A pop-up panel of the graffiti board; the one shown last is current, and a stroke on the board closes it.</summary>
    public class GraffitiBasePanel : MonoBehaviour
    {
        public static GraffitiBasePanel CurrentBasePanel;

        private void OnEnable()
        {
            CurrentBasePanel = this;
        }

        public void CloseUI()
        {
            gameObject.SetActive(false);
            CurrentBasePanel = null;
        }
    }
}
