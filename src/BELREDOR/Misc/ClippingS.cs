using System.Collections.Generic;
using UnityEngine;

namespace BELREDOR.Misc
{
    /// <summary>
    /// The clipping steps of Lmask2dImage, as the UI's RectMask2D does them: the masks a mask
    /// clips with, and the rect they leave.
    /// </summary>
    public static class ClippingS
    {
        public static void Notify2DMaskStateChanged(Component mask)
        {
            Lmask2dImage.Notify2DMaskStateChanged(mask);
        }

        /// <summary>
        /// The enabled masks from clipper up the hierarchy, clipper first.
        /// </summary>
        public static void GetRectMasksForClip(Lmask2dImage clipper, List<Lmask2dImage> masks)
        {
            masks.Clear();
            foreach (Lmask2dImage mask in clipper.GetComponentsInParent<Lmask2dImage>())
            {
                if (mask.isActiveAndEnabled)
                {
                    masks.Add(mask);
                }
            }
        }

        /// <summary>
        /// The overlap of the masks' canvas rects; validRect is false when there is no mask or no
        /// overlap.
        /// </summary>
        public static Rect FindCullAndClipWorldRect(List<Lmask2dImage> masks, out bool validRect)
        {
            validRect = false;
            if (masks.Count == 0)
            {
                return new Rect();
            }
            Rect clip = masks[0].canvasRect;
            for (int i = 1; i < masks.Count; i++)
            {
                Rect r = masks[i].canvasRect;
                clip = Rect.MinMaxRect(Mathf.Max(clip.xMin, r.xMin), Mathf.Max(clip.yMin, r.yMin), Mathf.Min(clip.xMax, r.xMax), Mathf.Min(clip.yMax, r.yMax));
            }
            if (clip.width <= 0 || clip.height <= 0)
            {
                return new Rect();
            }
            validRect = true;
            return clip;
        }
    }
}
