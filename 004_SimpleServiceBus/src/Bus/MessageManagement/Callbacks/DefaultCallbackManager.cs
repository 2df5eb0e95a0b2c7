namespace SimpleServiceBus.Bus.MessageManagement.Callbacks
{
  using System.Collections.Generic;
  using Endpoint;

  /// <summary>
  /// Keeps the registered callbacks by correlation ID until their reply is notified.
  /// </summary>
  public class DefaultCallbackManager : EndpointServiceBase, ICorrelatedCallbackManager
  {
    private readonly Dictionary<string, BusAsyncResult> _pending = new Dictionary<string, BusAsyncResult>();

    public ICallback Register(string correlationId)
    {
      var callback = new Callback(correlationId);
      callback.Registered += (sender, e) =>
      {
        lock (_pending)
          _pending[e.MessageId] = e.Result;
      };
      return callback;
    }

    public void Notify(string correlationId, object message)
    {
      BusAsyncResult result;
      lock (_pending)
      {
        if (!_pending.TryGetValue(correlationId, out result))
          return;
        _pending.Remove(correlationId);
      }
      result.Complete(0, message);
    }

    protected override void StartService()
    {
    }

    protected override void ShutDownService()
    {
    }
  }
}
