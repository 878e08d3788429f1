/*
 * Plain serializable data holding an element's settings, with no logic of its own.
 */
namespace BELREDOR.PB
{
    /// <summary>
    /// 元素属性：缩放范围、锁定、透明度(0~1)、声音与素材分类
    /// </summary>
    [System.Serializable]
    public class Properties
    {
        public float scale;
        public float maxScale;
        public float minScale;
        public bool isLocked;
        /// <summary>
        /// Starts at 1, so a freshly made instance is fully opaque.
        /// </summary>
        public float alpha = 1;
        public int soundId;
        public string soundUrl;
        public int category_id;
    }
}
