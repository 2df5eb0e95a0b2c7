using System;

namespace SimpleServiceBus.Messages.Management.Monitoring
{
    /// <summary>
    /// The endpoint has stopped.
    /// </summary>
    [Serializable]
    public class EndpointOfflineNotification : EndpointNotification
    {
    }
}
