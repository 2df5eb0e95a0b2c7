/*
 * Reads a mapped configuration file from the test's base directory and checks that its endpoint
 * and endpoint-monitor sections load into typed configuration objects with the expected values.
 * Both tests go through GetTestConfiguration, so they read the same file on disk. The endpoint
 * test goes further: it builds status probes and a whole endpoint from the loaded section, so it
 * also exercises the factory methods on the configuration objects.
 */
using System;
using System.Configuration;
using System.IO;
using NUnit.Framework;
using SimpleServiceBus.Bus;
using SimpleServiceBus.Configuration;
using SimpleServiceBus.Endpoint.Management.Monitoring;
using SimpleServiceBus.Endpoints.Msmq;
using SimpleServiceBus.Endpoints.Msmq.Configuration;
using SimpleServiceBus.Messages.Management.Monitoring;
using SimpleServiceBus.Messages.Subscriptions;
using SimpleServiceBus.Server;
using SimpleServiceBus.Server.Configuration;
using SimpleServiceBus.Tests.Stubs;

namespace SimpleServiceBus.Tests.Config
{
    [TestFixture]
    public class ConfigurationTestFixture
    {
        /// <summary>
        /// Opens TestApp.config beside the test assembly instead of the process's default config
        /// file. ConfigurationUserLevel.None means no roaming or local user file is layered on top,
        /// so the values asserted below come from that file plus machine-wide settings.
        /// </summary>
        private static System.Configuration.Configuration GetTestConfiguration()
        {
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
            fileMap.ExeConfigFilename = Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory, "TestApp.config");

            return ConfigurationManager.OpenMappedExeConfiguration(fileMap,
                ConfigurationUserLevel.None);
        }

