/*
 * Brings a bubble graphic in line with the AinterTextBox on the same object whenever
 * CheckTextBoxBubble is called.
 */
using BELREDOR.PictureBooks.UI;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    /// <summary>
    /// 文本框气泡：气泡尾巴只在带气泡的文本框上显示，颜色随填充色
    /// </summary>
    public class TextBoxAdaptive : MonoBehaviour
    {
        public Graphic bubble;

        public void CheckTextBoxBubble()
        {
            // An object with no bubble assigned is left as it is.
            if (bubble == null)
            {
                return;
            }
            // Assumes an AinterTextBox sits on this same GameObject.
            TextProperties properties = GetComponent<AinterTextBox>().MProperties;
            bubble.gameObject.SetActive(properties.boxType == TextBoxType.HorizontalWithBubble);
            bubble.color = properties.insideColor;
        }
    }
}
