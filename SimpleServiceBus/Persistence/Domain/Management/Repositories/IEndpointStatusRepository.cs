/*
 * Write side of endpoint monitoring: each method takes one kind of notification message and either
 * adds a status or error entry or updates an endpoint's online, offline or expired state, or its
 * status summaries.
 */
using SimpleServiceBus.Messages.Management.Monitoring;

namespace SimpleServiceBus.Persistence.Domain.Management.Repositories
{
    public interface IEndpointStatusRepository
    {
        void AddEndpointStatus(EndpointStatusUpdateNotification status);
        void AddEndpointError(EndpointErrorNotification error);
        void UpdateEndpointOnlineStatus(EndpointOnlineNotification onlineNotification);
        void UpdateEndpointOfflineStatus(EndpointOfflineNotification offlineNotification);
        void UpdateEndpointExpiredStatus(EndpointStatusExpiredNotification expiredNotification);
        void UpdateStatusSummaries(EndpointStatusSummaryNotification summaries);
    }
}
