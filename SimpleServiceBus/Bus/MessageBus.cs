namespace SimpleServiceBus.Bus
{
  using System;
  using Endpoint;
  using MessageManagement;
  using MessageManagement.Callbacks;
  using Messages.ControlMessages;
  using Messages.Subscriptions;
  using Pipeline;
  using Subscriptions;
  using Transport;

  /// <summary>
  /// The bus over the endpoint's transport. Outgoing envelopes run through the send pipeline,
  /// received ones through the receive pipeline. With a distributor, a ReadyMessage goes to its
  /// control address at start, after each message handled or failed and on resuming, and replies
  /// come back through its data address.
  /// </summary>
  public class MessageBus : EndpointServiceBase, IDistributorWorker
  {
    private volatile bool _sendReadyMessages = true;

    public MessageBus()
    {
    }

    public MessageBus(EndpointServiceManager serviceManager)
      : base(serviceManager)
    {
    }

    public ITransport Transport
    {
      get { return ServiceManager.GetService<ITransport>(); }
    }

    public string DistributorControlAddress { get; set; }

    public string DistributorDataAddress { get; set; }

    /// <summary>
    /// When set, messages always carry the transport's own return address, even with a distributor.
    /// </summary>
    public bool PropogateReturnAddressOnSend { get; set; }

    public void Publish(object message)
    {
      ServiceManager.GetService<ISubscriptionManager>().Publish(message);
    }

    public void Subscribe<T>()
    {
      SendSubscriptionMessage<T>(new SubscribeToMessageRequest());
    }

    public void Unsubscribe<T>()
    {
      SendSubscriptionMessage<T>(new UnsubscribeFromMessageRequest());
    }

    /// <summary>
    /// Without a distributor the message comes back to this endpoint through its own transport.
    /// </summary>
    public void SendLocal(object message)
    {
      if (DistributorDataAddress != null)
      {
        Send(message, DistributorDataAddress);
        return;
      }

      MessageEnvelope messageEnvelope = GetMessageEnvelopeFor(message, Transport.ReturnAddress);
      ExecutePipeline(messageEnvelope, PipelineDirection.Send);
      Transport.ReceiveMessageLater(messageEnvelope);
    }

    public ICallback Send(object message)
    {
      string destination = ServiceManager.GetService<IMessageTypeManagementService>().GetDestinationForMessage(message);
      return Send(message, RequireDestination(destination, message.GetType()));
    }

    public ICallback Send(object message, params string[] destinations)
    {
      MessageEnvelope messageEnvelope = GetMessageEnvelopeFor(message, destinations[0]);
      ExecutePipeline(messageEnvelope, PipelineDirection.Send);

      // Registered before the transport sends, so a quick reply finds its callback.
      ICallback callback = null;
      var callbackManager = ServiceManager.GetService<ICorrelatedCallbackManager>();
      if (callbackManager != null)
        callback = callbackManager.Register(messageEnvelope.MessageID);

      Transport.Send(messageEnvelope, destinations);
      return callback;
    }

    /// <summary>
    /// Sends to the return address of the envelope being received, correlated to its message ID.
    /// </summary>
    public void Reply(object message)
    {
      MessageEnvelope request = MessageEnvelopeBeingReceived;
      MessageEnvelope messageEnvelope = GetMessageEnvelopeFor(message, request.ReturnAddress);
      messageEnvelope.CorrelationID = request.MessageID;
      SendEnvelope(messageEnvelope, request.ReturnAddress);
    }

    public void Forward(MessageEnvelope messageEnvelope, params string[] destinations)
    {
      Transport.Send(messageEnvelope, destinations);
    }

    public void StopSendingReadyMessages()
    {
      _sendReadyMessages = false;
    }

    public void ContinueSendingReadyMessages()
    {
      _sendReadyMessages = true;
      SendReadyMessage();
    }

    /// <summary>
    /// The envelope of the receive pipeline running on this thread.
    /// </summary>
    protected virtual MessageEnvelope MessageEnvelopeBeingReceived
    {
      get
      {
        IMessagePipeline pipeline = MessagePipeline.GetCurrentPipeline(PipelineDirection.Receive);
        return pipeline == null ? null : pipeline.CurrentContext.MessageEnvelope;
      }
    }

    protected virtual void AcceptMessageFromTransport(object sender, MessageReceivedEventArgs e)
    {
      if (e.MessageEnvelope.IsInitializationMessageFor(this))
        return;

      try
      {
        HandleMessage(e.MessageEnvelope);
      }
      finally
      {
        SendReadyMessage();
      }
    }

    protected virtual void HandleMessage(MessageEnvelope messageEnvelope)
    {
      ExecutePipeline(messageEnvelope, PipelineDirection.Receive);
    }

    protected virtual MessageEnvelope GetMessageEnvelopeFor(object message, string destination)
    {
      IMessageIdGenerator idGenerator = ServiceManager.GetService<IMessageIdGenerator>() ?? new DefaultMessageIdGenerator();
      var messageEnvelope = new MessageEnvelope
                            {
                              Body = message,
                              MessageID = idGenerator.GenerateMessageID(),
                              ReturnAddress = GetReturnAddressFor(destination),
                              Recoverable = message.GetType().IsDefined(typeof(RecoverableAttribute), true)
                            };

      var timeToBeReceived = (TimeToBeReceivedAttribute)Attribute.GetCustomAttribute(message.GetType(), typeof(TimeToBeReceivedAttribute), true);
      if (timeToBeReceived != null)
        messageEnvelope.TimeToBeReceived = timeToBeReceived.TimeToBeReceived;

      return messageEnvelope;
    }

    /// <summary>
    /// The distributor's data address when one is configured, except for messages to its control
    /// address or with PropogateReturnAddressOnSend; else the transport's return address.
    /// </summary>
    protected virtual string GetReturnAddressFor(string destination)
    {
      if (DistributorDataAddress == null || PropogateReturnAddressOnSend || destination == DistributorControlAddress)
        return Transport.ReturnAddress;
      return DistributorDataAddress;
    }

    /// <summary>
    /// Sends the CompletionMessage that tells this bus it is initialized, then, with a distributor,
    /// a ReadyMessage.
    /// </summary>
    protected override void StartService()
    {
      Transport.MessageReceived += AcceptMessageFromTransport;

      MessageEnvelope initialization = GetMessageEnvelopeFor(new CompletionMessage(), Transport.ReturnAddress);
      initialization.ReturnAddress = Transport.ReturnAddress;
      SendEnvelope(initialization, Transport.ReturnAddress);

      SendReadyMessage();
    }

    protected override void ShutDownService()
    {
      Transport.MessageReceived -= AcceptMessageFromTransport;
    }

    private void SendReadyMessage()
    {
      if (DistributorControlAddress == null || !_sendReadyMessages)
        return;

      SendEnvelope(GetMessageEnvelopeFor(new ReadyMessage(), DistributorControlAddress), DistributorControlAddress);
    }

    private void SendSubscriptionMessage<T>(SubscriptionMessage message)
    {
      string destination = ServiceManager.GetService<IMessageTypeManagementService>().GetDestinationFor<T>();
      message.MessageType = typeof(T).AssemblyQualifiedName;
      message.SubscriberAddress = GetReturnAddressFor(RequireDestination(destination, typeof(T)));
      Send(message, destination);
    }

    private static string RequireDestination(string destination, Type messageType)
    {
      if (String.IsNullOrEmpty(destination))
        throw new Exception("No destination is known for messages of type " + messageType.FullName + ".");
      return destination;
    }

    private void SendEnvelope(MessageEnvelope messageEnvelope, string destination)
    {
      ExecutePipeline(messageEnvelope, PipelineDirection.Send);
      Transport.Send(messageEnvelope, destination);
    }

    private void ExecutePipeline(MessageEnvelope messageEnvelope, PipelineDirection direction)
    {
      var pipelineFactory = ServiceManager.GetService<IMessagePipelineFactory>();
      if (pipelineFactory == null)
        return;

      IMessagePipeline pipeline = pipelineFactory.CreatePipelineFor(messageEnvelope, direction);
      if (pipeline == null)
        return;

      using (pipeline)
        pipeline.ProcessMessage();
    }
  }
}
