using System;

namespace SimpleServiceBus.Messages.Management.Monitoring
{
    /// <summary>
    /// Asks an endpoint to answer with an EndpointPingResponse.
    /// </summary>
    [Serializable]
    public class EndpointPingRequest
    {
        public string Message { get; set; }
    }
}
