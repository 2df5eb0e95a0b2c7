namespace SimpleServiceBus.Bus
{
  using System;

  /// <summary>
  /// Carries an envelope a transport has received.
  /// </summary>
  public class MessageReceivedEventArgs : EventArgs
  {
    public MessageReceivedEventArgs(MessageEnvelope messageEnvelope)
    {
      MessageEnvelope = messageEnvelope;
    }

    public MessageEnvelope MessageEnvelope { get; private set; }
  }
}
