using System;

namespace SimpleServiceBus.Messages.Management.Monitoring
{
    /// <summary>
    /// The endpoint's last status expired before a new one came.
    /// </summary>
    [Serializable]
    public class EndpointStatusExpiredNotification : EndpointNotification
    {
    }
}
