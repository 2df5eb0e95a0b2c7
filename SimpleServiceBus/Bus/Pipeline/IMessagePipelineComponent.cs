/*
 * A named, switchable step in a pipeline that knows its owning pipeline, can opt out per envelope
 * and processes the message.
 */
namespace SimpleServiceBus.Bus.Pipeline
{
  using System;

  public interface IMessagePipelineComponent : IDisposable
  {
    IMessagePipeline Pipeline { get; set; }

    string Name { get; }

    bool Enabled { get; set; }

    bool EnabledFor(MessageEnvelope messageEnvelope);

    void ProcessMessage(MessageEnvelope messageEnvelope);
  }
}
