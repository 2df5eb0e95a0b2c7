/*
 * Decides whether a message envelope matches; routes and subscriptions both build on it.
 */
namespace SimpleServiceBus.Bus.MessageManagement
{
  public interface IMessagePredicate
  {
    bool Matches(MessageEnvelope messageEnvelope);
  }
}
