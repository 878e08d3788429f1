using System.Collections.Generic;
using System.Reflection;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using UnityEngine;

namespace BELREDOR.PB
{
    /// <summary>
    /// Helpers of the page editor: temporary groups, group matrices and model copies.
    /// </summary>
    public static class LUtil
    {
        /// <summary>
        /// A group model that just encloses the elements: a new id, centred on their joint bounds
        /// in their parent's space, as wide and high as those bounds, unrotated and unscaled.
        /// </summary>
        public static EGroupMpdel CreatTempGroup(List<LElementGamObject> elements)
        {
            EGroupMpdel model = new EGroupMpdel(ConstValues.GetID());
            model.Childs.AddRange(elements);
            Transform parent = elements[0].element_rectTransform.parent;
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, 0f);
            Vector3 max = new Vector3(float.MinValue, float.MinValue, 0f);
            Vector3[] corners = new Vector3[4];
            foreach (LElementGamObject element in elements)
            {
                element.element_rectTransform.GetWorldCorners(corners);
                foreach (Vector3 corner in corners)
                {
                    Vector3 local = parent.InverseTransformPoint(corner);
                    local.z = 0f;
                    min = Vector3.Min(min, local);
                    max = Vector3.Max(max, local);
                }
            }
            Vector3 centre = (min + max) / 2f;
            model.Width = max.x - min.x;
            model.Height = max.y - min.y;
            model.WorldPos = parent.TransformPoint(centre);
            model.matrix = DataConversion.GetInstance().ToMatrixStr(centre, Vector3.zero, Vector3.one);
            return model;
        }

        /// <summary>
        /// The matrix of a group's first child followed by "GM" and the group's own matrix.
        /// </summary>
        public static string Maxter(Transform child, RectTransform group)
        {
            return DataConversion.GetInstance().ToMatrixStr(child) + "GM" + DataConversion.GetInstance().ToMatrixStr(group);
        }

        /// <summary>
        /// The matrix of a group's second child followed by "GW{width}H{height}L{layer}": the
        /// group's size as fractions of the canvas and its layer.
        /// </summary>
        public static string Maxter(Transform child, Vector3 sizeAndLayer)
        {
            return DataConversion.GetInstance().ToMatrixStr(child) + "GW" + DataConversion.Num(sizeAndLayer.x) + "H" + DataConversion.Num(sizeAndLayer.y) + "L" + DataConversion.Num(sizeAndLayer.z);
        }

        public static T GetComment<T>(GameObject gameObject) where T : Component
        {
            return gameObject.GetComment<T>();
        }

        public static void CopyImageElementMode(EImageModel source, EImageModel target)
        {
            CopyFields(source, target);
        }

        public static void CopyTextboxElementMode(ETextBoxModel source, ETextBoxModel target)
        {
            CopyFields(source, target);
        }

        public static void CopyEDynamicElementMode(EDynamicModel source, EDynamicModel target)
        {
            CopyFields(source, target);
        }

        /// <summary>
        /// Every public field, the id included.
        /// </summary>
        private static void CopyFields<T>(T source, T target)
        {
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                field.SetValue(target, field.GetValue(source));
            }
        }
    }
}
