using System;
using System.Collections.Generic;

namespace SimpleServiceBus.Messages.Management.Monitoring
{
    /// <summary>
    /// The active endpoints with their aggregated measurements.
    /// </summary>
    [Serializable]
    public class EndpointStatusSummaryNotification
    {
        public List<EndpointStatusSummary> ActiveEndpoints { get; set; }
    }
}
