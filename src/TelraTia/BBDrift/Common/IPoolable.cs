/*
 * Contract through which a type supplies an integer starting pool size.
 */
namespace TelraTia.BBDrift.Common
{
    public interface IPoolable
    {
        int StartingPoolSize();
    }
}
