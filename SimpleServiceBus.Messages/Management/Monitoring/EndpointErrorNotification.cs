using System;

namespace SimpleServiceBus.Messages.Management.Monitoring
{
    /// <summary>
    /// The endpoint reports an error.
    /// </summary>
    [Serializable]
    public class EndpointErrorNotification : EndpointNotification
    {
    }
}
