/*
 * TakeMeasurement ignores the endpoint and copies the probe's Name, UnitOfMeasurement and DataType
 * into a new measurement, with TestCustomProperty2 as its value. TestCustomProperty is not read
 * here. An unset DataType is Numeric, the enum's first member.
 */
using System;
using SimpleServiceBus.Endpoint;
using SimpleServiceBus.Endpoint.Management.Monitoring;
using SimpleServiceBus.Messages.Management.Monitoring;

namespace SimpleServiceBus.Tests.Stubs
{
    /// <summary>
    /// Probe with two custom properties for the configuration; it measures TestCustomProperty2.
    /// </summary>
    public class TestStatusProbe : IEndpointStatusProbe
    {
        public string Name { get; set; }
        public string UnitOfMeasurement { get; set; }
        public MeasurementDataType DataType { get; set; }
        public DateTime TestCustomProperty { get; set; }
        public string TestCustomProperty2 { get; set; }

        public EndpointMeasurement TakeMeasurement(IMessagingEndpoint endpoint)
        {
            return new EndpointMeasurement
                       {
                           Name = Name,
                           UnitOfMeasurement = UnitOfMeasurement,
                           DataType = DataType,
                           Value = TestCustomProperty2
                       };
        }
    }
}
