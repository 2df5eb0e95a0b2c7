namespace SimpleServiceBus.Utilities
{
  using System;
  using System.Threading;

  /// <summary>
  /// Start and Stop run StartService and ShutDownService once each; Stop first waits for work held
  /// under a BusyHandle to finish. Disposing stops the service.
  /// </summary>
  public abstract class BackgroundServiceBase : IBackgroundService, IDisposable
  {
    private readonly object _syncRoot = new object();
    private int _busyCount;

    public bool IsRunning { get; private set; }

    public void Start()
    {
      lock (_syncRoot)
      {
        if (IsRunning)
          return;
        StartService();
        IsRunning = true;
      }
    }

    public void Stop()
    {
      lock (_syncRoot)
      {
        if (!IsRunning)
          return;
        while (Thread.VolatileRead(ref _busyCount) > 0)
          Thread.Sleep(10);
        ShutDownService();
        IsRunning = false;
      }
    }

    public void Dispose()
    {
      Stop();
    }

    internal void EnterBusy()
    {
      Interlocked.Increment(ref _busyCount);
    }

    internal void ExitBusy()
    {
      Interlocked.Decrement(ref _busyCount);
    }

    protected abstract void StartService();

    protected abstract void ShutDownService();
  }
}
