/*
 * Lookup of managed endpoints, either one by its string endpoint id or all of them as a list.
 */
using System.Collections.Generic;
using SimpleServiceBus.Persistence.Domain.Management.Entities;

namespace SimpleServiceBus.Persistence.Domain.Management.Repositories
{
    public interface IManagedEndpointRepository
    {
        ManagedEndpoint GetByEndpointId(string endpointId);
        IList<ManagedEndpoint> FindAll();
    }
}
