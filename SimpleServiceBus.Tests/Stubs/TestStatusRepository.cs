/*
 * Only status updates are kept. They are appended to StatusList under a lock on that list. Online,
 * offline, expired, error and summary notifications are accepted and dropped, so a test can check
 * only the status updates.
 */
using System.Collections.Generic;
using SimpleServiceBus.Messages.Management.Monitoring;
using SimpleServiceBus.Persistence.Domain.Management.Repositories;

namespace SimpleServiceBus.Tests.Stubs
{
    /// <summary>
    /// Keeps the status updates stored in StatusList.
    /// </summary>
    public class TestStatusRepository : IEndpointStatusRepository
    {
        /// <summary>
        /// A public field filled from other threads. Readers should lock the same list before they
        /// enumerate it.
        /// </summary>
        public List<EndpointStatusUpdateNotification> StatusList = new List<EndpointStatusUpdateNotification>();

        public void AddEndpointStatus(EndpointStatusUpdateNotification status)
        {
            lock (StatusList)
                StatusList.Add(status);
        }

        public void AddEndpointError(EndpointErrorNotification error)
        {
        }

        public void UpdateEndpointOnlineStatus(EndpointOnlineNotification onlineNotification)
        {
        }

        public void UpdateEndpointOfflineStatus(EndpointOfflineNotification offlineNotification)
        {
        }

        public void UpdateEndpointExpiredStatus(EndpointStatusExpiredNotification expiredNotification)
        {
        }

        public void UpdateStatusSummaries(EndpointStatusSummaryNotification summaries)
        {
        }
    }
}
