/*
 * Creates a pipeline for an envelope travelling in the send or receive direction.
 */
namespace SimpleServiceBus.Bus.Pipeline
{
  public interface IMessagePipelineFactory
  {
    IMessagePipeline CreatePipelineFor(MessageEnvelope messageEnvelope,
                                                PipelineDirection direction);
  }
}
