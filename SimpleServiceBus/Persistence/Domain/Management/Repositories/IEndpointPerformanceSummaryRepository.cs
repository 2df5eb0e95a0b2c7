/*
 * Queries for endpoint performance summaries for one endpoint within an optional time window,
 * limited either by result count or by metric name, plus the metric type names found for an
 * endpoint.
 */
using System;
using System.Collections.Generic;
using SimpleServiceBus.Persistence.Domain.Management.Entities;

namespace SimpleServiceBus.Persistence.Domain.Management.Repositories
{
    public interface IEndpointPerformanceSummaryRepository
    {
        IList<EndpointPerformanceSummary> FindByEndpoint(ManagedEndpoint endpoint, int? maxResults, DateTime? startTime, DateTime? endTime);
        IList<EndpointPerformanceSummary> FindByEndpoint(ManagedEndpoint endpoint, string metricName, DateTime? startTime, DateTime? endTime);
        string[] GetMetricTypesForEndpoint(ManagedEndpoint endpoint);
    }
}
