/*
 * A message predicate together with the addresses subscribed to matching messages.
 */
namespace SimpleServiceBus.Bus.Subscriptions
{
  using MessageManagement;

  public interface ISubscription : IMessagePredicate
  {
    string[] Subscribers { get; }
    
  }
}
