/*
 * An InputField that makes its protected text component public through a same-named property and
 * holds a text viewport reference.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    /// <summary>
    /// 文本框的输入框：文字组件与文字视口对外可见
    /// </summary>
    public class LInputField : InputField
    {
        public RectTransform textViewport;

        public new Text m_TextComponent
        {
            get { return base.m_TextComponent; }
            set { base.m_TextComponent = value; }
        }
    }
}
