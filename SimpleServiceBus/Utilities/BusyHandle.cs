namespace SimpleServiceBus.Utilities
{
  using System;

  /// <summary>
  /// Marks a service busy from construction until disposal, so its Stop waits for the work.
  /// </summary>
  public class BusyHandle : IDisposable
  {
    private readonly BackgroundServiceBase _service;

    public BusyHandle(BackgroundServiceBase service)
    {
      _service = service;
      _service.EnterBusy();
    }

    public void Dispose()
    {
      _service.ExitBusy();
    }
  }
}
