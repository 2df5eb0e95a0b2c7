/*
 * Endpoint service that hands out one callback per correlation id and passes a message to it
 * through Notify.
 */
namespace SimpleServiceBus.Bus.MessageManagement.Callbacks
{
  using Endpoint;
  using Utilities;

  public interface ICorrelatedCallbackManager : IEndpointService
  {
    ICallback Register(string correlationId);

    void Notify(string correlationId, object message);

  }
}
