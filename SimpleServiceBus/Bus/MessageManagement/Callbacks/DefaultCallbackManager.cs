/*
 * Register stores a null placeholder for the ID. When the caller registers on the callback, either
 * the result is stored or an early reply completes it at once. Notify completes a stored result.
 * For a bare placeholder it parks the reply in _earlyReplies. For an unknown or already answered
 * ID it does nothing. For example, with Register("x") then Notify("x", m), x moves from pending to
 * early replies, and the later Registered event completes the result with m.
 */
namespace SimpleServiceBus.Bus.MessageManagement.Callbacks
{
  using System.Collections.Generic;
  using Endpoint;

  /// <summary>
  /// Keeps the registered callbacks by correlation ID until their reply is notified. A reply that
  /// comes before the caller registers on the callback is kept until it does.
  /// </summary>
  public class DefaultCallbackManager : EndpointServiceBase, ICorrelatedCallbackManager
  {
    private readonly Dictionary<string, BusAsyncResult> _pending = new Dictionary<string, BusAsyncResult>();
    private readonly Dictionary<string, object> _earlyReplies = new Dictionary<string, object>();

    public ICallback Register(string correlationId)
    {
      var callback = new Callback(correlationId);
      // Registering the same ID again resets its entry to the placeholder.
      lock (_pending)
        _pending[correlationId] = null;
      callback.Registered += (sender, e) =>
      {
        object reply;
        lock (_pending)
        {
          if (!_earlyReplies.TryGetValue(e.MessageId, out reply))
          {
            _pending[e.MessageId] = e.Result;
            return;
          }
          _earlyReplies.Remove(e.MessageId);
        }
        // Completion runs outside the lock, so code run by Complete cannot deadlock against
        // Notify.
        e.Result.Complete(0, reply);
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
        // Removing the entry first makes a second Notify for the same ID a no-op.
        _pending.Remove(correlationId);
        if (result == null)
        {
          _earlyReplies[correlationId] = message;
          return;
        }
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
