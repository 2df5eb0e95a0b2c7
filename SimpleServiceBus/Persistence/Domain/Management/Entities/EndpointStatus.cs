/*
 * Endpoint state; Unknown is member zero, so default values read as Unknown.
 */
namespace SimpleServiceBus.Persistence.Domain.Management.Entities
{
    public enum EndpointStatus
    {
        Unknown,
        Online,
        Offline
    }
}
