namespace TelraTia.SeededRandom
{
    /// <summary>
    /// An object that gets its own deterministic instance of <see cref="Random"/> from a parent random.
    /// </summary>
    public interface ISeed
    {
        /// <summary>
        /// Takes this object's own random instance from the given parent random.
        /// </summary>
        void SeedRandom(Random random);

        /// <summary>
        /// Offset added to the seed so that objects of the same class get different instances.
        /// </summary>
        int GetSeedOffset();
    }
}
