/*
 * Runs the handlers resolved for an envelope against its body in order, stopping early when a
 * handler sets AbortMessageProcessing on the shared context.
 */
namespace SimpleServiceBus.Bus.MessageManagement.MessageHandling
{
  using Pipeline;

  public class DefaultMessageDispatcher : IMessageDispatcher
  {
    public void Dispatch(MessageEnvelope messageEnvelope,
                         IMessageContext messageContext)
    {
      var resolver = messageContext.GetLocalService<IMessageHandlerResolutionService>();
      // With no resolution service, or no handlers below, the method returns without handling
      // anything.
      if (resolver == null)
        return;

      IMessageHandler[] handlers = resolver.ResolveHandlersFor(messageEnvelope);
      if (handlers == null)
        return;

      foreach (IMessageHandler handler in handlers)
      {
        handler.Handle(messageEnvelope.Body, messageContext);
        // Checked after each handler, so the aborting handler finishes but every later handler is
        // skipped.
        if (messageContext.AbortMessageProcessing)
          return;
      }
    }
  }
}
