/*
 * Adds the placement, size, lock, opacity, sound and text settings shared by the page element
 * models that extend it; both constructors only pass the id and page down.
 */
using BELREDOR.Misc;

namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 页上元素的位置与显示。matrix 为 DataConversion 的变换字符串；scale、min_scale、max_scale
    /// 为数字字符串；transparency 0..255；is_lock 1 为锁定；group_id -1000 为不在组中
    /// </summary>
    public class ElementModel : ElementBaseModel
    {
        /// <summary>
        /// The initializer runs under either constructor, so every new element, including one read
        /// from JSON without a group_id, starts outside any group.
        /// </summary>
        public int group_id = ConstValues.DEFAULT_GROUP_ID;
        public int layer;
        public string matrix;
        public float Width;
        public float Height;
        public string scale;
        public string min_scale;
        public string max_scale;
        public int is_lock;
        public int transparency;
        public int sound_id;
        public string sound_url;
        public string text;
        public string text_color;
        public string text_name;
        public int text_size;

        public ElementModel()
        {
        }

        public ElementModel(int eid, string pageId) : base(eid, pageId)
        {
        }
    }
}
