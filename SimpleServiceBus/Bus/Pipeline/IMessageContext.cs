/*
 * Per-message state seen by handlers: the endpoint, the pipeline and envelope, a flag to stop
 * further processing, a string-keyed state bag, and lookup of local services.
 */
namespace SimpleServiceBus.Bus.Pipeline
{
  using System.Collections.Generic;
  using Endpoint;
  using Utilities.ObjectBuilder;

  public interface IMessageContext
  {
    IMessagingEndpoint Endpoint { get; }

    IMessagePipeline MessagePipeline { get; }

    MessageEnvelope MessageEnvelope { get; }

    bool AbortMessageProcessing { get; set; }

    IDictionary<string, object> MessageState { get; }

    T GetLocalService<T>();
  }
}
