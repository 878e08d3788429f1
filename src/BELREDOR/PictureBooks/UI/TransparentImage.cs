using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// A raw image for pictures with transparent parts, sized to its texture by
    /// UIExtensions.SetSpecialNativeSize.
    /// </summary>
    public class TransparentImage : RawImage
    {
    }
}
