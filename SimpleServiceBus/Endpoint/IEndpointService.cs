/*
 * A background service that holds a settable reference to its endpoint.
 */
namespace SimpleServiceBus.Endpoint
{
  using Utilities;

  public interface IEndpointService : IBackgroundService
  {
    IMessagingEndpoint Endpoint { get;
                                  set; }
  }
}
