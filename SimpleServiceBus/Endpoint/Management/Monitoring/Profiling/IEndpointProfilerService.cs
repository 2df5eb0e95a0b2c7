/*
 * Profiler contract with switches for whether it runs at all, whether pipeline components are
 * profiled too, and which pipeline direction, plus a read of the measurements it has gathered.
 */
using System.Collections.Generic;
using SimpleServiceBus.Bus.Pipeline;
using SimpleServiceBus.Messages.Management.Monitoring;

namespace SimpleServiceBus.Endpoint.Management.Monitoring.Profiling
{
    public interface IEndpointProfilerService
    {
        bool Enabled { get; set; }
        bool ProfilePipelineComponents { get; set; }
        PipelineDirection PipelineDirection { get; set; }

        IList<EndpointMeasurement> GetProfilerMeasurements();
    }
}
