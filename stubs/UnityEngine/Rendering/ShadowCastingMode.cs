// Stand-in for the UnityEngine.Rendering namespace (Unity engine): the game imports it; this enum keeps it present.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }
}
