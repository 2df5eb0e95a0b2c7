/*
 * Carries a callback's message ID and result, as DefaultCallbackManager reads them on
 * registration.
 */
namespace SimpleServiceBus.Bus
{
  using System;

  public class BusAsyncResultEventArgs : EventArgs
  {
    public string MessageId { get; set; }

    public BusAsyncResult Result { get; set; }
  }
}
