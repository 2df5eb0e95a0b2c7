/*
 * Reports an endpoint's health to a monitor service over the endpoint's own message bus. The
 * constructor wires a timer to SendStatus. StartService announces the endpoint and starts the
 * timer; ShutDownService stops the timer and announces the endpoint's departure. Every
 * notification passes through SendToMonitor, which stamps it with the endpoint's ID.
 */
namespace SimpleServiceBus.Endpoint.Management
{
  using System;
  using System.Linq;
  using Messages.Management.Monitoring;
  using Monitoring;
  using Utilities;

  /// <summary>
  /// Tells the monitor at start that the endpoint is online, then every status report interval sends
  /// the probes' measurements, valid for the interval plus the grace period, and at stop that the
  /// endpoint is offline.
  /// </summary>
  public class EndpointManagementClientService : EndpointServiceBase, IEndpointManagementClientService
  {
    private readonly string _monitorServiceAddress;
    private readonly TimeSpan _statusValidity;
    private readonly IEndpointStatusProbe[] _statusProbes;
    private readonly TimerService _statusReportTimer;

    public EndpointManagementClientService(string monitorServiceAddress,
                                           TimeSpan statusReportInterval,
                                           TimeSpan statusReportGracePeriod,
                                           params IEndpointStatusProbe[] statusProbes)
    {
      _monitorServiceAddress = monitorServiceAddress;
      // Example: a 5-minute interval and a 1-minute grace period give 6 minutes, so a report
      // expires one minute after the next one is due.
      _statusValidity = statusReportInterval + statusReportGracePeriod;
      _statusProbes = statusProbes;
      _statusReportTimer = new TimerService(statusReportInterval) { PreventConcurrentIntervalProcessing = true };
      _statusReportTimer.IntervalElapsed += (sender, e) => SendStatus();
    }

    protected override void StartService()
    {
      // Sent before the timer starts, so no status report from this service precedes the online
      // notification.
      SendToMonitor(new EndpointOnlineNotification());
      _statusReportTimer.Start();
    }

    protected override void ShutDownService()
    {
      // Reports are stopped before the offline notification is sent.
      _statusReportTimer.Stop();
      SendToMonitor(new EndpointOfflineNotification());
    }

    private void SendStatus()
    {
      // Each probe is measured at this moment, and ToList fixes the results before sending.
      SendToMonitor(new EndpointStatusUpdateNotification
                    {
                      StatusExpirationUtcTime = DateTime.UtcNow + _statusValidity,
                      EndpointMeasurements = _statusProbes.Select(p => p.TakeMeasurement(Endpoint)).ToList()
                    });
    }

    private void SendToMonitor(EndpointNotification notification)
    {
      notification.EndpointID = Endpoint.Metadata.EndpointID;
      Endpoint.MessageBus.Send(notification, _monitorServiceAddress);
    }
  }
}
