/*
 * Builds running statistics from the monitor's notifications and broadcasts them on a timer.
 * Between StartService and ShutDownService it listens to EndpointStatusChanged on the monitor it
 * was given, folding each notification into a per-endpoint aggregate. BroadcastSummary snapshots
 * all aggregates under the same lock and sends the summary outside it. Aggregates live only in
 * memory and are dropped when an endpoint goes offline or expires, so averages restart when it
 * comes back.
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
  /// Keeps, per active endpoint and measurement, the last value and the average of the aggregatable
  /// values since the endpoint came online. Every StatusBroadcastInterval it publishes them as an
  /// EndpointStatusSummaryNotification, which it also stores when an IEndpointStatusRepository is
  /// registered.
  /// </summary>
  public class EndpointStatusAggregationService : EndpointServiceBase, IEndpointStatusAggregationService
  {
    private readonly List<EndpointAggregate> _endpoints = new List<EndpointAggregate>();
    private readonly TimerService _broadcastTimer;

    public EndpointStatusAggregationService(IEndpointMonitorServerService endpointMonitor, TimeSpan statusBroadcastInterval)
    {
      EndpointMonitor = endpointMonitor;
      _broadcastTimer = new TimerService(statusBroadcastInterval) { PreventConcurrentIntervalProcessing = true };
      _broadcastTimer.IntervalElapsed += (sender, e) => BroadcastSummary();
    }

    public IEndpointMonitorServerService EndpointMonitor { get; private set; }

    public TimeSpan StatusBroadcastInterval
    {
      get { return _broadcastTimer.Interval; }
      set { _broadcastTimer.Interval = value; }
    }

    protected override void StartService()
    {
      // Subscribed at start and unsubscribed at shutdown, so notifications outside that window are
      // not aggregated.
      EndpointMonitor.EndpointStatusChanged += OnEndpointStatusChanged;
      _broadcastTimer.Start();
    }

    protected override void ShutDownService()
    {
      _broadcastTimer.Stop();
      EndpointMonitor.EndpointStatusChanged -= OnEndpointStatusChanged;
    }

    private void OnEndpointStatusChanged(object sender, EndpointNotificationEventArgs e)
    {
      EndpointNotification notification = e.Notification;
      if (notification is EndpointErrorNotification)
        return;

      lock (_endpoints)
      {
        EndpointAggregate endpoint = _endpoints.FirstOrDefault(a => a.EndpointID == notification.EndpointID);
        // Removing an unknown endpoint does nothing, since List.Remove of null finds no match.
        if (notification is EndpointOfflineNotification || notification is EndpointStatusExpiredNotification)
        {
          _endpoints.Remove(endpoint);
          return;
        }

        // An online notification creates an empty aggregate, so the endpoint appears in summaries
        // before its first report.
        if (endpoint == null)
          _endpoints.Add(endpoint = new EndpointAggregate { EndpointID = notification.EndpointID });

        var update = notification as EndpointStatusUpdateNotification;
        if (update != null && update.EndpointMeasurements != null)
          foreach (EndpointMeasurement measurement in update.EndpointMeasurements)
            endpoint.Add(measurement);
      }
    }

    private void BroadcastSummary()
    {
      EndpointStatusSummaryNotification summary;
      // Only the snapshot is taken under the lock; storing and publishing run outside it, so
      // incoming notifications are not blocked while they run.
      lock (_endpoints)
        summary = new EndpointStatusSummaryNotification
                  {
                    ActiveEndpoints = _endpoints.Select(e => e.Summarize()).ToList()
                  };

      var repository = ServiceManager.GetService<IEndpointStatusRepository>();
      if (repository != null)
        repository.UpdateStatusSummaries(summary);

      Endpoint.MessageBus.Publish(summary);
    }

    private class EndpointAggregate
    {
      private readonly List<MeasurementAggregate> _measurements = new List<MeasurementAggregate>();

      public string EndpointID;

      public void Add(EndpointMeasurement measurement)
      {
        // Last is set right after an aggregate is added, within the same locked call, so it is
        // never null here.
        MeasurementAggregate aggregate = _measurements.FirstOrDefault(m => m.Last.Name == measurement.Name);
        if (aggregate == null)
          _measurements.Add(aggregate = new MeasurementAggregate());

        aggregate.Last = measurement;
        if (measurement.CanAggregate)
        {
          // Value is parsed as a double in the current culture; for example, aggregatable values
          // "10" and "20" give Sum 30 and Count 2.
          aggregate.Sum += double.Parse(measurement.Value);
          aggregate.Count++;
        }
      }

      public EndpointStatusSummary Summarize()
      {
        // Average is Sum divided by Count, for example 30 / 2 = 15, or 0 when no aggregatable
        // value was seen.
        return new EndpointStatusSummary
               {
                 EndpointID = EndpointID,
                 StatusMeasurements = _measurements.Select(m => new EndpointMeasurementSummary
                                                                {
                                                                  LastMeasurement = m.Last,
                                                                  Average = m.Count > 0 ? m.Sum / m.Count : 0
                                                                }).ToList()
               };
      }
    }

    /// <summary>
    /// Last holds the newest measurement of one name; Sum and Count cover only the aggregatable
    /// measurements.
    /// </summary>
    private class MeasurementAggregate
    {
      public EndpointMeasurement Last;
      public double Sum;
      public int Count;
    }
  }
}
