namespace SimpleServiceBus.Bus.MessageManagement.Callbacks
{
  using System;

  /// <summary>
  /// Waits for the reply to the message with MessageId. Register raises Registered with the
  /// BusAsyncResult that completing the reply completes.
  /// </summary>
  public class Callback : ICallback
  {
    public Callback(string messageId)
    {
      MessageId = messageId;
    }

    public event EventHandler<BusAsyncResultEventArgs> Registered;

    public string MessageId { get; private set; }

    public IAsyncResult Register(AsyncCallback callback, object state)
    {
      var result = new BusAsyncResult(callback, state);

      if (Registered != null)
        Registered(this, new BusAsyncResultEventArgs { MessageId = MessageId, Result = result });

      return result;
    }

    /// <summary>
    /// Blocks until the reply arrives or the timeout passes; after a timeout Message is null.
    /// </summary>
    public CompletionResult WaitForResponse(TimeSpan timeout)
    {
      IAsyncResult result = Register(null, null);
      result.AsyncWaitHandle.WaitOne(timeout, false);
      return (CompletionResult)result.AsyncState;
    }
  }
}
