/*
 * A MessageBus subclass whose settable properties replace its internals. A non-null
 * DummyEnvelopeToSend or DummyEnvelopeBeingReceived is used in place of the envelope the base
 * class would build or read. HandleMessage first throws an injected exception if one is set. Then
 * StubHandleMessage only records that handling happened instead of dispatching. The Public*
 * methods expose the protected members unchanged.
 */
using System;
using SimpleServiceBus.Bus;
using SimpleServiceBus.Endpoint;

namespace SimpleServiceBus.Tests.Stubs
{
    /// <summary>
    /// MessageBus on a TestTransport that opens its protected members to the tests and can be handed
    /// the envelopes it sends and receives.
    /// </summary>
    public class TestableBus : MessageBus
    {
        public TestableBus(EndpointServiceManager serviceManager) : base(serviceManager)
        {
        }

        public MessageEnvelope DummyEnvelopeToSend { get; set; }
        public MessageEnvelope DummyEnvelopeBeingReceived { get; set; }
        public bool StubHandleMessage { get; set; }
        public bool WasMessageHandled { get; private set; }
        public Exception HandleMessageException { get; set; }

        public new TestTransport Transport
        {
            // Throws InvalidCastException if the bus was given a transport other than
            // TestTransport.
            get { return (TestTransport)base.Transport; }
        }

        protected override MessageEnvelope MessageEnvelopeBeingReceived
        {
            // Falls back to the real envelope while no dummy is set.
            get { return DummyEnvelopeBeingReceived ?? base.MessageEnvelopeBeingReceived; }
        }

        protected override MessageEnvelope GetMessageEnvelopeFor(object message, string destination)
        {
            return DummyEnvelopeToSend ?? base.GetMessageEnvelopeFor(message, destination);
        }

        protected override void HandleMessage(MessageEnvelope messageEnvelope)
        {
            // The injected exception takes precedence over both the stub and the real handling.
            if (HandleMessageException != null)
                throw HandleMessageException;
            if (StubHandleMessage)
                WasMessageHandled = true;
            else
                base.HandleMessage(messageEnvelope);
        }

        public void PublicAcceptMessageFromTransport(object sender, MessageReceivedEventArgs e)
        {
            AcceptMessageFromTransport(sender, e);
        }

        public void PublicHandleMessage(MessageEnvelope messageEnvelope)
        {
            HandleMessage(messageEnvelope);
        }

        public MessageEnvelope PublicGetMessageEnvelopeFor(object message, string destination)
        {
            return GetMessageEnvelopeFor(message, destination);
        }

        public string PublicGetReturnAddressFor(string destination)
        {
            return GetReturnAddressFor(destination);
        }
    }
}
