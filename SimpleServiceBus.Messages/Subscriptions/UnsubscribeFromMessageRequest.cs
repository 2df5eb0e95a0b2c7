using System;

namespace SimpleServiceBus.Messages.Subscriptions
{
    /// <summary>
    /// Asks the publisher of MessageType to stop sending it to SubscriberAddress.
    /// </summary>
    [Serializable]
    public class UnsubscribeFromMessageRequest : SubscriptionMessage
    {
    }
}
