using System;

/// <summary>
/// An int range, both ends included (difficulty windows).
/// </summary>
[Serializable]
public struct MinMaxInt
{
    public int Min;
    public int Max;

    public MinMaxInt(int min, int max)
    {
        Min = min;
        Max = max;
    }
}
