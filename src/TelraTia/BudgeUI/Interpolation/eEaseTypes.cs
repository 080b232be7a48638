/*
 * Names easing curves; most come in In, Out and InOut triples per curve family.
 */
namespace TelraTia.BudgeUI.Interpolation
{
    /// <summary>
    /// Definitions for easings.
    /// </summary>
    public enum eEaseTypes
    {
        /// <summary>
        /// Values count up from 0 in declaration order, so inserting or reordering members changes
        /// any stored integers.
        /// </summary>
        EaseInQuad,
        EaseOutQuad,
        EaseInOutQuad,
        EaseInCubic,
        EaseOutCubic,
        EaseInOutCubic,
        EaseInQuart,
        EaseOutQuart,
        EaseInOutQuart,
        EaseInQuint,
        EaseOutQuint,
        EaseInOutQuint,
        EaseInSine,
        EaseOutSine,
        EaseInOutSine,
        EaseInExpo,
        EaseOutExpo,
        EaseInOutExpo,
        EaseInCirc,
        EaseOutCirc,
        EaseInOutCirc,
        /// <summary>
        /// Linear is 21, after seven In/Out/InOut families (7 × 3 = 21).
        /// </summary>
        Linear,
        Spring,
        EaseInBounce,
        EaseOutBounce,
        EaseInOutBounce,
        EaseInBack,
        EaseOutBack,
        EaseInOutBack,
        EaseInElastic,
        EaseOutElastic,
        EaseInOutElastic,
        /// <summary>
        /// Punch is the last value, 32.
        /// </summary>
        Punch
    }
}
