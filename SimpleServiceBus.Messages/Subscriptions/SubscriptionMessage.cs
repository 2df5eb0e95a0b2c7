using System;

namespace SimpleServiceBus.Messages.Subscriptions
{
    /// <summary>
    /// A subscriber address and the assembly-qualified name of the message type it is about.
    /// </summary>
    [Serializable]
    public class SubscriptionMessage
    {
        public string MessageType { get; set; }

        public string SubscriberAddress { get; set; }
    }
}
