/*
 * Shows a QR code texture passed to SetQRCodeImg; on disable it closes the shared mask and drops
 * the texture reference, so a later opening never shows the previous code.
 */
using BELREDOR.PB;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.Dialogue
{
    public class QRCodeDialogue : Dialogue
    {
        public RawImage img;
        public void SetQRCodeImg(Texture tex)
        {
            img.texture = tex;
        }
        public override void Show()
        {
            (transform as RectTransform).SetAnchor(0, 0, 0, 0);
            base.Show();
        }

        private void OnDisable()
        {
            DialogueManager.CloseMask();
            img.texture = null;
        }
    }
}
