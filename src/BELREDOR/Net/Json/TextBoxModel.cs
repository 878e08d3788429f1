/*
 * A text box style from the asset library, adding two images, a direction and a shape to
 * AssetModel's name and thumbnail.
 */
namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 文本框样式：bg_image_url 为填充图，original_image_url 为边框图
    /// </summary>
    public class TextBoxModel : AssetModel
    {
        public string bg_image_url;
        public string original_image_url;
        public int direction;
        public string shape;
    }
}
