namespace SimpleServiceBus.Persistence.Domain.Management.Entities
{
    /// <summary>
    /// An endpoint's aggregated measurements over a period.
    /// </summary>
    public class EndpointPerformanceSummary
    {
    }
}
