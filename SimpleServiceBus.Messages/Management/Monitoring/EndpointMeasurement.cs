using System;

namespace SimpleServiceBus.Messages.Management.Monitoring
{
    /// <summary>
    /// One value taken by a status probe.
    /// </summary>
    [Serializable]
    public class EndpointMeasurement
    {
        public string Name { get; set; }

        public string UnitOfMeasurement { get; set; }

        public string Value { get; set; }

        public MeasurementDataType DataType { get; set; }

        /// <summary>
        /// True when the values can be averaged.
        /// </summary>
        public bool CanAggregate { get; set; }
    }
}
