using System;
using System.Collections.Generic;

namespace SimpleServiceBus.Messages.Management.Monitoring
{
    /// <summary>
    /// One active endpoint's measurements, in the order the endpoint sent them.
    /// </summary>
    [Serializable]
    public class EndpointStatusSummary
    {
        public string EndpointID { get; set; }

        public List<EndpointMeasurementSummary> StatusMeasurements { get; set; }
    }
}
