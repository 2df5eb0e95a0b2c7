/*
 * Lets a sender wait for a response either asynchronously through Register or by blocking with a
 * timeout.
 */
namespace SimpleServiceBus.Bus.MessageManagement.Callbacks
{
  using System;
 
  public interface ICallback
  {
    IAsyncResult Register(AsyncCallback callback, 
                          object state);

    CompletionResult WaitForResponse(TimeSpan timeout);
  }
}
