using System;

namespace SimpleServiceBus.Messages.ControlMessages
{
    /// <summary>
    /// Sent by a bus to itself when it starts; it is discarded when it comes back.
    /// </summary>
    [Serializable]
    public class CompletionMessage
    {
    }
}
