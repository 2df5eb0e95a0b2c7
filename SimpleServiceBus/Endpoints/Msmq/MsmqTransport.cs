/*
 * Moves message envelopes over MSMQ. Send writes each envelope once per destination, with its
 * payload as the message body and its binary-serialized headers as the extension. GetNextMessage
 * polls InputQueue with a one-second timeout and rebuilds an envelope from those two parts.
 * OnTransportMessageReceived catches a handling failure and resends the envelope with a try count.
 * StartService prepares the queue before the base transport starts.
 */
using System;
using System.IO;
using System.Messaging;
using System.Runtime.Serialization.Formatters.Binary;
using SimpleServiceBus.Bus;
using SimpleServiceBus.Bus.Transport;

namespace SimpleServiceBus.Endpoints.Msmq {
  /// <summary>
  /// Transport over MSMQ queues: a message carries the envelope's payload as its body and the
  /// envelope's headers as its extension. A message whose handling throws is received again, and
  /// after MaxRetries tries it is moved to ErrorAddress.
  /// </summary>
  public class MsmqTransport : BaseTransport {
    public const string Retries_HeaderKey = "SSB_Retries";

    private static readonly TimeSpan ReceiveTimeout = TimeSpan.FromSeconds(1);

    public string InputQueue { get; set; }
    public bool IsTransactional { get; set; }
    public bool PurgeOnStartup { get; set; }

    private MessageQueueTransactionType TransactionType {
      // Single makes each send and receive its own MSMQ transaction; None is used for a
      // non-transactional queue.
      get { return IsTransactional ? MessageQueueTransactionType.Single : MessageQueueTransactionType.None; }
    }

    public override void Send(MessageEnvelope m, params string[] destination) {
      foreach (string address in destination) {
        using (var queue = new MessageQueue(address))
        using (var message = new Message()) {
          // A null payload is sent as an empty body.
          message.BodyStream = new MemoryStream(m.Payload ?? new byte[0]);
          message.Extension = SerializeHeaders(m.Headers);
          message.Recoverable = m.Recoverable;
          // MaxValue means no limit, so MSMQ's own default is left in place.
          if (m.TimeToBeReceived != TimeSpan.MaxValue)
            message.TimeToBeReceived = m.TimeToBeReceived;
          queue.Send(message, TransactionType);
        }
      }
    }

    public override int GetNumberOfPendingMessages() {
      using (var queue = new MessageQueue(InputQueue))
        return queue.GetAllMessages().Length;
    }

    protected override MessageEnvelope GetNextMessage() {
      Message message;
      try {
        using (var queue = new MessageQueue(InputQueue))
          message = queue.Receive(ReceiveTimeout, TransactionType);
      } catch (MessageQueueException) {
        // Nothing arrived within the timeout.
        return null;
      }

      using (message) {
        var payload = new MemoryStream();
        // The stream is rewound before copying so the whole body is read. Copying it into an array
        // keeps the payload after the message is disposed.
        message.BodyStream.Position = 0;
        message.BodyStream.CopyTo(payload);
        return new MessageEnvelope {
          Headers = (Headers)new BinaryFormatter().Deserialize(new MemoryStream(message.Extension)),
          Payload = payload.ToArray()
        };
      }
    }

    protected override void OnTransportMessageReceived(MessageReceivedEventArgs args) {
      try {
        base.OnTransportMessageReceived(args);
      } catch (Exception) {
        MessageEnvelope envelope = args.MessageEnvelope;
        // The receive has already completed, so a failed message is retried by sending a copy, and
        // the exception is not rethrown. Example with MaxRetries 3: a header of 0 becomes 1 and
        // the copy goes back to InputQueue; then 2; then 3, which goes to ErrorAddress. With
        // MaxRetries 1, the first failure goes to ErrorAddress.
        int tries = envelope.GetHeader<int>(Retries_HeaderKey) + 1;
        envelope.Headers[Retries_HeaderKey] = tries;
        Send(envelope, tries < MaxRetries ? InputQueue : ErrorAddress);
      }
    }

    protected override void StartService() {
      // Creates the queue when it is missing, transactional or not to match IsTransactional.
      if (!MessageQueue.Exists(InputQueue))
        MessageQueue.Create(InputQueue, IsTransactional);
      // Purging happens before base.StartService(), so messages already in the queue are discarded
      // before any are received.
      if (PurgeOnStartup)
        using (var queue = new MessageQueue(InputQueue))
          queue.Purge();
      base.StartService();
    }

    private static byte[] SerializeHeaders(Headers headers) {
      using (var stream = new MemoryStream()) {
        new BinaryFormatter().Serialize(stream, headers);
        return stream.ToArray();
      }
    }
  }
}
