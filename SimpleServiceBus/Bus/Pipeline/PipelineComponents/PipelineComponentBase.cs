namespace SimpleServiceBus.Bus.Pipeline.PipelineComponents
{
  using System;

  /// <summary>
  /// Base of the pipeline components: enabled by default, named after its type, and processing an
  /// envelope with the pipeline's current context.
  /// </summary>
  public abstract class PipelineComponentBase : IMessagePipelineComponent
  {
    protected PipelineComponentBase()
    {
      Enabled = true;
    }

    public IMessagePipeline Pipeline { get; set; }

    public virtual string Name
    {
      get { return GetType().FullName; }
    }

    public bool Enabled { get; set; }

    public virtual bool EnabledFor(MessageEnvelope messageEnvelope)
    {
      return Enabled;
    }

    public void ProcessMessage(MessageEnvelope messageEnvelope)
    {
      if (Pipeline == null)
        throw new InvalidOperationException("The component " + Name + " is not part of a pipeline.");

      ProcessMessage(messageEnvelope, Pipeline.CurrentContext);
    }

    protected abstract void ProcessMessage(MessageEnvelope messageEnvelope, IMessageContext context);

    public virtual void Dispose()
    {
    }
  }
}
