/*
 * Carries the notification that changed an endpoint's monitored status.
 */
namespace SimpleServiceBus.Server.Management.EndpointMonitor
{
  using System;
  using Messages.Management.Monitoring;

  public class EndpointNotificationEventArgs : EventArgs
  {
    public EndpointNotification Notification { get; set; }
  }
}
