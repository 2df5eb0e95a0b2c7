namespace SimpleServiceBus.Bus.MessageManagement
{
  using System;

  /// <summary>
  /// Matches envelopes whose body is of MessageType: the type itself, a subclass, or an
  /// implementation of the interface.
  /// </summary>
  [Serializable]
  public class MessageTypePredicate : IMessagePredicate
  {
    public Type MessageType { get; set; }

    public bool Matches(MessageEnvelope messageEnvelope)
    {
      return MessageType.IsInstanceOfType(messageEnvelope.Body);
    }
  }
}
