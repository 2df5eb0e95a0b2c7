/*
 * Ties an endpoint's lifetime to its service manager: the endpoint owns its metadata and
 * LocalServices, and starting or stopping it starts or stops every local service.
 */
namespace SimpleServiceBus.Endpoint
{
  using Bus;
  using Metadata;
  using Utilities;

  /// <summary>
  /// An endpoint whose start and stop start and stop its local services.
  /// </summary>
  public class MessagingEndpoint : BackgroundServiceBase, IMessagingEndpoint
  {
    public MessagingEndpoint()
    {
      Metadata = new EndpointDescription();
      LocalServices = new EndpointServiceManager(this);
    }

    public EndpointDescription Metadata { get; private set; }

    public EndpointServiceManager LocalServices { get; private set; }

    public IMessageBus MessageBus
    {
      // Looked up on every read, so it returns whichever IMessageBus is registered at that time.
      get { return LocalServices.GetService<IMessageBus>(); }
    }

    protected override void StartService()
    {
      LocalServices.Start();
    }

    protected override void ShutDownService()
    {
      LocalServices.Stop();
    }
  }
}
