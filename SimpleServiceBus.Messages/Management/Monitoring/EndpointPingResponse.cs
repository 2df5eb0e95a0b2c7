using System;

namespace SimpleServiceBus.Messages.Management.Monitoring
{
    /// <summary>
    /// An endpoint's answer to an EndpointPingRequest.
    /// </summary>
    [Serializable]
    public class EndpointPingResponse
    {
        public string Message { get; set; }
    }
}
