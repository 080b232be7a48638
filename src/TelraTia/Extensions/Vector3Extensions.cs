using UnityEngine;

namespace TelraTia.Extensions
{
    public static class Vector3Extensions
    {
        /// <summary>
        /// Component-wise multiplication.
        /// </summary>
        public static Vector3 Mul(this Vector3 self, Vector3 other)
        {
            return Vector3.Scale(self, other);
        }

        /// <summary>
        /// Component-wise division.
        /// </summary>
        public static Vector3 Div(this Vector3 self, Vector3 other)
        {
            return new Vector3(self.x / other.x, self.y / other.y, self.z / other.z);
        }
    }
}
