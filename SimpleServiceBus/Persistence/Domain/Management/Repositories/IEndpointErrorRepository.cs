/*
 * Queries for stored endpoint errors: one by id, or lists for a single endpoint or for all
 * endpoints, each narrowed by an optional result count and date range.
 */
using System;
using System.Collections.Generic;
using SimpleServiceBus.Persistence.Domain.Management.Entities;

namespace SimpleServiceBus.Persistence.Domain.Management.Repositories
{
    public interface IEndpointErrorRepository
    {
        EndpointError Get(int errorId);
        IList<EndpointError> FindByEndpoint(ManagedEndpoint endpoint, int? maxResults, DateTime? startDate, DateTime? endDate);
        IList<EndpointError> FindAll(int? maxResults, DateTime? startDate, DateTime? endDate);
    }
}
