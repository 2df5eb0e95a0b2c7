/*
 * Handler contracts in two forms: an untyped one taking object, and a generic one taking the
 * message type T.
 */
namespace SimpleServiceBus.Bus.MessageManagement.MessageHandling
{
  using Pipeline;

  public interface IMessageHandler
  {
    void Handle(object message, IMessageContext context);
  }

  public interface IMessageHandler<T>
  {
    void Handle(T message, IMessageContext context);
  }
  
}
