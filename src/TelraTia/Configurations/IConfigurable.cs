/*
 * Contract for receiving a DynamicConfiguration subtype through a write-only property.
 */
namespace TelraTia.Configurations
{
    public interface IConfigurable<T> where T:DynamicConfiguration
    {
        T Configuration { set; }
    }
}
