/*
 * Runs a message envelope through an ordered list of components and reports each stage through
 * events. Initialize binds the components to this pipeline, wraps the envelope in a MessageContext
 * and makes the pipeline current for its direction on the calling thread. ProcessMessage then
 * walks the components. Dispose disposes the components and unregisters the pipeline. Status
 * changes and stage events are raised synchronously on the calling thread, so their handlers run
 * inside these calls.
 */
namespace SimpleServiceBus.Bus.Pipeline
{
  using System;
  using System.Collections.Generic;
  using Endpoint;

  /// <summary>
  /// Runs one envelope through its components in order, skipping disabled ones and stopping when a
  /// component aborts processing. An initialized pipeline is the current one of its direction on
  /// this thread until it is disposed or cleared.
  /// </summary>
  public class MessagePipeline : IMessagePipeline, IPipelineEvents
  {
    /// <summary>
    /// Holds one slot per PipelineDirection, separately for each thread. A ThreadStatic field
    /// initializer would run only for the first thread, so the array is created lazily in
    /// SetCurrentPipeline, and GetCurrentPipeline treats null as no pipeline.
    /// </summary>
    [ThreadStatic]
    private static IMessagePipeline[] _currentPipelines;

    private readonly List<IMessagePipelineComponent> _components = new List<IMessagePipelineComponent>();
    private PipelineStatus _status;

    public event EventHandler<MessagePipelineEventArgs> PipelineInitialized;
    public event EventHandler<MessagePipelineStatusChangedEventArgs> PipelineStatusChanged;
    public event EventHandler<MessagePipelineEventArgs> ProcessingComponentStarted;
    public event EventHandler<MessagePipelineEventArgs> ProcessingComponentCompleted;
    public event EventHandler<MessagePipelineEventArgs> PipelineStarted;
    public event EventHandler<MessagePipelineEventArgs> PipelineCompleted;
    public event EventHandler<MessagePipelineErrorEventArgs> PipelineError;

    public PipelineDirection PipelineDirection { get; private set; }

    public IMessageContext CurrentContext { get; private set; }

    public IMessagePipelineComponent CurrentComponent { get; private set; }

    public IMessagingEndpoint Endpoint { get; private set; }

    public IList<IMessagePipelineComponent> PipelineComponents
    {
      get { return _components; }
    }

    public IPipelineEvents Events
    {
      get { return this; }
    }

    /// <summary>
    /// The pipeline of the direction running on this thread, or null.
    /// </summary>
    public static IMessagePipeline GetCurrentPipeline(PipelineDirection direction)
    {
      return _currentPipelines == null ? null : _currentPipelines[(int)direction];
    }

    public static void ClearCurrentPipeline(PipelineDirection direction)
    {
      SetCurrentPipeline(direction, null);
    }

    public void Initialize(MessageEnvelope messageEnvelope,
                           IMessagingEndpoint endpoint,
                           PipelineDirection direction,
                           params IMessagePipelineComponent[] components)
    {
      ChangeStatus(PipelineStatus.Initializing);
      Endpoint = endpoint;
      PipelineDirection = direction;
      // The context is created before the components are added, and each component gets Pipeline
      // set so it can reach this pipeline and its context.
      CurrentContext = new MessageContext(messageEnvelope, this);
      foreach (IMessagePipelineComponent component in components)
      {
        component.Pipeline = this;
        _components.Add(component);
      }
      // Replaces whatever pipeline was current for this direction on this thread.
      SetCurrentPipeline(direction, this);
      ChangeStatus(PipelineStatus.Initialized);
      Raise(PipelineInitialized);
    }

    public void ProcessMessage()
    {
      ChangeStatus(PipelineStatus.Processing);
      Raise(PipelineStarted);
      try
      {
        MessageEnvelope messageEnvelope = CurrentContext.MessageEnvelope;
        foreach (IMessagePipelineComponent component in _components)
        {
          // Abort is checked before each component, so a component that sets
          // AbortMessageProcessing still finishes and still gets its ProcessingComponentCompleted
          // event. Only the components after it are skipped.
          if (CurrentContext.AbortMessageProcessing)
            break;
          if (!component.Enabled || !component.EnabledFor(messageEnvelope))
            continue;

          CurrentComponent = component;
          Raise(ProcessingComponentStarted);
          component.ProcessMessage(messageEnvelope);
          Raise(ProcessingComponentCompleted);
        }
      }
      catch (Exception ex)
      {
        // On failure the error event is raised and the exception rethrown. The status stays
        // Processing and PipelineCompleted is not raised.
        if (PipelineError != null)
          PipelineError(this, new MessagePipelineErrorEventArgs { Pipeline = this, Error = ex });
        throw;
      }
      finally
      {
        CurrentComponent = null;
      }
      ChangeStatus(PipelineStatus.Complete);
      Raise(PipelineCompleted);
    }

    public void Dispose()
    {
      foreach (IMessagePipelineComponent component in _components)
        component.Dispose();
      // Clears the slot only if it still holds this pipeline, so disposing an older pipeline does
      // not unregister a newer one set on this thread. The check reads the slot of the thread
      // calling Dispose.
      if (GetCurrentPipeline(PipelineDirection) == this)
        ClearCurrentPipeline(PipelineDirection);
    }

    private static void SetCurrentPipeline(PipelineDirection direction, IMessagePipeline pipeline)
    {
      if (_currentPipelines == null)
        _currentPipelines = new IMessagePipeline[Enum.GetValues(typeof(PipelineDirection)).Length];
      _currentPipelines[(int)direction] = pipeline;
    }

    private void ChangeStatus(PipelineStatus status)
    {
      // Keeps the old status for the event; for example, moving from Initialized to Processing
      // gives PreviousStatus Initialized and CurrentStatus Processing.
      PipelineStatus previous = _status;
      _status = status;
      if (PipelineStatusChanged != null)
        PipelineStatusChanged(this, new MessagePipelineStatusChangedEventArgs
                                    {
                                      Pipeline = this,
                                      PreviousStatus = previous,
                                      CurrentStatus = status
                                    });
    }

    private void Raise(EventHandler<MessagePipelineEventArgs> handler)
    {
      if (handler != null)
        handler(this, new MessagePipelineEventArgs { Pipeline = this });
    }
  }
}
