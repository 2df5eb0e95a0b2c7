/*
 * Enumerations naming what to do when no route matches, and whether routing forwards or redirects.
 */
namespace SimpleServiceBus.Bus.Pipeline.PipelineComponents.Routing
{
  public enum RouteNotFoundBehavior
  {
    Automatic,
    DiscardMessage,
    DiscardMessageAndReplyWithError,
    PassMessageToNextPipelineComponent
  }

  public enum RoutingStyle
  {
    Forward,
    Redirect,
  }

}
