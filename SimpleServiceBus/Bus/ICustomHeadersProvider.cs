/*
 * Lets a type expose a replaceable CustomHeaders collection.
 */
namespace SimpleServiceBus.Bus
{
    public interface ICustomHeadersProvider
    {
        CustomHeaders CustomHeaders { get; set; }
    }
}
