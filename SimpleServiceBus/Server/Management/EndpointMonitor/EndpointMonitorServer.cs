/*
 * Tracks which endpoints are active from the notifications they send, and announces changes.
 * UpdateEndpointStatus is the single entry for every notification: it updates the in-memory list,
 * stores the notification, publishes state changes and raises EndpointStatusChanged for all of
 * them. A timer calls ExpireLapsedEndpoints, which feeds expiry notifications back through
 * UpdateEndpointStatus, so expiries take the same path as received notifications. The list is
 * guarded by locking on itself.
 */
namespace SimpleServiceBus.Server.Management.EndpointMonitor
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Endpoint;
  using Messages.Management.Monitoring;
  using Persistence.Domain.Management.Repositories;
  using Utilities;

  /// <summary>
  /// An online notification or a status update makes an endpoint active, an offline notification or
  /// an expired status update inactive. Online, offline and expiry notifications are published;
  /// every notification is written to the IEndpointStatusRepository when one is registered.
  /// </summary>
  public class EndpointMonitorServer : EndpointServiceBase, IEndpointMonitorServerService
  {
    /// <summary>
    /// Holds one entry per endpoint ID, with that endpoint's last online or status update
    /// notification.
    /// </summary>
    private readonly List<ActiveEndpoint> _activeEndpoints = new List<ActiveEndpoint>();
    private readonly TimerService _monitorTimer;

    public EndpointMonitorServer(TimeSpan endpointMonitorInterval)
    {
      _monitorTimer = new TimerService(endpointMonitorInterval) { PreventConcurrentIntervalProcessing = true };
      _monitorTimer.IntervalElapsed += (sender, e) => ExpireLapsedEndpoints();
    }

    public event EventHandler<EndpointNotificationEventArgs> EndpointStatusChanged;

    public TimeSpan EndpointMonitorInterval
    {
      get { return _monitorTimer.Interval; }
      set { _monitorTimer.Interval = value; }
    }

    public IList<ActiveEndpoint> GetAllActiveEndpoints()
    {
      lock (_activeEndpoints)
        return _activeEndpoints.ToList();
    }

    public void UpdateEndpointStatus(EndpointNotification notification)
    {
      var repository = ServiceManager.GetService<IEndpointStatusRepository>();

      // Error notifications neither add nor remove an endpoint. An online notification or a status
      // update adds the endpoint if it is new.
      if (notification is EndpointOfflineNotification || notification is EndpointStatusExpiredNotification)
        RemoveActiveEndpoint(notification.EndpointID);
      else if (!(notification is EndpointErrorNotification))
        SetLastStatus(notification);

      if (repository != null)
        Store(repository, notification);

      // Status updates and errors are only stored and raised as events, never published.
      if (notification is EndpointOnlineNotification || notification is EndpointOfflineNotification ||
          notification is EndpointStatusExpiredNotification)
        Endpoint.MessageBus.Publish(notification);

      if (EndpointStatusChanged != null)
        EndpointStatusChanged(this, new EndpointNotificationEventArgs { Notification = notification });
    }

    protected override void StartService()
    {
      _monitorTimer.Start();
    }

    protected override void ShutDownService()
    {
      _monitorTimer.Stop();
    }

    private static void Store(IEndpointStatusRepository repository, EndpointNotification notification)
    {
      if (notification is EndpointOnlineNotification)
        repository.UpdateEndpointOnlineStatus((EndpointOnlineNotification)notification);
      else if (notification is EndpointOfflineNotification)
        repository.UpdateEndpointOfflineStatus((EndpointOfflineNotification)notification);
      else if (notification is EndpointStatusExpiredNotification)
        repository.UpdateEndpointExpiredStatus((EndpointStatusExpiredNotification)notification);
      else if (notification is EndpointStatusUpdateNotification)
        repository.AddEndpointStatus((EndpointStatusUpdateNotification)notification);
      else if (notification is EndpointErrorNotification)
        repository.AddEndpointError((EndpointErrorNotification)notification);
    }

    /// <summary>
    /// Replaces the last status, so an online notification that arrives after status updates also
    /// resets the entry's expiry check.
    /// </summary>
    private void SetLastStatus(EndpointNotification notification)
    {
      lock (_activeEndpoints)
      {
        ActiveEndpoint endpoint = _activeEndpoints.FirstOrDefault(e => e.EndpointID == notification.EndpointID);
        if (endpoint == null)
          _activeEndpoints.Add(endpoint = new ActiveEndpoint { EndpointID = notification.EndpointID });
        endpoint.LastStatus = notification;
      }
    }

    private void RemoveActiveEndpoint(string endpointId)
    {
      lock (_activeEndpoints)
        _activeEndpoints.RemoveAll(e => e.EndpointID == endpointId);
    }

    private void ExpireLapsedEndpoints()
    {
      // Only a status update can lapse: an endpoint whose last notification is its online
      // notification stays active until it reports status or goes offline. Example: a report valid
      // for six minutes, with no later report, is expired on the first tick after those six
      // minutes.
      IEnumerable<ActiveEndpoint> lapsed = GetAllActiveEndpoints().Where(
        e => e.LastStatus is EndpointStatusUpdateNotification &&
             ((EndpointStatusUpdateNotification)e.LastStatus).StatusExpirationUtcTime < DateTime.UtcNow);

      foreach (ActiveEndpoint endpoint in lapsed)
        UpdateEndpointStatus(new EndpointStatusExpiredNotification { EndpointID = endpoint.EndpointID });
    }
  }
}
