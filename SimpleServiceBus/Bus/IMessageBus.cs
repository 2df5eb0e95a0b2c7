/*
 * Endpoint service contract for messaging: publish and subscribe by type, send locally or to
 * destinations, reply, and forward an envelope. Both Send overloads return an ICallback for
 * awaiting a response.
 */
namespace SimpleServiceBus.Bus
{
  using MessageManagement.Callbacks;
  using Endpoint;
  using Utilities;

  public interface IMessageBus : IEndpointService
  {
    void Publish(object message);

    void Subscribe<T>();

    void Unsubscribe<T>();

    void SendLocal(object message);

    ICallback Send(object message);

    ICallback Send(object message, params string[] destinations);

    void Reply(object message);

    void Forward(MessageEnvelope messageEnvelope, params string[] destinations);
  }
}
