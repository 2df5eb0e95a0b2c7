using System;

namespace SimpleServiceBus.Messages.Management.Monitoring
{
    /// <summary>
    /// The endpoint has started.
    /// </summary>
    [Serializable]
    public class EndpointOnlineNotification : EndpointNotification
    {
    }
}
