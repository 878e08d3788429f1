/*
 * One stroke point: position, scale, rotation, colour, size and material, plus a flag for the
 * stroke's last point.
 */
using UnityEngine;

namespace BELREDOR.Draw02
{
    /// <summary>A sample or an interpolated point of a stroke; pooled by PointPools.</summary>
    public class Point
    {
        public Vector2 Position;
        public float Scale = 1f;
        public bool IsLast;
        public Color32 MColor;
        public float Size;
        public Material MMaterial;
        public Quaternion Rotation;

        /// <summary>
        /// Copies all seven fields, so a pooled point can take another's values. MMaterial is
        /// copied as a reference, so both points share one material.
        /// </summary>
        public void CopyFrom(Point other)
        {
            Position = other.Position;
            Scale = other.Scale;
            IsLast = other.IsLast;
            MColor = other.MColor;
            Size = other.Size;
            MMaterial = other.MMaterial;
            Rotation = other.Rotation;
        }
    }
}
