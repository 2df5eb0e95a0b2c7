/*
 * Handler registry that also resolves the handler instances for an envelope.
 */
namespace SimpleServiceBus.Bus.MessageManagement.MessageHandling
{
  public interface IMessageHandlerResolutionService : IMessageHandlerContainer
  {
    IMessageHandler[] ResolveHandlersFor(MessageEnvelope messageEnvelope);
  }
}
