/*
 * Applies a text box's saved text and padding to its LInputField, then has the adaptive component
 * check the bubble; Properties returns the stored set.
 */
using BELREDOR.Misc;
using UnityEngine;

namespace BELREDOR.PB
{
    /// <summary>
    /// 文本框元素的交互组件：把属性中的文字与内边距放到输入框上
    /// </summary>
    public class AinterTextBox : AInterBase
    {
        public TextProperties MProperties = new TextProperties();

        public override ElementType MInterType
        {
            get { return ElementType.TextBox; }
        }

        public TextBoxAdaptive mAdaptive
        {
            // Looked up through GetComment on every read; nothing is cached.
            get { return gameObject.GetComment<TextBoxAdaptive>(); }
        }

        /// <summary>
        /// The padding "l|t|r|b" is in design units, so it is scaled to the canvas: the inverse of
        /// the text box's ResetTextRectTransform.
        /// </summary>
        public void Init(TextProperties properties)
        {
            MProperties = properties;
            LInputField input = GetComponent<LInputField>();
            input.text = properties.text;
            if (!string.IsNullOrEmpty(properties.sharp) && input.textViewport != null)
            {
                // Example: "10|20|30|40" with both canvas scales 0.5 gives offsetMin (5, 20) and
                // offsetMax (-15, -10); left and bottom push in from the lower corner, right and
                // top from the upper.
                string[] pad = properties.sharp.Split('|');
                input.textViewport.offsetMin = new Vector2(float.Parse(pad[0]) * ConstValues.CanvasScaleWidth, float.Parse(pad[3]) * ConstValues.CanvasScaleHeight);
                input.textViewport.offsetMax = new Vector2(-float.Parse(pad[2]) * ConstValues.CanvasScaleWidth, -float.Parse(pad[1]) * ConstValues.CanvasScaleHeight);
            }
            mAdaptive.CheckTextBoxBubble();
        }

        public override Properties Properties()
        {
            return MProperties;
        }
    }
}
