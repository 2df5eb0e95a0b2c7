/*
 * Events raised over a pipeline's life: initialization, status changes, each component starting
 * and completing, the whole run starting and completing, and errors, each with its own event-args
 * type.
 */
namespace SimpleServiceBus.Bus.Pipeline
{
  using System;
  
  public interface IPipelineEvents
  {
    event EventHandler<MessagePipelineEventArgs> PipelineInitialized;

    event EventHandler<MessagePipelineStatusChangedEventArgs> PipelineStatusChanged;

    event EventHandler<MessagePipelineEventArgs> ProcessingComponentStarted;

    event EventHandler<MessagePipelineEventArgs> ProcessingComponentCompleted;

    event EventHandler<MessagePipelineEventArgs> PipelineStarted;

    event EventHandler<MessagePipelineEventArgs> PipelineCompleted;

    event EventHandler<MessagePipelineErrorEventArgs> PipelineError;
  }
}
