/*
 * Enumerates the three axis-aligned planes, each named by its two axes.
 */
namespace TelraTia.Math
{
    public enum PlaneType
    {
        XY,
        YZ,
        XZ
    }
}
