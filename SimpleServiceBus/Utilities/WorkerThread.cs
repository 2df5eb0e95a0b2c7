namespace SimpleServiceBus.Utilities
{
  using System;
  using System.Threading;

  /// <summary>
  /// Calls the work over and over on a background thread until Stop is called, then raises Stopped
  /// with the worker thread as sender.
  /// </summary>
  public class WorkerThread
  {
    private readonly Action _work;
    private readonly Thread _thread;
    private volatile bool _stopRequested;

    public WorkerThread(Action work)
    {
      _work = work;
      _thread = new Thread(Loop) { IsBackground = true };
    }

    public event EventHandler Stopped;

    public void Start()
    {
      _thread.Start();
    }

    public void Stop()
    {
      _stopRequested = true;
    }

    private void Loop()
    {
      while (!_stopRequested)
      {
        _work();
        // Gives the processor away between polls, so a transport whose queue is empty does not
        // spin a core.
        Thread.Sleep(1);
      }

      if (Stopped != null)
        Stopped(this, EventArgs.Empty);
    }
  }
}
