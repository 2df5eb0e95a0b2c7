/*
 * Checks that PerfCounterProbe reads the performance counter named by its Category, Counter and
 * Instance. It also checks that the returned measurement's Value parses to a positive number and
 * that its Name and UnitOfMeasurement are the probe's own settings.
 */
using NUnit.Framework;
using SimpleServiceBus.Endpoint.Management.Monitoring;
using Is = NUnit.Framework.Is;

namespace SimpleServiceBus.Tests.Endpoint.Management
{
    [TestFixture]
    public class PerfCounterProbeTestFixture
    {
        [Test]
        public void PerfCounterProbeTest()
        {
            // Arrange
            var probe = new PerfCounterProbe
                            {
                                Name = "PercentProcessorTime",
                                UnitOfMeasurement = "Percent",
                                Category = "Mono Memory",
                                Counter = "Available Physical Memory",
                                Instance = ""
                            };

            // Act
            var measurement = probe.TakeMeasurement(null);

            // Assert
            Assert.IsFalse(string.IsNullOrEmpty(measurement.Value));
            // The -1 is overwritten at once; double.Parse throws FormatException on a non-numeric
            // Value, which fails the test before the comparison.
            double percentProcessorTime = -1;
            percentProcessorTime = double.Parse(measurement.Value);
            Assert.That(percentProcessorTime, Is.GreaterThan(0));
            // Name and UnitOfMeasurement are copied from the probe's settings and do not depend on
            // which counter was read.
            Assert.AreEqual("PercentProcessorTime", measurement.Name);
            Assert.AreEqual("Percent", measurement.UnitOfMeasurement);
        }
    }
}
