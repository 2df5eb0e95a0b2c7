/*
 * Drives the endpoint status aggregation service through a test endpoint. Status updates and an
 * offline notice go into its EndpointMonitor, a stub repository records stored statuses, and a
 * stub bus captures the summary notifications the service publishes. The service works in the
 * background once the endpoint starts, so the test sleeps between steps before checking the
 * repository or the bus's last published message. A second test checks that starting and stopping
 * the endpoint also starts and stops the service.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using SimpleServiceBus.Configuration;
using SimpleServiceBus.Persistence.Domain.Management.Repositories;
using SimpleServiceBus.Messages.Management.Monitoring;
using SimpleServiceBus.Server.Configuration;
using SimpleServiceBus.Server.Management.EndpointMonitor;
using SimpleServiceBus.Tests.Stubs;
using System.Threading;

namespace SimpleServiceBus.Tests.Server
{
    [TestFixture]
    public class EndpointStatusAggregationServiceTestFixture
    {
        /// <summary>
        /// Configures the endpoint as an endpoint monitor with both intervals at ten minutes, and
        /// registers the stub status repository so stored statuses can be counted. The test later
        /// shortens the broadcast interval itself on the running service.
        /// </summary>
        private static TestEndpoint CreateEndpoint()
        {
            IEndpointBuilder builder = TestEndpoint.ConfigureEndpoint();
            EndpointMonitorConfiguration.ConfigureEndpointAsEndpointMonitor(builder,
                TimeSpan.FromMinutes(10),
                TimeSpan.FromMinutes(10));
            builder.RegisterService<IEndpointStatusRepository, TestStatusRepository>();

            return builder.Endpoint as TestEndpoint;
        }

        private static EndpointStatusUpdateNotification CreateUpdate(string epId, params EndpointMeasurement[] measurements)
        {
            return new EndpointStatusUpdateNotification()
            {
                EndpointID = epId,
                EndpointMeasurements = new List<EndpointMeasurement>(measurements)
            };
        }

        private static EndpointMeasurement CreateMeasurement(string name, object value)
        {
            // Value is always stored as text through ToString, so the integer 2 becomes "2". The
            // data type and CanAggregate flags set below decide how that text is treated.
            EndpointMeasurement measurement = new EndpointMeasurement()
            {
                Name = name,
                UnitOfMeasurement = "Unit",
                Value = value.ToString()
            };

            // Boolean is tested first because bool is itself a value type and would otherwise fall
            // into the numeric branch. For example, false gives Boolean and is not aggregated,
            // while 2 and 5.5 give Numeric and are aggregated. The string "hello" is a reference
            // type, so it gives DateTime and is not aggregated.
            if (value is Boolean)
            {
                measurement.CanAggregate = false;
                measurement.DataType = MeasurementDataType.Boolean;
            }
            else if (value.GetType().IsValueType)
            {
                measurement.CanAggregate = true;
                measurement.DataType = MeasurementDataType.Numeric;
            }
            else
            {
                measurement.CanAggregate = false;
                measurement.DataType = MeasurementDataType.DateTime;
            }

            return measurement;
        }

        [Test]
        public void ProcessIncomingMessages()
        {
            TestEndpoint endpoint = CreateEndpoint();
            TestBus testBus = endpoint.MessageBus as TestBus;
            // Clearing here means only messages published after this point are counted and
            // type-checked below.
            testBus.PublishedMessages.Clear();
            IEndpointStatusAggregationService aggregationService = endpoint.LocalServices.GetService<IEndpointStatusAggregationService>();

            endpoint.Start();

            aggregationService.EndpointMonitor.UpdateEndpointStatus(
                CreateUpdate("testEp1",
                    CreateMeasurement("testM1", 2),
                    CreateMeasurement("testM2", false)));

            aggregationService.EndpointMonitor.UpdateEndpointStatus(
                CreateUpdate("testEp2",
                    CreateMeasurement("testM3", 5.5),
                    CreateMeasurement("testM4", "hello")));

            Thread.Sleep(50);

            TestStatusRepository tsr = (TestStatusRepository)endpoint.LocalServices.GetService<IEndpointStatusRepository>();
            Assert.That(tsr.StatusList.Count, Is.EqualTo(2));

            // Shortening the broadcast interval on the running service lets summaries appear
            // within the following 100 ms sleep.
            aggregationService.StatusBroadcastInterval = TimeSpan.FromMilliseconds(50);
            Thread.Sleep(100);

            Assert.That(testBus.PublishedMessages.Count, Is.GreaterThan(0));
            foreach(SentMessage msg in testBus.PublishedMessages)
            {
                Assert.That(msg.Message, Is.TypeOf(typeof(EndpointStatusSummaryNotification)));
            }

            EndpointStatusSummaryNotification total = testBus.LastPublished.Message as EndpointStatusSummaryNotification;
            Assert.IsNotNull(total);
            Assert.That(total.ActiveEndpoints.Count, Is.EqualTo(2));

            // After testEp2 goes offline, the next summary is expected to list only testEp1.
            aggregationService.EndpointMonitor.UpdateEndpointStatus(new EndpointOfflineNotification()
            {
                EndpointID = "testEp2"
            });

            Thread.Sleep(100);

            total = testBus.LastPublished.Message as EndpointStatusSummaryNotification;
            Assert.IsNotNull(total);
            Assert.That(total.ActiveEndpoints.Count, Is.EqualTo(1));

            aggregationService.EndpointMonitor.UpdateEndpointStatus(
                CreateUpdate("testEp1",
                    CreateMeasurement("testM1", 1),
                    CreateMeasurement("testM2", false)));

            aggregationService.EndpointMonitor.UpdateEndpointStatus(
                CreateUpdate("testEp2",
                    CreateMeasurement("testM3", 10.5),
                    CreateMeasurement("testM4", "hello")));

            Thread.Sleep(100);

            total = testBus.LastPublished.Message as EndpointStatusSummaryNotification;
            Assert.IsNotNull(total);
            Assert.That(total.ActiveEndpoints.Count, Is.EqualTo(2));
            Assert.That(total.ActiveEndpoints[0].StatusMeasurements.Count, Is.EqualTo(2));
            // Averages follow the update order. testM1 got 2 and then 1, so (2 + 1) / 2 = 1.5.
            // testM3 got 5.5 before testEp2 went offline and 10.5 after, and the expected 10.5
            // shows only the later reading is counted. The non-aggregatable boolean and string
            // measurements are expected to report an average of 0.
            Assert.That(total.ActiveEndpoints[0].StatusMeasurements[0].Average, Is.EqualTo(1.5));
            Assert.That(total.ActiveEndpoints[0].StatusMeasurements[1].Average, Is.EqualTo(0));
            Assert.That(total.ActiveEndpoints[1].StatusMeasurements[0].Average, Is.EqualTo(10.5));
            Assert.That(total.ActiveEndpoints[1].StatusMeasurements[1].LastMeasurement.Value, Is.EqualTo("hello"));
            Assert.That(total.ActiveEndpoints[1].StatusMeasurements[1].Average, Is.EqualTo(0));

            endpoint.Stop();
        }

        [Test]
        public void StartStopTest()
        {
            TestEndpoint endpoint = CreateEndpoint();
            SimpleServiceBus.Utilities.IBackgroundService aggregationService = endpoint.LocalServices.GetService<IEndpointStatusAggregationService>();
            
            endpoint.Start();
            Assert.IsTrue(aggregationService.IsRunning);
            endpoint.Stop();
            Assert.IsFalse(aggregationService.IsRunning);
        }
    }
}
