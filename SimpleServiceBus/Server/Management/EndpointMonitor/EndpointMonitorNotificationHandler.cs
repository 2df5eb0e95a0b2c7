namespace SimpleServiceBus.Server.Management.EndpointMonitor
{
  using Bus.MessageManagement.MessageHandling;
  using Bus.Pipeline;
  using Messages.Management.Monitoring;

  /// <summary>
  /// Hands the endpoint notifications to the endpoint monitor. An endpoint that is no monitor, but
  /// registers this assembly's handlers, has none and drops them.
  /// </summary>
  public class EndpointMonitorNotificationHandler : IMessageHandler<EndpointNotification>
  {
    public void Handle(EndpointNotification message, IMessageContext context)
    {
      var monitor = context.GetLocalService<IEndpointMonitorServerService>();
      if (monitor != null)
        monitor.UpdateEndpointStatus(message);
    }
  }
}
