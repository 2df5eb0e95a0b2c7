namespace SimpleServiceBus.Persistence.Domain.Management.Entities
{
    /// <summary>
    /// An error an endpoint reported.
    /// </summary>
    public class EndpointError
    {
    }
}
