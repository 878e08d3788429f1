/*
 * Image element component: reports the Image type and returns the ImageProperties last given to
 * Init, or an empty set before any Init.
 */
using UnityEngine.UI;

namespace BELREDOR.PB
{
    /// <summary>
    /// 图片元素的交互组件：图片文字与属性
    /// </summary>
    public class AInterImage : AInterBase
    {
        public Text MText;
        public ImageProperties MProperties = new ImageProperties();

        public override ElementType MInterType
        {
            get { return ElementType.Image; }
        }

        /// <summary>
        /// Keeps the passed object itself, not a copy, so later edits to it show through
        /// Properties().
        /// </summary>
        public void Init(ImageProperties properties)
        {
            MProperties = properties;
        }

        public override Properties Properties()
        {
            return MProperties;
        }
    }
}
