namespace SimpleServiceBus.Bus.Pipeline.PipelineComponents
{
  using System.IO;
  using MessageManagement.Serialization;

  /// <summary>
  /// Sending, serializes the body into the payload; receiving, deserializes the payload into the
  /// body. An envelope received without a payload keeps its body.
  /// </summary>
  public class MessageBodySerializationComponent : PipelineComponentBase
  {
    protected override void ProcessMessage(MessageEnvelope messageEnvelope, IMessageContext context)
    {
      var serializer = context.GetLocalService<IMessageSerializer>();

      if (Pipeline.PipelineDirection == PipelineDirection.Send)
      {
        using (var stream = new MemoryStream())
        {
          serializer.Serialize(messageEnvelope.Body, stream);
          messageEnvelope.Payload = stream.ToArray();
        }
      }
      else if (messageEnvelope.Payload != null)
      {
        using (var stream = new MemoryStream(messageEnvelope.Payload))
          messageEnvelope.Body = serializer.Deserialize(stream);
      }
    }
  }
}
