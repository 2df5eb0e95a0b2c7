namespace SimpleServiceBus.Endpoint
{
  using Utilities;

  /// <summary>
  /// Background service of an endpoint; it finds the other services through ServiceManager, the
  /// endpoint's local services unless a service manager was given at construction.
  /// </summary>
  public abstract class EndpointServiceBase : BackgroundServiceBase, IEndpointService
  {
    private readonly EndpointServiceManager _serviceManager;

    protected EndpointServiceBase()
    {
    }

    protected EndpointServiceBase(EndpointServiceManager serviceManager)
    {
      _serviceManager = serviceManager;
    }

    public IMessagingEndpoint Endpoint { get; set; }

    public virtual EndpointServiceManager ServiceManager
    {
      get
      {
        if (_serviceManager != null)
          return _serviceManager;
        return Endpoint != null ? Endpoint.LocalServices : null;
      }
    }
  }
}
