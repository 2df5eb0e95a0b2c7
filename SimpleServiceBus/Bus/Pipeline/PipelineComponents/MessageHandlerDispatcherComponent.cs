namespace SimpleServiceBus.Bus.Pipeline.PipelineComponents
{
  using MessageManagement.MessageHandling;

  /// <summary>
  /// Hands the envelope to the endpoint's message dispatcher, which runs its handlers.
  /// </summary>
  public class MessageHandlerDispatcherComponent : PipelineComponentBase
  {
    protected override void ProcessMessage(MessageEnvelope messageEnvelope, IMessageContext context)
    {
      context.GetLocalService<IMessageDispatcher>().Dispatch(messageEnvelope, context);
    }
  }
}
