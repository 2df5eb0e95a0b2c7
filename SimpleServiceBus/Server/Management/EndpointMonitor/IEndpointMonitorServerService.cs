namespace SimpleServiceBus.Server.Management.EndpointMonitor
{
  using System;
  using System.Collections.Generic;
  using Endpoint;
  using Messages.Management.Monitoring;

  /// <summary>
  /// Keeps track of the active endpoints from the notifications they send.
  /// </summary>
  public interface IEndpointMonitorServerService : IEndpointService
  {
    /// <summary>
    /// How often endpoints whose status expired are taken off the active list.
    /// </summary>
    TimeSpan EndpointMonitorInterval { get; set; }

    /// <summary>
    /// Raised for each notification received, and for each expiry the monitor finds.
    /// </summary>
    event EventHandler<EndpointNotificationEventArgs> EndpointStatusChanged;

    void UpdateEndpointStatus(EndpointNotification notification);

    IList<ActiveEndpoint> GetAllActiveEndpoints();
  }
}
