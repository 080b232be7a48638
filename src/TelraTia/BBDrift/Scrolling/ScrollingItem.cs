/*
 * Base for items that ScrollController moves each frame, with a per-axis speed multiplier.
 */
using UnityEngine;
namespace TelraTia.BBDrift.Scrolling
{
    public abstract class ScrollingItem : MonoBehaviour
    {
        public Vector2 ScrollSpeedModifier;

        public abstract void UpdateScrolling(Vector2 units);
    }
}
