/*
 * The stages a pipeline passes through, plus the two directions a pipeline runs in.
 */
namespace SimpleServiceBus.Bus.Pipeline
{
  public enum PipelineStatus
  {
    Uninitialized,
    Initializing,
    Initialized,
    Processing,
    Complete
  }

  public enum PipelineDirection
  {
    Send,
    Receive,
  }
}
