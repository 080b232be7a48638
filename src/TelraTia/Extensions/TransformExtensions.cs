using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.Extensions
{
    public static class TransformExtensions
    {
        // Handy method to change the lossy scale of a transform in the same way you can change position or rotation

        /// <summary>
        /// Sets the global target scale of a Transform
        /// </summary>
        /// <param name="self">Transform object</param>
        /// <param name="lossyScale">Global target scale</param>
        public static void SetLossyScale(this Transform self, Vector3 lossyScale)
        {
            // Unity's lossyScale is only approximate under rotated, non-uniformly scaled parents,
            // so the result may not match exactly.
            self.localScale = self.localScale.Mul(lossyScale).Div(self.lossyScale);
        }

        public static void ResetLocalValues(this Transform self)
        {
            self.localScale = Vector3.one;
            self.localPosition = Vector3.zero;
            self.localEulerAngles = Vector3.zero;
        }

        public static void FindChildrenByName(this Transform self, ref List<Transform> children, string name, bool ignoreCase = false)
        {
            // This is a substring match, not an exact match, and self is included. Results are
            // appended in pre-order and children is never cleared.
            if (self.name.Contains(name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) == true)
            {
                children.Add(self);
            }

            for (int i = 0; i < self.childCount; i++)
            {
                FindChildrenByName(self.GetChild(i), ref children, name, ignoreCase);
            }
        }
    }
}
