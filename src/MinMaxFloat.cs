using System;
using UnityEngine;

/// <summary>
/// A float range.
/// </summary>
[Serializable]
public struct MinMaxFloat
{
    public float Min;
    public float Max;

    public MinMaxFloat(float min, float max)
    {
        Min = min;
        Max = max;
    }

    /// <summary>
    /// The value at <paramref name="t"/> (clamped to 0..1) between Min and Max.
    /// </summary>
    public float Lerp(float t)
    {
        return Mathf.Lerp(Min, Max, t);
    }

    /// <summary>
    /// A random value between Min and Max.
    /// </summary>
    public float GetRandomValue()
    {
        return UnityEngine.Random.Range(Min, Max);
    }
}
