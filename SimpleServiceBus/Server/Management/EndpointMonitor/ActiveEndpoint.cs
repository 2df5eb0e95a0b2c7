namespace SimpleServiceBus.Server.Management.EndpointMonitor
{
  using Messages.Management.Monitoring;

  /// <summary>
  /// An endpoint the monitor counts as active, with the last notification it sent.
  /// </summary>
  public class ActiveEndpoint
  {
    public string EndpointID { get; set; }

    public EndpointNotification LastStatus { get; set; }
  }
}
