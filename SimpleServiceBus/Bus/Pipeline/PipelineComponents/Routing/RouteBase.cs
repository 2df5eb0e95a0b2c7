namespace SimpleServiceBus.Bus.Pipeline.PipelineComponents.Routing
{
  /// <summary>
  /// A route to Destinations for the envelopes it matches.
  /// </summary>
  public abstract class RouteBase : IMessageRoute
  {
    public string[] Destinations { get; set; }

    public abstract bool Matches(MessageEnvelope messageEnvelope);
  }
}
