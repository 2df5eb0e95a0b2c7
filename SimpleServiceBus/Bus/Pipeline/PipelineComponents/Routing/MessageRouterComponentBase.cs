namespace SimpleServiceBus.Bus.Pipeline.PipelineComponents.Routing
{
  using MessageManagement;

  /// <summary>
  /// Routes an envelope to the destinations found for it and stops its processing here. Forward
  /// passes the envelope on as it is, Redirect sends its body anew from this endpoint. With no
  /// destination, RouteNotFoundBehavior decides; Automatic leaves the envelope to the next
  /// component.
  /// </summary>
  public abstract class MessageRouterComponentBase : PipelineComponentBase
  {
    public RoutingStyle RoutingStyle { get; set; }

    public RouteNotFoundBehavior RouteNotFoundBehavior { get; set; }

    protected abstract string[] GetDestinationsForMessage(MessageEnvelope messageEnvelope, IMessageContext context);

    protected override void ProcessMessage(MessageEnvelope messageEnvelope, IMessageContext context)
    {
      string[] destinations = GetDestinationsForMessage(messageEnvelope, context);
      var bus = context.GetLocalService<IMessageBus>();

      if (destinations.Length > 0)
      {
        if (RoutingStyle == RoutingStyle.Forward)
          bus.Forward(messageEnvelope, destinations);
        else
          bus.Send(messageEnvelope.Body, destinations);
        context.AbortMessageProcessing = true;
        return;
      }

      switch (RouteNotFoundBehavior)
      {
        case RouteNotFoundBehavior.DiscardMessageAndReplyWithError:
          bus.Reply(new MessageProcessingException("No route found for the message " + messageEnvelope.MessageID));
          context.AbortMessageProcessing = true;
          break;
        case RouteNotFoundBehavior.DiscardMessage:
          context.AbortMessageProcessing = true;
          break;
      }
    }
  }
}
