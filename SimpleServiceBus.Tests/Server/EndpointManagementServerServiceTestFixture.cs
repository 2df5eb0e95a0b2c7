/*
 * Tests the endpoint monitor server on a test endpoint configured as a monitor, with a stub status
 * repository. ProcessIncomingMessages feeds online, status-update and offline notifications
 * through TestBus.ReceiveMessage, then checks GetAllActiveEndpoints and the number of published
 * messages. A short status expiry and a 50 ms monitor interval let a sleep push the endpoint
 * offline by timeout. StartStopTest checks that the service's IsRunning follows the endpoint's
 * Start and Stop.
 */
using System;
using System.Threading;
using NUnit.Framework;
using SimpleServiceBus.Configuration;
using SimpleServiceBus.Persistence.Domain.Management.Repositories;
using SimpleServiceBus.Server.Configuration;
using SimpleServiceBus.Server.Management.EndpointMonitor;
using SimpleServiceBus.Tests.Stubs;
using SimpleServiceBus.Messages;
using SimpleServiceBus.Messages.Management.Monitoring;
using Is = NUnit.Framework.Is;

namespace SimpleServiceBus.Tests.Server
{
    [TestFixture]
    public class EndpointManagementServerServiceTestFixture
    {
        private static TestEndpoint CreateEndpoint()
        {
            IEndpointBuilder builder = TestEndpoint.ConfigureEndpoint();
            // Both spans are ten minutes; ProcessIncomingMessages later lowers
            // EndpointMonitorInterval to 50 ms so the timeout path can run within the test.
            EndpointMonitorConfiguration.ConfigureEndpointAsEndpointMonitor(builder, TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(10));
            // The monitor's IEndpointStatusRepository is the test stub instead of a persistent
            // store.
            builder.RegisterService<IEndpointStatusRepository, TestStatusRepository>();
            // The cast uses as, so a builder whose Endpoint is not a TestEndpoint yields null, and
            // callers would fail on first use.
            return builder.Endpoint as TestEndpoint;
        }

        [Test]
        public void ProcessIncomingMessages()
        {
            // Setup
            var endpoint = CreateEndpoint();
            var monitor = (EndpointMonitorServer)endpoint.LocalServices.GetService<IEndpointMonitorServerService>();
            var bus = (TestBus)endpoint.MessageBus;
            // Clearing both lists makes the later PublishedMessages counts refer only to this
            // test's traffic.
            bus.PublishedMessages.Clear();
            bus.SentMessages.Clear();
            endpoint.Start();

            // Start reporting
            var optionalSwitchOn = new EndpointOnlineNotification {EndpointID = "testid"};
            bus.ReceiveMessage(optionalSwitchOn);
            var endpoints = monitor.GetAllActiveEndpoints();
            Assert.That(endpoints.Count, Is.EqualTo(1));
            Assert.That(endpoints[0].EndpointID, Is.EqualTo("testid"));
            // AreSame shows the monitor stores the received notification instance itself as
            // LastStatus, not a copy.
            Assert.AreSame(endpoints[0].LastStatus, optionalSwitchOn);

            // Status report
            var status = new EndpointStatusUpdateNotification { EndpointID = "testid",
                StatusExpirationUtcTime = DateTime.Now.ToUniversalTime().AddMilliseconds(60) };
            // With a 50 ms check interval and a status that expires 60 ms after creation, the
            // endpoint should time out soon after the next few checks.
            monitor.EndpointMonitorInterval = TimeSpan.FromMilliseconds(50);
            bus.ReceiveMessage(status);
            endpoints = monitor.GetAllActiveEndpoints();
            Assert.That(endpoints.Count, Is.EqualTo(1));
            Assert.That(endpoints[0].LastStatus, Is.Not.Null);
            Assert.AreSame(endpoints[0].LastStatus, status);

            // Let Things Sit For A Bit Until Timeout 
            Thread.Sleep(500);
            // After 500 ms, well past the 60 ms expiry and several 50 ms checks, the endpoint is
            // no longer listed as active.
            endpoints = monitor.GetAllActiveEndpoints();
            Assert.That(endpoints.Count, Is.EqualTo(0));
            Assert.That(bus.PublishedMessages.Count, Is.EqualTo(2)); // State Change To Online And Offline - So Should Be 2 Published Messages

            // Bring Back Online
            status.StatusExpirationUtcTime = DateTime.Now.ToUniversalTime().AddMinutes(1);
            // The same status instance, now expiring a minute ahead, brings the endpoint back
            // online.
            bus.ReceiveMessage(status);
            endpoints = monitor.GetAllActiveEndpoints();
            Assert.That(endpoints.Count, Is.EqualTo(1));
            // A 100 ms wait spans two check intervals but stays far short of the one-minute
            // expiry, so the endpoint must remain active.
            Thread.Sleep(100);
            endpoints = monitor.GetAllActiveEndpoints();
            Assert.That(endpoints.Count, Is.EqualTo(1));

            // Optionally Take Offline
            var switchedOff = new EndpointOfflineNotification { EndpointID = "testid" };
            // An offline notification removes the endpoint at once, without waiting for expiry.
            bus.ReceiveMessage(switchedOff);
            endpoints = monitor.GetAllActiveEndpoints();
            Assert.That(endpoints.Count, Is.EqualTo(0));
            Assert.That(bus.PublishedMessages.Count, Is.EqualTo(3)); // Online -> Offline -> Online -> Offline = 3
            // Stopping the endpoint also stops the monitor service, as StartStopTest checks.
            endpoint.Stop();
        }

        [Test]
        public void StartStopTest()
        {
                // Arrange
                var endpoint = CreateEndpoint();
                var server = endpoint.LocalServices.GetService<IEndpointMonitorServerService>();

                // Act - Start 
                endpoint.Start();
                // Starting the endpoint also starts the monitor service it hosts.
                Assert.IsTrue(server.IsRunning);

                // Act - Stop
                endpoint.Stop();
                Assert.IsFalse(server.IsRunning);
        }
    }
}
