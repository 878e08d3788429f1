/*
 * Color swatch. At Start it reads the color of its own RawImage. On click it moves the shared
 * selection flag under itself, centers it, and sends that color to LBaseDraw.
 */
using BELREDOR.Graffiti;
using UnityEngine;

namespace BELREDOR.UI
{
    public class LColorTriggerItem : MonoBehaviour
    {

        [SerializeField]
        private GameObject flag;
        private Color selfColor;
        private void Start()
        {
            selfColor = GetComponent<UnityEngine.UI.RawImage>().color;
        }

        public void OnPointerClick()
        {
            flag.transform.SetParent(transform);
            flag.transform.localPosition = Vector3.zero;
            LBaseDraw.Instance.SetColor(selfColor);
        }
    }

}
