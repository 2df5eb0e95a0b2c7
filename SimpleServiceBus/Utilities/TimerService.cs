namespace SimpleServiceBus.Utilities
{
  using System;
  using System.Threading;

  /// <summary>
  /// Calls OnInterval every Interval while running; the interval can be changed while running.
  /// With PreventConcurrentIntervalProcessing a tick that comes while the previous one still runs is
  /// skipped.
  /// </summary>
  public class TimerService : BackgroundServiceBase
  {
    private readonly object _intervalLock = new object();
    private TimeSpan _interval;
    private Timer _timer;

    public TimerService(TimeSpan interval)
    {
      _interval = interval;
    }

    public event EventHandler IntervalElapsed;

    public bool PreventConcurrentIntervalProcessing { get; set; }

    public TimeSpan Interval
    {
      get { return _interval; }
      set
      {
        _interval = value;
        Timer timer = _timer;
        if (timer != null)
          timer.Change(value, value);
      }
    }

    protected override void StartService()
    {
      _timer = new Timer(Tick, null, _interval, _interval);
    }

    protected override void ShutDownService()
    {
      _timer.Dispose();
      _timer = null;
    }

    protected virtual void OnInterval()
    {
      if (IntervalElapsed != null)
        IntervalElapsed(this, EventArgs.Empty);
    }

    private void Tick(object state)
    {
      if (!PreventConcurrentIntervalProcessing)
      {
        OnInterval();
        return;
      }

      if (!Monitor.TryEnter(_intervalLock))
        return;
      try
      {
        OnInterval();
      }
      finally
      {
        Monitor.Exit(_intervalLock);
      }
    }
  }
}
