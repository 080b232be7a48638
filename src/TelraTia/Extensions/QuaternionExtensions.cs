/*
 * A quaternion is rejected when all four components are zero, or when any component is NaN. NaN is
 * found by summing the components, since NaN carries through addition.
 */
using UnityEngine;

namespace TelraTia.Extensions
{
    /// <summary>
    /// <para>
    /// Source: <a href="http://answers.unity3d.com/questions/815011/how-to-check-if-a-quaternion-is-valid.html">answers.unity3d</a>
    /// </para>
    /// </summary>
    public static class QuaternionExtensions
    {
        public static bool IsValid(this Quaternion quaternion)
        {
            bool isNaN = float.IsNaN(quaternion.x + quaternion.y + quaternion.z + quaternion.w);
            bool isZero = quaternion.x == 0 && quaternion.y == 0 && quaternion.z == 0 && quaternion.w == 0;

            return !(isNaN || isZero);
        }
    }
}
