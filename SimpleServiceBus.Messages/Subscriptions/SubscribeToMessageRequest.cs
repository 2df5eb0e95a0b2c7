using System;

namespace SimpleServiceBus.Messages.Subscriptions
{
    /// <summary>
    /// Asks the publisher of MessageType to send it to SubscriberAddress.
    /// </summary>
    [Serializable]
    public class SubscribeToMessageRequest : SubscriptionMessage
    {
    }
}
