namespace SimpleServiceBus.Server.Configuration
{
  using System;
  using System.Configuration;
  using Management.EndpointMonitor;
  using SimpleServiceBus.Configuration;

  /// <summary>
  /// The endpoint monitor's configuration section.
  /// </summary>
  public class EndpointMonitorConfiguration : ConfigurationSection
  {
    [ConfigurationProperty("statusBroadcastInterval", DefaultValue = "00:01:00")]
    public TimeSpan StatusBroadcastInterval
    {
      get { return (TimeSpan)this["statusBroadcastInterval"]; }
    }

    [ConfigurationProperty("endpointMonitorInterval", DefaultValue = "00:01:00")]
    public TimeSpan EndpointMonitorInterval
    {
      get { return (TimeSpan)this["endpointMonitorInterval"]; }
    }

    /// <summary>
    /// Makes the built endpoint an endpoint monitor: registers the monitor server, the status
    /// aggregation service and the handler of the endpoint notifications.
    /// </summary>
    public static void ConfigureEndpointAsEndpointMonitor(IEndpointBuilder builder,
                                                          TimeSpan statusBroadcastInterval,
                                                          TimeSpan endpointMonitorInterval)
    {
      IEndpointMonitorServerService monitor =
        builder.RegisterService<IEndpointMonitorServerService>(new EndpointMonitorServer(endpointMonitorInterval));
      builder.RegisterService<IEndpointStatusAggregationService>(
        new EndpointStatusAggregationService(monitor, statusBroadcastInterval));
      builder.MessageHandlers.RegisterMessageHandler(typeof(EndpointMonitorNotificationHandler));
    }
  }
}
