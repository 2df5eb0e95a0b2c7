namespace SimpleServiceBus.Bus.Pipeline.PipelineComponents
{
  using MessageManagement.Callbacks;

  /// <summary>
  /// Hands a correlated reply to the callback waiting for it.
  /// </summary>
  public class LocalCallbackDispatcherComponent : PipelineComponentBase
  {
    protected override void ProcessMessage(MessageEnvelope messageEnvelope, IMessageContext context)
    {
      if (messageEnvelope.CorrelationID == null)
        return;

      context.GetLocalService<ICorrelatedCallbackManager>()
        .Notify(messageEnvelope.CorrelationID, messageEnvelope.Body);
    }
  }
}
