/*
 * A text box element; its text, colour, font and size come from ElementModel, while this class
 * adds the layout and the fill and border colours or images.
 */
namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 文本框元素。shape 为 "左|上|右|下" 的内边距；direction 2 为竖排
    /// </summary>
    public class ETextBoxModel : ElementModel
    {
        public int text_style;
        public int direction;
        public string shape;
        public string fill_color;
        public string fill_url;
        public string side_color;
        public string side_url;

        public ETextBoxModel()
        {
        }

        public ETextBoxModel(int eid, string pageId) : base(eid, pageId)
        {
        }
    }
}
