/*
 * Contract for a filter that processes a FilterableConfiguration given untyped data.
 */
namespace TelraTia.Configurations.Filtering
{
    public interface IFilter
    {
        void Process(FilterableConfiguration configuration, object data);
    }
}
