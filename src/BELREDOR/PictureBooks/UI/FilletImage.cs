using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// A raw image with rounded corners: Radius holds the radii of the four corners, and the part
    /// of the texture shown is set as a Rect (UvRect) or as x, y, width, height (uv), one value
    /// under both names.
    /// </summary>
    public class FilletImage : MaskableGraphic
    {
        [SerializeField]
        private Texture m_Texture;
        [SerializeField]
        private Rect m_UvRect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField]
        private int[] m_Radius = new int[4];

        public Texture texture
        {
            get
            {
                return m_Texture;
            }
            set
            {
                m_Texture = value;
                SetMaterialDirty();
            }
        }

        public Rect UvRect
        {
            get
            {
                return m_UvRect;
            }
            set
            {
                m_UvRect = value;
                SetVerticesDirty();
            }
        }

        public Vector4 uv
        {
            get
            {
                return new Vector4(m_UvRect.x, m_UvRect.y, m_UvRect.width, m_UvRect.height);
            }
            set
            {
                UvRect = new Rect(value.x, value.y, value.z, value.w);
            }
        }

        public int[] Radius
        {
            get
            {
                return m_Radius;
            }
            set
            {
                m_Radius = value;
                SetVerticesDirty();
            }
        }
    }
}
