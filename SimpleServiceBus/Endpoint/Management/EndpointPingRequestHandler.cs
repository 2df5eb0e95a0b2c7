namespace SimpleServiceBus.Endpoint.Management
{
  using Bus.MessageManagement.MessageHandling;
  using Bus.Pipeline;
  using Messages.Management.Monitoring;

  /// <summary>
  /// Answers a ping with the request's message text.
  /// </summary>
  public class EndpointPingRequestHandler : IMessageHandler<EndpointPingRequest>
  {
    public void Handle(EndpointPingRequest message, IMessageContext context)
    {
      context.Endpoint.MessageBus.Reply(new EndpointPingResponse { Message = "Pong: " + message.Message });
    }
  }
}
