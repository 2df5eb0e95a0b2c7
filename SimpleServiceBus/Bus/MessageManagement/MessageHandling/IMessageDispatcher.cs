/*
 * Contract for delivering an envelope to its handlers within a given message context.
 */
namespace SimpleServiceBus.Bus.MessageManagement.MessageHandling
{
  using Pipeline;

  public interface IMessageDispatcher
  {
    void Dispatch(MessageEnvelope messageEnvelope,
                  IMessageContext messageContext);
  }
}
