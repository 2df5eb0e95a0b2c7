/*
 * A disposable pipeline for one message and direction: Initialize supplies the envelope, endpoint,
 * direction and components, and ProcessMessage then runs them, while the current context and
 * component and the pipeline events are exposed throughout.
 */
namespace SimpleServiceBus.Bus.Pipeline
{
  using System;
  using System.Collections.Generic;
  using Endpoint;

  public interface IMessagePipeline : IDisposable
  {
    PipelineDirection PipelineDirection { get; }

    IMessageContext CurrentContext { get; }

    IMessagePipelineComponent CurrentComponent { get; }

    IMessagingEndpoint Endpoint { get; }

    IList<IMessagePipelineComponent> PipelineComponents { get; }

    IPipelineEvents Events { get; }

    /// <summary>
    /// Must run before ProcessMessage; the default factory calls it when creating the pipeline.
    /// </summary>
    void Initialize(MessageEnvelope messageEnvelope, 
                    IMessagingEndpoint endpoint,
                    PipelineDirection direction, 
                    params IMessagePipelineComponent[] components);

    void ProcessMessage();
  }
}
