using UnityEngine;

namespace TelraTia.BBDrift.Common
{
    /// <summary>
    /// Small 2D geometry helpers.
    /// </summary>
    public static class PhysicsHelpers
    {
        /// <summary>
        /// The vector rotated counter-clockwise by the given angle in degrees.
        /// </summary>
        public static Vector2 RotateBy(Vector2 vector, float degrees)
        {
            float radians = degrees * Mathf.Deg2Rad;
            float sin = Mathf.Sin(radians);
            float cos = Mathf.Cos(radians);

            return new Vector2(vector.x * cos - vector.y * sin, vector.x * sin + vector.y * cos);
        }

        /// <summary>
        /// Whether two axis-aligned boxes, each given by its min and max corners, overlap.
        /// </summary>
        public static bool Overlaps(Vector2 minA, Vector2 maxA, Vector2 minB, Vector2 maxB)
        {
            return minA.x < maxB.x && minB.x < maxA.x && minA.y < maxB.y && minB.y < maxA.y;
        }
    }
}
