using System;

namespace SimpleServiceBus.Messages.Management.Monitoring
{
    /// <summary>
    /// A measurement's last value and, when it can be aggregated, its average since the endpoint came online.
    /// </summary>
    [Serializable]
    public class EndpointMeasurementSummary
    {
        public EndpointMeasurement LastMeasurement { get; set; }

        public double Average { get; set; }
    }
}
