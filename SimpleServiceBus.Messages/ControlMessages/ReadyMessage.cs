using System;

namespace SimpleServiceBus.Messages.ControlMessages
{
    /// <summary>
    /// Tells a distributor that this worker is ready for another message.
    /// </summary>
    [Serializable]
    public class ReadyMessage
    {
    }
}
