/*
 * Storage contract for subscriptions as pairs of message type and subscriber address, with removal
 * of one pair or of every pair for one subscriber.
 */
namespace SimpleServiceBus.Bus.Subscriptions
{
  using System;
  using System.Collections.Generic;

  public interface ISubscriptionRepository
  {
    IList<StoredSubscription> GetAllSubscriptions();
    
    void AddSubscription(Type messageType, 
                         string subscriber);

    void RemoveSubscription(Type messageType, 
                            string subscriber);

    void RemoveAllSubscriptionsForSubscriber(string subscriber);

 }

  /// <summary>
  /// Plain value pair of message type and subscriber address as returned by the repository.
  /// </summary>
  public struct StoredSubscription
  {
    public Type MessageType;
    public string Subscriber;
  }

}
