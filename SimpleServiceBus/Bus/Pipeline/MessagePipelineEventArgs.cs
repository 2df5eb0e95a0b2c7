/*
 * Event argument types for message pipeline events: a base carrying the pipeline, one adding the
 * previous and current status, and one adding an exception.
 */
using System;

namespace SimpleServiceBus.Bus.Pipeline {
  public class MessagePipelineEventArgs : EventArgs {
    public IMessagePipeline Pipeline { get; set; }
  }

  public class MessagePipelineStatusChangedEventArgs : MessagePipelineEventArgs {
    public PipelineStatus PreviousStatus { get; set; }
    public PipelineStatus CurrentStatus { get; set; }
  }

  public class MessagePipelineErrorEventArgs : MessagePipelineEventArgs {

    public Exception Error { get; set; }
  }
}
