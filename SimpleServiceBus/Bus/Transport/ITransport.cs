/*
 * Background service that moves envelopes: it sends to destinations, requeues through
 * ReceiveMessageLater, reports the pending count and raises MessageReceived, and it exposes its
 * worker thread count, retry limit and return address.
 */
namespace SimpleServiceBus.Bus.Transport
{
  using System;
  using Utilities;
  
  public interface ITransport : IBackgroundService
  {
    int NumberOfWorkerThreads { get;
                                set; }

    int MaxRetries { get;
                     set; }

    void Send(MessageEnvelope m, params string[] destinations);

    void ReceiveMessageLater(MessageEnvelope m);

    int GetNumberOfPendingMessages();

    string ReturnAddress { get; }

    event EventHandler<MessageReceivedEventArgs> MessageReceived;
   }
}