        [Test]
        public void EndpointConfigurationSectionAndAssemblyNameConfig()
        {
            System.Configuration.Configuration config = GetTestConfiguration();

            Assert.That(config, Is.Not.Null);

            // The cast uses as, so a missing section or one declared with another handler type
            // gives null. The next assertion then fails the test instead of a later
            // NullReferenceException.
            EndpointConfiguration epConfig =
                config.GetSection("endpoint") as EndpointConfiguration;

            Assert.That(epConfig, Is.Not.Null);

            Assert.That(epConfig.EndpointID, Is.EqualTo("myEndPoint"));
            Assert.That(epConfig.Name, Is.EqualTo("ThisIsMyNameDontWearItOut"));
            Assert.That(epConfig.ReturnAddress, Is.EqualTo("myEndPoint"));
            Assert.That(epConfig.EndpointLatitude, Is.EqualTo(-121.34));
            Assert.That(epConfig.EndpointLongitude, Is.EqualTo(32.432));

            Assert.That(epConfig.MessageHandlerAssemblies.Count, Is.EqualTo(1));
            Assert.That(epConfig.MessageHandlerAssemblies[0].Assembly, Is.EqualTo(typeof(SimpleServiceBus.Endpoint.MessagingEndpoint).Assembly));

            Assert.That(epConfig.Description, Is.EqualTo("HaHa"));
            Assert.That(epConfig.SupportEmailAddress, Is.EqualTo("support"));
            Assert.That(epConfig.DistributorAddress, Is.EqualTo("distributor"));
            Assert.That(epConfig.PoisonMessageAddress, Is.EqualTo("poison"));
            Assert.That(epConfig.SupportTelephoneNumber, Is.EqualTo("supportPhone"));

            Assert.That(epConfig.NumberOfWorkerThreads, Is.EqualTo(1));
            Assert.That(epConfig.MaxRetries, Is.EqualTo(1));

            Assert.That(epConfig.StatusReportInterval, Is.EqualTo(TimeSpan.FromMinutes(5)));
            Assert.That(epConfig.StatusReportGracePeriod, Is.EqualTo(TimeSpan.FromMinutes(1)));
            Assert.That(epConfig.MonitorServiceAddress, Is.EqualTo("monitor"));

            Assert.That(epConfig.StatusProbes.Count, Is.EqualTo(2));
            // Probes are created from their configuration elements in file order. Index 0 must
            // build the stub probe, whose custom properties are read back through the
            // TestStatusProbe cast below, and index 1 must build a performance counter probe.
            IEndpointStatusProbe probe = epConfig.StatusProbes[0].CreateProbeFromConfiguration();

            Assert.That(probe, Is.Not.Null);
            Assert.That(probe.Name, Is.EqualTo("myProbe"));
            Assert.That(probe.UnitOfMeasurement, Is.EqualTo("TestUnit"));
            Assert.That(probe.DataType, Is.EqualTo(MeasurementDataType.DateTime));
            Assert.That(((TestStatusProbe)probe).TestCustomProperty, Is.EqualTo(DateTime.Parse("08/04/1976 3:32 AM")));
            Assert.That(((TestStatusProbe)probe).TestCustomProperty2, Is.EqualTo("HaHa I Am A Test"));

            PerfCounterProbe pProbe = epConfig.StatusProbes[1].CreateProbeFromConfiguration() as PerfCounterProbe;
            Assert.That(pProbe, Is.Not.Null);
            Assert.That(pProbe.Category, Is.EqualTo("Mono Memory"));
            Assert.That(pProbe.Counter, Is.EqualTo("Available Physical Memory"));
            Assert.That(pProbe.Instance, Is.EqualTo(string.Empty));
            // This takes a live reading of the named counter, so the test needs that counter to
            // exist on the machine and return a positive value. The measurement's Value is a
            // string and is parsed as a double before the comparison.
            Assert.That(double.Parse(pProbe.TakeMeasurement(null).Value), Is.GreaterThan(0));

            Assert.That(epConfig.MessageHandlerAssemblies.Count, Is.EqualTo(1));
            Assert.That(epConfig.MessageHandlerAssemblies[0].Name, Is.EqualTo("SimpleServiceBus"));
            // Unlike the equality check earlier, SameAs requires the loaded assembly to be the
            // very instance already loaded for MessagingEndpoint, not merely an equal one.
            Assert.That(epConfig.MessageHandlerAssemblies[0].Assembly, Is.SameAs(typeof(SimpleServiceBus.Endpoint.MessagingEndpoint).Assembly));

            Assert.That(epConfig.MessageAssemblies.Count, Is.EqualTo(1));
            Assert.That(epConfig.MessageAssemblies[0].Name, Is.EqualTo("SimpleServiceBus.Messages"));
            Assert.That(epConfig.MessageAssemblies[0].Assembly, Is.SameAs(typeof(SubscriptionMessage).Assembly));
            Assert.That(epConfig.MessageAssemblies[0].DestinationAddress, Is.EqualTo("destination"));

            // The endpoint section must be declared with the MSMQ configuration type. Otherwise
            // msmqConfig is null and the next line throws instead of failing an assertion.
            MsmqEndpointConfiguration msmqConfig = epConfig as MsmqEndpointConfiguration;
            Assert.That(msmqConfig.Msmq, Is.Not.Null);
            Assert.That(msmqConfig.Msmq.IsTransactional, Is.EqualTo(false));
            Assert.That(msmqConfig.Msmq.PurgeOnStartup, Is.EqualTo(false));
            Assert.That(msmqConfig.Msmq.InputQueue, Is.EqualTo("MyInputQueue"));

            // The distributor address is both the control and the data address of the built bus.
            MessageBus bus = (MessageBus)epConfig.CreateEndpoint().MessageBus;
            Assert.That(bus.DistributorControlAddress, Is.EqualTo("distributor"));
            Assert.That(bus.DistributorDataAddress, Is.EqualTo("distributor"));
        }

        [Test]
        public void MonitorServerConfig()
        {
            System.Configuration.Configuration config = GetTestConfiguration();

            EndpointMonitorConfiguration emConfig =
                config.GetSection("endpointMonitorServer") as EndpointMonitorConfiguration;

            Assert.That(emConfig, Is.Not.Null);
            Assert.That(emConfig.StatusBroadcastInterval, Is.EqualTo(TimeSpan.FromMinutes(1)));
            Assert.That(emConfig.EndpointMonitorInterval, Is.EqualTo(TimeSpan.FromMinutes(1)));
        }
    }
}
