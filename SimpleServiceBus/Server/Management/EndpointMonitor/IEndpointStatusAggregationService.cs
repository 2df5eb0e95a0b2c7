namespace SimpleServiceBus.Server.Management.EndpointMonitor
{
  using System;
  using Endpoint;

  /// <summary>
  /// Aggregates the measurements of the monitor's active endpoints and broadcasts a summary of them.
  /// </summary>
  public interface IEndpointStatusAggregationService : IEndpointService
  {
    IEndpointMonitorServerService EndpointMonitor { get; }

    TimeSpan StatusBroadcastInterval { get; set; }
  }
}
