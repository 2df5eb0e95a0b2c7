namespace SimpleServiceBus.Endpoint
{
  using Bus;
  using Metadata;
  using Utilities;

  /// <summary>
  /// A messaging endpoint: its description, its local services and the bus they make up.
  /// </summary>
  public interface IMessagingEndpoint : IBackgroundService
  {
    EndpointDescription Metadata { get; }

    EndpointServiceManager LocalServices { get; }

    IMessageBus MessageBus { get; }
  }
}
