using System;

namespace SimpleServiceBus.Messages.Management.Monitoring
{
    /// <summary>
    /// A notification about one endpoint, sent to or published by the endpoint monitor.
    /// </summary>
    [Serializable]
    public class EndpointNotification
    {
        public string EndpointID { get; set; }
    }
}
