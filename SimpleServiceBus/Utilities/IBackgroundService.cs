namespace SimpleServiceBus.Utilities
{
  /// <summary>
  /// A service that runs in the background between Start and Stop.
  /// </summary>
  public interface IBackgroundService
  {
    bool IsRunning { get; }

    void Start();

    void Stop();
  }
}
