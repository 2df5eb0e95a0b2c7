/*
 * A route that matches every envelope, so it acts as a catch-all.
 */
namespace SimpleServiceBus.Bus.Pipeline.PipelineComponents.Routing
{
  public class DirectRoute : RouteBase
  {
    public override bool Matches(MessageEnvelope messageEnvelope)
    {
      return true;
    }
  }
}
