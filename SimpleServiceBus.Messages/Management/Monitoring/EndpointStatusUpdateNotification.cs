using System;
using System.Collections.Generic;

namespace SimpleServiceBus.Messages.Management.Monitoring
{
    /// <summary>
    /// The endpoint's measurements; the status holds until StatusExpirationUtcTime.
    /// </summary>
    [Serializable]
    public class EndpointStatusUpdateNotification : EndpointNotification
    {
        public DateTime StatusExpirationUtcTime { get; set; }

        public List<EndpointMeasurement> EndpointMeasurements { get; set; }
    }
}
