using UnityEngine;

namespace BELREDOR.PB
{
    /// <summary>
    /// 纹理池中的一项。每次取出 Data 计一次引用，ClearReference 减一次
    /// </summary>
    public class LTextureResource : ILReference
    {
        private Texture2D data;

        public string Name { get; private set; }
        public string PageId { get; private set; }
        public int ReferenceCount { get; private set; }

        public LTextureResource(string name, string pageId)
        {
            Name = name;
            PageId = pageId;
        }

        public LTextureResource(string name, string pageId, Texture2D texture) : this(name, pageId)
        {
            data = texture;
        }

        public Texture2D Data
        {
            get
            {
                if (data != null)
                {
                    ReferenceCount++;
                }
                return data;
            }
            set { data = value; }
        }

        public int ClearReference()
        {
            return --ReferenceCount;
        }

        /// <summary>
        /// Drops the pool's hold on the texture; Resources.UnloadUnusedAssets then frees it once
        /// nothing else holds it. Shared textures such as the default one are not destroyed.
        /// </summary>
        public void Clear()
        {
            data = null;
            ReferenceCount = 0;
        }
    }
}
