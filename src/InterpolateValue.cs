using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * An advanced value interpolator that allows you to interpolate a value using different ease types.
 * Allows you to modify duration or speed while it's interpolating.
 * You have to manually call GetValue() every frame to update the interpolation.
 */
public class InterpolateValue {

    // PUBLIC PROPERTIES
    public float TimeScale { get { return m_TimeScale; } set { m_TimeScale = value; } }
    public float StartValue { get { return m_StartValue; } }
    public float TargetValue { get { return m_TargetValue; } }
    /// <summary>
    /// -1 is the idle marker. Every start, stop and finish path writes either -1 or a time of zero
    /// or more, so any other value means an interpolation is running.
    /// </summary>
    public bool IsInterpolating { get { return m_CurrentEaseTime != -1; } }
    /// <summary>
    /// Clamped so the idle marker -1 reads as ratio 0 rather than a negative ratio.
    /// </summary>
    public float CurrentRatio { get { return Mathf.Clamp01(m_CurrentEaseTime / m_InterpolationDuration); } }

    // PRIVATE PROPERTIES
    private EaseType m_EaseType;
    private float m_InterpolationDuration;
    private float m_StartValue;
    private float m_TargetValue;
    private float m_CurrentEaseTime = -1;
    private float m_TimeScale = 1;
    /// <summary>
    /// For normal eases this is the signed distance from start to target. For plateau eases it
    /// holds the apex as an absolute value, not an offset.
    /// </summary>
    private float m_ValueModifier = 1;
    private float m_CurrValue;
    private float m_PrevValue;

    private const float HALF_PI = 1.5707964f;

    private static float m_ExpoBase;
    private static float ExpoBase {
        get {
            // Computed on first use. 0 can mean "not computed yet" because the result, 1024, is
            // never 0.
            if (m_ExpoBase == 0) {
                m_ExpoBase = Mathf.Pow(2, 10);
            }

            return m_ExpoBase;
        }
    }

    // PRIVATE STATIC PROPERTIES
    private static readonly List<KeyValuePair<float, float>> RUBBER_BAND_THRESHOLDS = new List<KeyValuePair<float, float>>() {
            new KeyValuePair<float, float>(0, 1f),
            new KeyValuePair<float, float>(.65f, .5f),
            new KeyValuePair<float, float>(.86f, .2f),
            new KeyValuePair<float, float>(1f, 0f),
        };

    //A list of the supported and unsupported ease types
    public enum EaseType {
        Linear,
        QuadIn,
        QuadOut,
        QuadInOut,
        CubeIn,
        CubeOut,
        CubeInOut,
        CircIn,
        CircOut,
        CircInOut,
        ExpoIn,
        ExpoOut,
        ExpoInOut,
        QuadPlateau,
        CubePlateau,
        ExpoPlateau,
        RubberBand,
        SinIn,
        SinOut,
        SinInOut
    }

    // A list used to get a list of the default ease types that do not peek in the middle (does not emulate plateaus)
    public static readonly EaseType[] DEFAULT_EASE_TYPES = new EaseType[] {
        EaseType.Linear,
        EaseType.SinIn,
        EaseType.SinOut,
        EaseType.SinInOut,
        EaseType.QuadIn,
        EaseType.QuadOut,
        EaseType.QuadInOut,
        EaseType.CubeIn,
        EaseType.CubeOut,
        EaseType.CubeInOut,
        EaseType.CircIn,
        EaseType.CircOut,
        EaseType.CircInOut,
        EaseType.ExpoIn,
        EaseType.ExpoOut,
        EaseType.ExpoInOut,
    };

    // A list of all the "plateau" ease types
    private static readonly List<EaseType> ALL_PLATEAU_EASE_TYPES = new List<EaseType>() {
        EaseType.QuadPlateau,
        EaseType.CubePlateau,
        EaseType.ExpoPlateau,
        EaseType.RubberBand,
    };

