/*
 * A message predicate paired with the destination addresses it routes to.
 */
namespace SimpleServiceBus.Bus.Pipeline.PipelineComponents.Routing
{
  using MessageManagement;

  public interface IMessageRoute : IMessagePredicate
  {
    string[] Destinations { get; }
  }
}
