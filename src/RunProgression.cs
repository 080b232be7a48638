/// <summary>
/// How a run's content follows the boss progression.
/// </summary>
public static class RunProgression
{
    /// <summary>
    /// How many difficulty levels above the current one have their segments loaded for a run.
    /// </summary>
    private const int NUM_ADDITIONAL_DIFFICULTIES_TO_LOAD = 1;

    public static int NumAdditionalDifficultiesToLoad
    {
        get { return NUM_ADDITIONAL_DIFFICULTIES_TO_LOAD; }
    }
}