    /**
     * A dictionary for "start value", "target value" and "duration" ease functions. Duration ease types might have a different algorithm/code.
     * Not all ease types can be used with "target value" and "duration". If there isn't a matching function, it means the ease type is not supported with "target value" and "duration". 
     */
    private static readonly Dictionary<EaseType, Func<float, float, float, float>> SPEED_INTERPOLATION_FUNCTIONS = new Dictionary<EaseType, Func<float, float, float, float>>() {
        { EaseType.Linear       , Linear        },
        { EaseType.SinIn        , SinIn         },
        { EaseType.SinOut       , SinOut        },
        { EaseType.SinInOut     , SinInOut      },
        { EaseType.QuadIn       , QuadIn        },
        { EaseType.QuadOut      , QuadOut       },
        { EaseType.QuadInOut    , QuadInOut     },
        { EaseType.CubeIn       , CubeIn        },
        { EaseType.CubeOut      , CubeOut       },
        { EaseType.CubeInOut    , CubeInOut     },
        { EaseType.CircIn       , CircIn        },
        { EaseType.CircOut      , CircOut       },
        { EaseType.CircInOut    , CircInOut     },
        { EaseType.ExpoIn       , ExpoIn        },
        { EaseType.ExpoOut      , ExpoOut       },
        { EaseType.ExpoInOut    , ExpoInOut     },
        { EaseType.QuadPlateau  , QuadPlateau   },
        { EaseType.CubePlateau  , CubePlateau   },
        { EaseType.ExpoPlateau  , ExpoPlateau   },
        { EaseType.RubberBand   , RubberBand    },
    };

    // Contains a list of the functions linked to the ease types to interpolate them in the opposite direction.
    private static readonly Dictionary<EaseType, Func<float, float, float, float>> INVERSE_INTERPOLATION_FUNCTIONS = new Dictionary<EaseType, Func<float, float, float, float>>() {
        { EaseType.Linear       , InverseLinear     },
        { EaseType.QuadIn       , InverseQuadIn     },
    };

    /**
     * Begin/modify a duration interpolation.
     */
    public void StartDurationInterpolation(float startValue, float targetValue, float duration, EaseType? easeType = null) {
        // A null ease type keeps the previous curve, so a call can retarget without changing the
        // ease.
        if (easeType != null) {
            // Plateau types are sent to the plateau starter, which treats targetValue as the apex
            // and returns to startValue.
            if (ALL_PLATEAU_EASE_TYPES.Contains((EaseType)easeType)) {
                StartPlateauDurationInterpolation(startValue, targetValue, duration, (EaseType)easeType);
                return;
            }

            m_EaseType = (EaseType)easeType;
        }

        m_StartValue = startValue;
        m_TargetValue = targetValue;
        m_InterpolationDuration = duration;
        // Start 2 and target 10 give a modifier of 8.
        m_ValueModifier = m_TargetValue - m_StartValue;
        // A zero or negative duration finishes at once, and the next GetValue returns the target.
        m_CurrentEaseTime = (m_InterpolationDuration <= 0) ? -1 : 0;
        // Both are reset so the first GetDeltaValue is measured from the start value rather than
        // from the previous run.
        m_CurrValue = m_PrevValue = m_StartValue;
    }

    /**
     * Begin/modify the speed interpolation. Speed will be calculated based on the current value.
     */
    public void StartSpeedInterpolation(float startValue, float targetValue, float speed, EaseType? easeType = null) {
        if (easeType != null) {
            if (ALL_PLATEAU_EASE_TYPES.Contains((EaseType)easeType)) {
                StartPlateauSpeedInterpolation(startValue, targetValue, speed, (EaseType)easeType);
                return;
            }

            m_EaseType = (EaseType)easeType;
        }

        m_StartValue = startValue;
        m_TargetValue = targetValue;
        m_ValueModifier = m_TargetValue - m_StartValue;
        // Speed is distance per second. Start 2, target 10 and speed 4 give 2 seconds. Zero speed,
        // or a negative one, gives a duration of 0 or less and ends at once.
        m_InterpolationDuration = (speed == 0) ? 0 : (Mathf.Abs(m_ValueModifier) / speed);
        m_CurrentEaseTime = (m_InterpolationDuration <= 0) ? -1 : 0;
        m_CurrValue = m_PrevValue = m_StartValue;
    }

    /**
     * Start a duration interpolation that reaches a top value at 50% of the duration. 
     * Once it reached the peek, it reverses toward the start value.
     */
    public void StartPlateauDurationInterpolation(float startValue, float apex, float duration, EaseType easeType = EaseType.QuadPlateau) {
        if (!ALL_PLATEAU_EASE_TYPES.Contains(easeType)) {
            StartDurationInterpolation(startValue, apex, duration, easeType);
            return;
        }

        m_EaseType = easeType;
        m_StartValue = startValue;
        // Target equals start so that the resting value after the curve ends is the start value.
        m_TargetValue = startValue;
        m_InterpolationDuration = duration;
        // Stored as an absolute apex, because the plateau ease functions expect that. Unlike the
        // other starters, this one leaves m_CurrValue and m_PrevValue as they were.
        m_ValueModifier = apex;
        m_CurrentEaseTime = (m_InterpolationDuration <= 0) ? -1 : 0;
    }

