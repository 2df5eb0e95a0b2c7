/*
 * Turns subscribe and unsubscribe request messages into calls on the ISubscriptionManager among
 * the endpoint's local services, resolving the message type from its name.
 */
namespace SimpleServiceBus.Bus.Subscriptions
{
  using System;
  using MessageManagement.MessageHandling;
  using Messages.Subscriptions;
  using Pipeline;

  /// <summary>
  /// Hands subscription requests to the endpoint's subscription manager.
  /// </summary>
  public class SubscriptionRequestHandler : IMessageHandler<SubscribeToMessageRequest>,
                                            IMessageHandler<UnsubscribeFromMessageRequest>
  {
    public void Handle(SubscribeToMessageRequest message, IMessageContext context)
    {
      // Type.GetType with true throws when the name cannot be resolved, so an unknown type fails
      // the handler rather than passing null on.
      context.GetLocalService<ISubscriptionManager>()
        .SubscribeToMessage(Type.GetType(message.MessageType, true), message.SubscriberAddress);
    }

    public void Handle(UnsubscribeFromMessageRequest message, IMessageContext context)
    {
      context.GetLocalService<ISubscriptionManager>()
        .UnsubscribeFromMessage(Type.GetType(message.MessageType, true), message.SubscriberAddress);
    }
  }
}
