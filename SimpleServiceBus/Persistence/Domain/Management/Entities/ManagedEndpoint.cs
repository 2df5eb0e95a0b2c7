namespace SimpleServiceBus.Persistence.Domain.Management.Entities
{
    /// <summary>
    /// An endpoint the monitor knows of.
    /// </summary>
    public class ManagedEndpoint
    {
    }
}
