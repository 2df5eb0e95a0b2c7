/*
 * An exception for a message that failed processing. The protected constructor lets it be rebuilt
 * by serialization.
 */
namespace SimpleServiceBus.Bus.MessageManagement
{
  using System;
  using System.Runtime.Serialization;

  /// <summary>
  /// Processing a message failed.
  /// </summary>
  [Serializable]
  public class MessageProcessingException : Exception
  {
    public MessageProcessingException(string message)
      : base(message)
    {
    }

    protected MessageProcessingException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
}
