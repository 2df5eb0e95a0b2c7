/*
 * Router that checks its routes in list order and returns the destinations of the first route that
 * matches.
 */
namespace SimpleServiceBus.Bus.Pipeline.PipelineComponents.Routing
{
  using System.Collections.Generic;

  public class SimpleMessageRouter : MessageRouterComponentBase
  {
    private readonly List<IMessageRoute> _routes = new List<IMessageRoute>();

    public List<IMessageRoute> Routes
    {
      get { return _routes; }
    }

    /// <summary>
    /// Order decides precedence: a DirectRoute placed first would shadow every later route. With no
    /// match the result is an empty array, not null.
    /// </summary>
    protected override string[] GetDestinationsForMessage(MessageEnvelope messageEnvelope, IMessageContext context)
    {
      foreach (IMessageRoute route in Routes)
      {
        if (route.Matches(messageEnvelope))
          return route.Destinations;
      }

      return new string[0];
    }
  }
}