    /**
     * Start a speed interpolation that reaches a top value one way and then reverses toward the start value. 
     */
    public void StartPlateauSpeedInterpolation(float startValue, float apex, float speed, EaseType easeType = EaseType.QuadPlateau) {
        if (!ALL_PLATEAU_EASE_TYPES.Contains(easeType)) {
            StartSpeedInterpolation(startValue, apex, speed, easeType);
            return;
        }

        m_EaseType = easeType;
        m_StartValue = startValue;
        m_TargetValue = startValue;
        m_ValueModifier = apex;
        // The distance covers the way up and the way back, hence times two. Start 0, apex 5 and
        // speed 10 give 1 second.
        m_InterpolationDuration = (speed == 0) ? 0 : (Mathf.Abs((apex - startValue) * 2) / speed);
        m_CurrentEaseTime = (m_InterpolationDuration <= 0) ? -1 : 0;
    }

    /**
     * Modify an existing duration interpolation.
     */
    public void ModifyDurationInterpolation(float newTargetValue, float duration) {
        // Only ease types with an inverse function can be retargeted. Calls for any other type
        // change nothing.
        if (!INVERSE_INTERPOLATION_FUNCTIONS.ContainsKey(m_EaseType)) {
            return;
        }

        // Sampled before the modifier changes so the current value can be mapped to a ratio on the
        // new curve without a jump. Linear example: start 0 and target 10 at ratio .5 give 5.
        // Retargeting to 20 then maps 5 to ratio .25.
        float currRatioValue = GetValue(m_EaseType, CurrentRatio, m_ValueModifier, m_StartValue);

        if (ALL_PLATEAU_EASE_TYPES.Contains(m_EaseType)) {
            m_ValueModifier = newTargetValue;
        } else {
            m_TargetValue = newTargetValue;
            m_ValueModifier = m_TargetValue - m_StartValue;
        }

        m_InterpolationDuration = duration;

        // An idle interpolation only takes the new parameters; it is not restarted.
        if (IsInterpolating) {
            m_CurrentEaseTime = (m_InterpolationDuration <= 0) ? -1 : (GetRatio(m_EaseType, currRatioValue, m_ValueModifier, m_StartValue) * m_InterpolationDuration);
        }
    }

    /**
    * Modify an existing speed interpolation.
    */
    public void ModifySpeedInterpolation(float newTargetValue, float speed) {
        if (!INVERSE_INTERPOLATION_FUNCTIONS.ContainsKey(m_EaseType)) {
            return;
        }

        float currRatioValue = GetValue(m_EaseType, CurrentRatio, m_ValueModifier, m_StartValue);

        if (ALL_PLATEAU_EASE_TYPES.Contains(m_EaseType)) {
            m_ValueModifier = newTargetValue;
            m_InterpolationDuration = (speed == 0) ? 0 : (Mathf.Abs((newTargetValue - m_StartValue) * 2) / speed);

        } else {
            m_TargetValue = newTargetValue;
            m_ValueModifier = m_TargetValue - m_StartValue;
            m_InterpolationDuration = (speed == 0) ? 0 : (Mathf.Abs(m_ValueModifier) / speed);
        }

        if (IsInterpolating) {
            m_CurrentEaseTime = (m_InterpolationDuration == 0) ? -1 : (GetRatio(m_EaseType, currRatioValue, m_ValueModifier, m_StartValue) * m_InterpolationDuration);
        }
    }

    /**
     * Set the interpolation's current value (works only if there is an existing, running interpolation and the interpolation's ease type supports this functionality).
     */
    public void SetCurrentInterpolationValue(float currentValue) {
        if (!INVERSE_INTERPOLATION_FUNCTIONS.ContainsKey(m_EaseType)) {
            return;
        }

        // Clamped so values beyond either end pin the time to the start or the end. Since the
        // result is never negative, this also restarts an idle interpolation.
        m_CurrentEaseTime = Mathf.Clamp01(GetRatio(m_EaseType, currentValue, m_ValueModifier, m_StartValue)) * m_InterpolationDuration;
    }

    /**
     * Stop interpolation. Next time GetValue() is called, it will return the end value.
    */
    public void StopInterpolation() {
        // After this, GetValue returns the resting value: the target, or the start for plateau
        // types.
        m_CurrentEaseTime = -1;
    }

    /**
     * Reset current interpolation (start from the beginning) but doesn't stop it if it's interpolating.
     */
    public void Reset() {
        // An idle interpolation stays idle.
        if (IsInterpolating) {
            m_CurrentEaseTime = 0;
        }
    }

