/*
 * Builds a message pipeline for an envelope in one of two directions. Receive pipelines get body
 * serialization, the local callback dispatcher and the handler dispatcher, in that order; send
 * pipelines get body serialization only. CreatePipeline takes the pipeline from the endpoint's
 * object builder when one is registered, otherwise constructs MessagePipeline directly, then
 * initializes it with the envelope, the endpoint, the direction and the components. The two
 * builder methods are virtual so a subclass can change a component list.
 */
namespace SimpleServiceBus.Bus.Pipeline
{
  using Endpoint;
  using PipelineComponents;
  using Utilities.ObjectBuilder;

  public class DefaultMessagePipelineFactory : EndpointServiceBase, IMessagePipelineFactory
  {
    public IMessagePipeline CreatePipelineFor(MessageEnvelope messageEnvelope, PipelineDirection direction)
    {
      // Every direction other than Send, which in the enum means Receive, gets a receive pipeline.
      if (direction == PipelineDirection.Send)
        return CreateSendPipelineFor(messageEnvelope);
      else
        return CreateReceivePipelineFor(messageEnvelope);
    }

    public virtual IMessagePipeline CreateReceivePipelineFor(MessageEnvelope messageEnvelope)
    {
      // Components are handed to the pipeline in exactly this array order.
      var components = new IMessagePipelineComponent[]
                       {
                         new MessageBodySerializationComponent(),
                         new LocalCallbackDispatcherComponent(),
                         new MessageHandlerDispatcherComponent(),
                       };

      return CreatePipeline(messageEnvelope, PipelineDirection.Receive, components);
    }

    public virtual IMessagePipeline CreateSendPipelineFor(MessageEnvelope messageEnvelope)
    {
      var components = new IMessagePipelineComponent[]
                       {
                         new MessageBodySerializationComponent(),
                       };

      return CreatePipeline(messageEnvelope, PipelineDirection.Send, components);
    }

    protected virtual IMessagePipeline CreatePipeline(MessageEnvelope messageEnvelope,
                                                      PipelineDirection direction,
                                                      params IMessagePipelineComponent[] components)
    {
      var objectBuilder = ServiceManager.GetService<IObjectBuilderService>();

      IMessagePipeline pipeline = null;
      // The fallback lets the factory work when no object builder service is registered.
      if (objectBuilder != null)
        pipeline = objectBuilder.BuildService<IMessagePipeline, MessagePipeline>();
      else
        pipeline = new MessagePipeline();

      // Initialization happens here, so callers receive a pipeline ready for ProcessMessage.
      pipeline.Initialize(messageEnvelope, Endpoint, direction, components);

      return pipeline;
    }

    /// <summary>
    /// The factory holds no resources, so starting and shutting down do nothing.
    /// </summary>
    protected override void ShutDownService()
    {
    }

    protected override void StartService()
    {
    }
  }
}
