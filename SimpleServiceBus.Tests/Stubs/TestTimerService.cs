using System;
using System.Diagnostics;
using System.Threading;
using SimpleServiceBus.Utilities;

namespace SimpleServiceBus.Tests.Stubs
{
    /// <summary>
    /// Counts its ticks, sleeps SleepDuration in each, and sets Wait after each with Duration the
    /// time since Start.
    /// </summary>
    public class TestTimerService : TimerService
    {
        private readonly Stopwatch _sinceStart = new Stopwatch();

        public ManualResetEvent Wait = new ManualResetEvent(false);
        public TimeSpan SleepDuration;
        public long Counter;
        public TimeSpan Duration;

        public TestTimerService(TimeSpan interval) : base(interval)
        {
        }

        protected override void StartService()
        {
            _sinceStart.Start();
            base.StartService();
        }

        protected override void OnInterval()
        {
            Interlocked.Increment(ref Counter);
            Thread.Sleep(SleepDuration);
            Duration = _sinceStart.Elapsed;
            Wait.Set();
        }
    }
}
