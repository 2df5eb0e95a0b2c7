/*
 * Keeps a type-keyed list of service instances, guarded by a lock on that list. Start and shutdown
 * walk a deduplicated snapshot, so services are started or stopped outside the lock and may
 * register further services meanwhile.
 */
namespace SimpleServiceBus.Utilities.ServiceManager
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// Holds one service per type, in registration order. Starting the manager starts every
  /// background service it holds; stopping it stops them in reverse order.
  /// </summary>
  public class LocalServiceManager : BackgroundServiceBase
  {
    private readonly List<KeyValuePair<Type, object>> _services = new List<KeyValuePair<Type, object>>();

    public virtual void RegisterService<T>(T serviceImplementation)
    {
      lock (_services)
      {
        // Registering a type again replaces its entry in place, so the type keeps its original
        // position in the start order.
        int index = _services.FindIndex(s => s.Key == typeof(T));
        var entry = new KeyValuePair<Type, object>(typeof(T), serviceImplementation);
        if (index < 0)
          _services.Add(entry);
        else
          _services[index] = entry;
      }
    }

    public T GetService<T>()
    {
      lock (_services)
        return (T)_services.FirstOrDefault(s => s.Key == typeof(T)).Value;
    }

    public bool HasService<T>()
    {
      // A service registered as null counts as absent.
      return GetService<T>() != null;
    }

    protected virtual void StartLocalService(object service)
    {
      var backgroundService = service as IBackgroundService;
      if (backgroundService != null)
        backgroundService.Start();
    }

    protected override void StartService()
    {
      foreach (object service in Snapshot())
        StartLocalService(service);
    }

    protected override void ShutDownService()
    {
      foreach (object service in Snapshot().Reverse())
      {
        var backgroundService = service as IBackgroundService;
        if (backgroundService != null)
          backgroundService.Stop();
      }
    }

    private object[] Snapshot()
    {
      lock (_services)
        return _services.Where(s => s.Value != null).Select(s => s.Value).Distinct().ToArray();
    }
  }
}
