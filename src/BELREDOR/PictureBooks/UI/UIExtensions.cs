/*
 * Extension helpers for scaling and measuring UI. ResetRecttransform multiplies a RectTransform's
 * offsets, any Text font size and any layout-group cell size, spacing and padding by one ratio.
 * ResetAll applies it to a hierarchy including its root, and ResetChildren to everything below the
 * root. The other helpers size images to a fixed edge, map local positions to UV, test ranges and
 * rectangles, and find the extreme x values in a point array.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    public static class UIExtensions
    {
        public static void ResetRecttransform(this RectTransform rect, float ratio)
        {
            // Scaling both offsets scales the rect's size and its inset from the anchors together;
            // offsetMin (10,10) with ratio 2 becomes (20,20).
            rect.offsetMin *= ratio;
            rect.offsetMax *= ratio;
            Text currrentText = rect.GetComponent<Text>();
            if (currrentText)
                currrentText.fontSize = (int)(currrentText.fontSize * ratio);
            //内容显示的布局
            GridLayoutGroup gridLayout = rect.GetComponent<GridLayoutGroup>();
            if (gridLayout)
            {
                gridLayout.cellSize *= ratio;
                gridLayout.spacing *= ratio;
                // Padding is an int, so each value truncates: 5 * 0.5 = 2.5 gives 2, and scaling
                // back by 2 gives 4, not 5. Cell size and spacing are floats and keep fractions.
                gridLayout.padding.left = (int)(gridLayout.padding.left * ratio);
                gridLayout.padding.right = (int)(gridLayout.padding.right * ratio);
                gridLayout.padding.top = (int)(gridLayout.padding.top * ratio);
                gridLayout.padding.bottom = (int)(gridLayout.padding.bottom * ratio);
            };
            HorizontalLayoutGroup horizontalLayout = rect.GetComponent<HorizontalLayoutGroup>();
            if (horizontalLayout)
            {
                horizontalLayout.spacing *= ratio;
                horizontalLayout.padding.left = (int)(horizontalLayout.padding.left * ratio);
                horizontalLayout.padding.right = (int)(horizontalLayout.padding.right * ratio);
                horizontalLayout.padding.top = (int)(horizontalLayout.padding.top * ratio);
                horizontalLayout.padding.bottom = (int)(horizontalLayout.padding.bottom * ratio);
            };
            VerticalLayoutGroup verticalLayout = rect.GetComponent<VerticalLayoutGroup>();
            if (verticalLayout)
            {
                verticalLayout.spacing *= ratio;
                verticalLayout.padding.left = (int)(verticalLayout.padding.left * ratio);
                verticalLayout.padding.right = (int)(verticalLayout.padding.right * ratio);
                verticalLayout.padding.top = (int)(verticalLayout.padding.top * ratio);
                verticalLayout.padding.bottom = (int)(verticalLayout.padding.bottom * ratio);
            };
        }

        public static void ResetAll(this RectTransform parentRect, float ratio)
        {
            // Passing true includes inactive children; the array also contains parentRect itself,
            // so the root is scaled too.
            RectTransform[] rects = parentRect.GetComponentsInChildren<RectTransform>(true);
            for (int i = 0; i < rects.Length; i++)
            {
                ResetRecttransform(rects[i], ratio);
            }

        }
        /// <summary>
        /// 重置所有子节点rect
        /// </summary>
        /// <param name="parentRect"></param>
        /// <param name="ratio"></param>
        public static void ResetChildren(this RectTransform parentRect, float ratio)
        {
            RectTransform[] rects = parentRect.GetComponentsInChildren<RectTransform>(true);
            if (rects.Length == 0) return;
            // Starting at 1 skips index 0, which is parentRect itself, so the root keeps its size.
            for (int i = 1; i < rects.Length; i++)
            {
                ResetRecttransform(rects[i], ratio);
            }
        }

        /// <summary>
        /// 判断float是否在min到max区间内
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param> 
        /// <param name="max"></param>
        /// <returns></returns>
        public static bool IsInRange(this float value, float min, float max)
        {
            // Both bounds are inclusive.
            if (value >= min && value <= max)
                return true;
            return false;
        }

        public static void SetSpecialNativeSize(this RawImage image, float fixedSize)
        {
            if (image.texture == null) return;
            // Height is fixed and width follows the aspect ratio: a 400x200 texture with fixedSize
            // 100 gives ratio 0.5 and size 200x100.
            float ratio = fixedSize / image.texture.height;
            image.GetComponent<RectTransform>().sizeDelta = new Vector2(image.texture.width * ratio, fixedSize);
        }

        public static void SetSpecialNativeSize(this TransparentImage image, float maxSize)
        {
            if (image.texture == null) return;
            float ratio;
            Vector2 sizeDelta;
            // The longer side becomes maxSize, and square textures take the height branch; a
            // 300x600 texture with maxSize 150 gives ratio 0.25 and size 75x150.
            if (image.texture.width > image.texture.height)
            {
                ratio = maxSize / image.texture.width;
                sizeDelta = new Vector2(maxSize, image.texture.height * ratio);
            }
            else
            {
                ratio = maxSize / image.texture.height;
                sizeDelta = new Vector2(image.texture.width * ratio, maxSize);
            }
            image.GetComponent<RectTransform>().sizeDelta = sizeDelta;
        }

        public static Vector2 GetUvByLocalPos(this RectTransform rect, Vector3 localPos)
        {
            // Treats localPos as measured from the rect's centre: with width 200, x of -100 maps
            // to 0, 0 maps to 0.5 and 100 maps to 1.
            float x = localPos.x / rect.rect.width + 0.5f;
            float y = localPos.y / rect.rect.height + 0.5f;
            return new Vector2(x, y);
        }

        public static bool IsInRect(this Vector3 vec, Vector4 area)
        {
            // area holds the bounds as (minX, minY, maxX, maxY), all inclusive.
            if (vec.x.IsInRange(area.x, area.z) && vec.y.IsInRange(area.y, area.w))
            {
                return true;
            }
            return false;
        }

        public static bool SetStruct<T>(this T currentValue, T newValue) where T : struct
        {
            // Returns false when the default comparer finds the values equal, and true otherwise.
            if (EqualityComparer<T>.Default.Equals(currentValue, newValue)) return false;
            currentValue = newValue;
            return true;
        }

        public static float GetLeftPosX(this Vector3[] vec)
        {
            // Starts at float.MaxValue, so an empty array returns float.MaxValue.
            float leftX = float.MaxValue;
            for (int i = 0; i < vec.Length; i++)
            {
                if (vec[i].x < leftX) leftX = vec[i].x;
            }
            return leftX;
        }

        public static float GetRightPosX(this Vector3[] vec)
        {
            // float.MinValue is the most negative float, so an empty array returns it.
            float rightX = float.MinValue;
            for (int i = 0; i < vec.Length; i++)
            {
                if (vec[i].x > rightX) rightX = vec[i].x;
            }
            return rightX;
        }
    }
}
