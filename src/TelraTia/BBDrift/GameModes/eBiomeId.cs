/*
 * Enumerates biome ids, with NONE first so it is the default 0.
 */
namespace TelraTia.BBDrift.GameModes
{
    public enum eBiomeId
    {
        NONE,
        CITY,
        DIRT,
        BASE,
    }
}
