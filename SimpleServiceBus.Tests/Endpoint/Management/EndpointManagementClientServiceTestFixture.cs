/*
 * Runs an endpoint whose bus only records sends, with the endpoint manager aimed at "monitor" and
 * fed by one probe. The endpoint is started and stopped, and the test then checks the recorded
 * messages. Every message goes only to the monitor and carries this endpoint's ID. The first is an
 * online notice and the last an offline notice. The second is a status update that carries the
 * probe's reading and an expiry still in the future.
 */
using System;
using System.Linq;
using System.Threading;
using NUnit.Framework;
using SimpleServiceBus.Configuration;
using SimpleServiceBus.Messages.Management.Monitoring;
using SimpleServiceBus.Tests.Stubs;

namespace SimpleServiceBus.Tests.Endpoint.Management
{
    [TestFixture]
    public class EndpointManagementClientServiceTestFixture
    {
        [Test]
        public void Reports_Online_Status_With_Probe_Measurement_And_Offline_To_Monitor()
        {
            IEndpointBuilder builder = TestEndpoint.ConfigureEndpoint();
            builder.Metadata.EndpointID = "reporter";
            builder.ConfigureEndpointManager("monitor", TimeSpan.FromMilliseconds(20), TimeSpan.FromSeconds(1),
                                             new TestStatusProbe { Name = "probe", TestCustomProperty2 = "42" });
            var bus = (TestBus)builder.Endpoint.MessageBus;

            builder.Endpoint.Start();
            // Polls for at most 500 × 10 ms = 5 seconds, until the online notice and at least one
            // status update have been sent from the manager's own threads.
            for (int i = 0; i < 500 && bus.SentMessages.Count < 2; i++)
                Thread.Sleep(10);
            builder.Endpoint.Stop();

            SentMessage[] sent;
            // Takes a snapshot under the same lock TestBus uses for its sends, because background
            // threads may still be adding to the list.
            lock (bus.SentMessages)
                sent = bus.SentMessages.ToArray();
            Assert.That(sent.All(m => m.Recipients.SequenceEqual(new[] { "monitor" })));
            Assert.That(sent.All(m => ((EndpointNotification)m.Message).EndpointID == "reporter"));
            Assert.That(sent.First().Message, Is.TypeOf(typeof(EndpointOnlineNotification)));
            Assert.That(sent.Last().Message, Is.TypeOf(typeof(EndpointOfflineNotification)));

            // Takes the second message as a status update, since the online notice is always sent
            // first.
            var status = (EndpointStatusUpdateNotification)sent[1].Message;
            // The probe reports TestCustomProperty2 as its value, so the single measurement must
            // read "42".
            Assert.That(status.EndpointMeasurements.Single().Value, Is.EqualTo("42"));
            Assert.That(status.StatusExpirationUtcTime, Is.GreaterThan(DateTime.UtcNow));
        }
    }
}
