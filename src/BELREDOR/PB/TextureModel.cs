/*
 * Plain serializable record of the image an element shows; its two constructors and CopyValueTo
 * are its only logic.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    /// <summary>
    /// 图片元素当前显示的图片：资源包 id、图片、显示它的 RawImage 与在包中的顺序
    /// </summary>
    [System.Serializable]
    public class TextureModel
    {
        public int ossId;
        public string ossIdStr;
        public Texture tex;
        public RawImage raw;
        /// <summary>
        /// A byte, so the order within the bundle can only run from 0 to 255.
        /// </summary>
        public byte order;
        /// <summary>
        /// Neither constructor sets this, so it starts false, yet CopyValueTo still carries it
        /// across.
        /// </summary>
        public bool insert;

        public TextureModel()
        {
        }

        public TextureModel(int ossId, string ossIdStr, Texture tex, RawImage raw, byte order)
        {
            this.ossId = ossId;
            this.ossIdStr = ossIdStr;
            this.tex = tex;
            this.raw = raw;
            this.order = order;
        }

        /// <summary>
        /// Fills an existing instance field by field so references to target stay valid; tex and
        /// raw are shared references, not duplicated.
        /// </summary>
        public void CopyValueTo(TextureModel target)
        {
            target.ossId = ossId;
            target.ossIdStr = ossIdStr;
            target.tex = tex;
            target.raw = raw;
            target.order = order;
            target.insert = insert;
        }
    }
}
