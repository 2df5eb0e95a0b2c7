namespace SimpleServiceBus.Bus
{
  using System;
  using System.Threading;

  /// <summary>
  /// The pending reply of a callback. AsyncState is a CompletionResult holding the registration
  /// state and, once Complete is called, the reply; Complete then runs the registered callback.
  /// </summary>
  public class BusAsyncResult : IAsyncResult
  {
    private readonly AsyncCallback _callback;
    private readonly CompletionResult _result;
    private readonly ManualResetEvent _waitHandle = new ManualResetEvent(false);
    private volatile bool _isCompleted;

    public BusAsyncResult(AsyncCallback callback, object state)
    {
      _callback = callback;
      _result = new CompletionResult { State = state };
    }

    public object AsyncState
    {
      get { return _result; }
    }

    public WaitHandle AsyncWaitHandle
    {
      get { return _waitHandle; }
    }

    public bool CompletedSynchronously
    {
      get { return false; }
    }

    public bool IsCompleted
    {
      get { return _isCompleted; }
    }

    /// <summary>
    /// The status is zero for a reply that arrived.
    /// </summary>
    public void Complete(int status, object message)
    {
      _result.Message = message;
      _isCompleted = true;
      _waitHandle.Set();

      if (_callback != null)
        _callback(this);
    }
  }
}