    /**
     * Get the value's change from the last time the target value was fetched.
     */
    public float GetDeltaValue() {
        // The left operand runs first and shifts the old current value into m_PrevValue, so the
        // result is the change since the previous fetch.
        return GetValue() - m_PrevValue;
    }

    /**
     * Fetches the value. Interpolates it if it's being interpolated (also takes care of the time update).
     */
    public float GetValue() {
        // Every call advances time by one frame's deltaTime, so calling more than once per frame
        // speeds the interpolation up.
        m_PrevValue = m_CurrValue;
        m_CurrValue = GetValueWrapper();

        return m_CurrValue;
    }

    public static float GetValue(EaseType easeType, float ratio, float modifier, float startValue = 0) {
        if (SPEED_INTERPOLATION_FUNCTIONS.ContainsKey(easeType)) {
            return SPEED_INTERPOLATION_FUNCTIONS[easeType](ratio, modifier, startValue);
        }

        // Ease types without a function stay at startValue.
        return startValue;
    }

    private static float GetRatio(EaseType easeType, float value, float modifier, float startValue = 0) {
        if (INVERSE_INTERPOLATION_FUNCTIONS.ContainsKey(easeType)) {
            return INVERSE_INTERPOLATION_FUNCTIONS[easeType](value, modifier, startValue);
        }
        // With no inverse, the ratio falls back to 0, the start of the curve.
        return 0;
    }

    // EASE EQUATIONS (FROM EaseUnity: http://devmag.org.za/2011/04/05/understanding-and-using-easing-equations/)
    public static float Linear(float ratio, float modifier, float startValue = 0) {
        return modifier * ratio + startValue;
    }

    private static float InverseLinear(float value, float modifier, float startValue) {
        // Requires a non-zero modifier, meaning start and target must differ.
        return (value - startValue) / modifier;
    }

    public static float SinIn(float ratio, float modifier, float startValue = 0) {
        return -modifier * Mathf.Cos(ratio * HALF_PI) + modifier + startValue;
    }

    public static float SinOut(float ratio, float modifier, float startValue = 0) {
        return modifier * Mathf.Sin(ratio * HALF_PI) + startValue;
    }

    public static float SinInOut(float ratio, float modifier, float startValue = 0) {
        return -0.5f * modifier * (Mathf.Cos(ratio * Mathf.PI) - 1) + startValue;
    }

    public static float QuadIn(float ratio, float modifier, float startValue = 0) {
        return modifier * Mathf.Pow(ratio, 2) + startValue;
    }

    private static float InverseQuadIn(float value, float modifier, float startValue) {
        // The floor at 0 keeps the square root real for values that lie before the start, in the
        // curve's direction.
        return Mathf.Pow(Mathf.Max(0f, (value - startValue) / modifier), 0.5f);
    }

    public static float QuadOut(float ratio, float modifier, float startValue = 0) {
        return -modifier * (ratio) * (ratio - 2) + startValue;
    }

    public static float QuadInOut(float ratio, float modifier, float startValue = 0) {
        // In-out curves double the ratio. The first half eases in and the second half eases out,
        // each covering half of the modifier.
        ratio *= 2;
        if (ratio < 1) {
            return 0.5f * modifier * Mathf.Pow(ratio, 2) + startValue;
        }
        return -0.5f * modifier * ((ratio - 1) * (ratio - 3) - 1) + startValue;
    }

    // Reaches the top peek at 50% of the duration
    public static float QuadPlateau(float ratio, float modifier, float startValue = 0) {
        float amt;

        // Maps ratio 0..1 to -1..1 and squares it. The result is 1 at both ends and 0 in the
        // middle, so the value is startValue at the ends and the apex at .5.
        amt = 2 * ratio - 1;
        amt = Mathf.Pow(amt, 2);

        return (startValue - modifier) * amt + modifier;
    }

    public static float CubeIn(float ratio, float modifier, float startValue = 0) {
        return modifier * Mathf.Pow(ratio, 3) + startValue;
    }

    public static float CubeOut(float ratio, float modifier, float startValue = 0) {
        return modifier * (Mathf.Pow(ratio - 1, 3) + 1) + startValue;
    }

    public static float CubeInOut(float ratio, float modifier, float startValue = 0) {
        ratio *= 2;
        if (ratio < 1) {
            return 0.5f * modifier * Mathf.Pow(ratio, 3) + startValue;
        }
        return 0.5f * modifier * (Mathf.Pow(ratio - 2, 3) + 2) + startValue;
    }

