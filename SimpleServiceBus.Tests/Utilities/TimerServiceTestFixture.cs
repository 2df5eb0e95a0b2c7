/*
 * Runs the TestTimerService stub against wall-clock timing. One test checks that a 100 ms interval
 * fires within 100 to 150 ms, and the other checks that serialized processing keeps slow ticks
 * from overlapping.
 */
using System;
using NUnit.Framework;
using SimpleServiceBus.Tests.Stubs;

namespace SimpleServiceBus.Tests.Utilities
{
    [TestFixture]
    public class TimerServiceTestFixture
    {
        [Test]
        public void SerializedTimerTest()
        {
            using (TestTimerService ts = new TestTimerService(TimeSpan.FromMilliseconds(10)))
            {
                // SleepDuration is ten times the 10 ms interval. With overlap prevented, ticks
                // that arrive while one is still running are skipped. The counter is therefore
                // expected to stay between 1 and 2 when Wait is signalled, and at most 3 after
                // Stop.
                ts.PreventConcurrentIntervalProcessing = true;
                ts.SleepDuration = TimeSpan.FromMilliseconds(100);
                ts.Counter = 0;
                ts.Start();
                ts.Wait.WaitOne();
                long count = ts.Counter;
                Assert.That(count, Is.GreaterThanOrEqualTo(1));
                Assert.That(count, Is.LessThanOrEqualTo(2));
                ts.Stop();
                Assert.That(ts.Counter, Is.LessThanOrEqualTo(3));
            }
        }

        [Test]
        public void TimerTest()
        {
            using (TestTimerService ts = new TestTimerService(TimeSpan.FromMilliseconds(100)))
            {
                ts.Start();
                ts.Wait.WaitOne();
                ts.Stop();
                Assert.That(ts.Duration.TotalMilliseconds, Is.GreaterThanOrEqualTo(100));
                Assert.That(ts.Duration.TotalMilliseconds, Is.LessThanOrEqualTo(150));
            }
        }
    }
}
