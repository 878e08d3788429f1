/*
 * Eye-protection overlay that shows a stretched RawImage with its Android material, lowers the
 * dimming mask and moves itself to the front.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.Dialogue
{
    public class EyeProtection : Dialogue
    {
        [SerializeField]
        private Material EyeProtectionAndroidMaterial;
        [SerializeField]
        private Material EyeProtectionMaterial;
        public override void Show()
        {
            GetComponent<RawImage>().material = EyeProtectionAndroidMaterial;
            transform.localScale = Vector3.one;
            gameObject.SetActive(true);

            RectTransform rect = transform as RectTransform;
            rect.SetAnchor(0, 0, 0, 0);
            // Closes the mask so the overlay is not dimmed behind the half-opaque panel.
            DialogueManager.CloseMask();
            rect.SetAsLastSibling();
        }
    }
}