    // Reaches the top peek at 50% of the duration
    public static float CubePlateau(float ratio, float modifier, float startValue = 0) {
        // Folds both halves onto -1..0. The cube then rises to the apex at .5 and mirrors back
        // down.
        if (ratio < 0.5f) {
            ratio = 2 * ratio - 1;
        } else {
            ratio = -2 * ratio + 1;
        }

        return (modifier - startValue) * (Mathf.Pow(ratio, 3) + 1) + startValue;
    }

    public static float CircIn(float ratio, float modifier, float startValue = 0) {
        return -modifier * (Mathf.Sqrt(1 - Mathf.Pow(ratio, 2)) - 1) + startValue;
    }

    public static float CircOut(float ratio, float modifier, float startValue = 0) {
        return modifier * Mathf.Sqrt(1 - Mathf.Pow(ratio - 1, 2)) + startValue;
    }

    public static float CircInOut(float ratio, float modifier, float startValue = 0) {
        ratio *= 2;
        if (ratio < 1) {
            return -0.5f * modifier * (Mathf.Sqrt(1 - Mathf.Pow(ratio, 2)) - 1) + startValue;
        }
        return 0.5f * modifier * (Mathf.Sqrt(1 - Mathf.Pow(ratio - 2, 2)) + 1) + startValue;
    }

    public static float ExpoIn(float ratio, float modifier, float startValue = 0) {
        return modifier * Mathf.Pow(ExpoBase, (ratio - 1)) + startValue;
    }

    public static float ExpoOut(float ratio, float modifier, float startValue = 0) {
        return modifier * (-Mathf.Pow(ExpoBase, -ratio) + 1) + startValue;
    }

    public static float ExpoInOut(float ratio, float modifier, float startValue = 0) {
        ratio *= 2;
        if (ratio < 1) {
            return 0.5f * modifier * Mathf.Pow(ExpoBase, (ratio - 1)) + startValue;
        }
        return 0.5f * modifier * (-Mathf.Pow(ExpoBase, 1 - ratio) + 2) + startValue;
    }

    // Reaches the top peek at 50% of the duration
    public static float ExpoPlateau(float ratio, float modifier, float startValue = 0) {
        // The folded exponent is 0 at both ends, which gives startValue. It is near -1 at .5,
        // where the power is 1/1024, so the value gets within about 0.1% of the apex but never
        // reaches it exactly.
        if (ratio < 0.5f) {
            ratio *= -1;
        } else {
            ratio--;
        }

        return (modifier - startValue) * (-Mathf.Pow(ExpoBase, 2 * ratio) + 1) + startValue;
    }

    // Reaches the top peek before going back to the initial value (bends like a rubber band)
    public static float RubberBand(float ratio, float modifier, float startValue = 0) {
        // Walks from the last segment start downward to find the segment holding the ratio. It
        // rescales the ratio to 0..1 inside that segment and scales the modifier by the segment's
        // value. Ratio .75 becomes about .48 at half the modifier. Ratio 0 matches no entry,
        // because the test is strict, and passes through unchanged.
        for (int i = RUBBER_BAND_THRESHOLDS.Count - 2; i >= 0; i--) {
            if (ratio > RUBBER_BAND_THRESHOLDS[i].Key) {
                ratio = (ratio - RUBBER_BAND_THRESHOLDS[i].Key) / (RUBBER_BAND_THRESHOLDS[i + 1].Key - RUBBER_BAND_THRESHOLDS[i].Key);
                modifier *= RUBBER_BAND_THRESHOLDS[i].Value;
                break;
            }
        }

        return QuadPlateau(ratio, modifier, startValue);
    }

    private float GetValueWrapper() {
        if (!IsInterpolating) {
            return GetDefaultValue();
        }

        // TimeScale multiplies frame time: 0 pauses the interpolation and 2 runs it twice as fast.
        m_CurrentEaseTime += Time.deltaTime * m_TimeScale;

        // On finishing, the resting value is returned exactly rather than the curve sampled at
        // ratio 1.
        if (m_CurrentEaseTime >= m_InterpolationDuration) {
            m_CurrentEaseTime = -1;
            return GetDefaultValue();
        }

        float ratio = (m_CurrentEaseTime / m_InterpolationDuration);

        if (SPEED_INTERPOLATION_FUNCTIONS.ContainsKey(m_EaseType)) {
            return SPEED_INTERPOLATION_FUNCTIONS[m_EaseType](ratio, m_ValueModifier, m_StartValue);
        }

        return m_TargetValue;
    }

    private float GetDefaultValue() {
        // Plateau curves end where they began, so their resting value is the start.
        if (ALL_PLATEAU_EASE_TYPES.Contains(m_EaseType)) {
            return m_StartValue;
        }

        return m_TargetValue;
    }
}
