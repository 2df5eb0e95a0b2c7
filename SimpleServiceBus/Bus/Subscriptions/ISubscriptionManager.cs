/*
 * Endpoint service that publishes a message to its subscribers and keeps subscriptions per message
 * type or for all messages, added and removed by subscriber address; GetSubscribersForMessage
 * returns the addresses for one message.
 */
namespace SimpleServiceBus.Bus.Subscriptions
{
  using System;
  using System.Collections.Generic;
  using Endpoint;
  using Utilities;

  public interface ISubscriptionManager : IEndpointService
  {
    void Publish(object message);

    IList<string> GetSubscribersForMessage(object message);

    void SubscribeToAll(string subscriberAddress);

    void SubscribeToMessage(Type messageType, 
                                  string subscriberAddress);

    void UnsubscribeFromAll(string subscriberAddress);

    void UnsubscribeFromMessage(Type messageType, string subscriberAddress);
    
  }
}
