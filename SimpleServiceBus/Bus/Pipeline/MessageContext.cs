/*
 * Holds the envelope and pipeline given at construction, and a per-message state dictionary.
 * Endpoint and local services are looked up through the pipeline on every call. If the pipeline
 * has no endpoint, GetLocalService throws NullReferenceException.
 */
namespace SimpleServiceBus.Bus.Pipeline
{
  using System.Collections.Generic;
  using Endpoint;

  /// <summary>
  /// The context of one envelope in its pipeline; local services come from the pipeline's endpoint.
  /// </summary>
  public class MessageContext : IMessageContext
  {
    private readonly Dictionary<string, object> _messageState = new Dictionary<string, object>();

    public MessageContext(MessageEnvelope messageEnvelope, IMessagePipeline messagePipeline)
    {
      MessageEnvelope = messageEnvelope;
      MessagePipeline = messagePipeline;
    }

    public IMessagingEndpoint Endpoint
    {
      get { return MessagePipeline.Endpoint; }
    }

    public IMessagePipeline MessagePipeline { get; private set; }

    public MessageEnvelope MessageEnvelope { get; private set; }

    public bool AbortMessageProcessing { get; set; }

    public IDictionary<string, object> MessageState
    {
      get { return _messageState; }
    }

    public T GetLocalService<T>()
    {
      return Endpoint.LocalServices.GetService<T>();
    }
  }
}
