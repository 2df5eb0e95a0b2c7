/*
 * Exercises a message bus through a test subclass, TestableBus, built on an EndpointServiceManager
 * whose transport is a TestTransport that records outgoing envelopes in SentMessages and queues
 * local deliveries in ToReceive. Each test builds a fresh bus with CreateBus and may swap in Rhino
 * Mocks stubs for bus services with RegisterStubService before calling Start. Most tests then
 * clear the transport's recorded traffic so that start-up messages do not skew the counts, call
 * one bus operation, and assert on the stubs and the transport. Stop runs in a finally block, so
 * the bus is shut down even when an assertion or an expected exception ends the test early.
 */
using System;
using SimpleServiceBus.Bus;
using SimpleServiceBus.Bus.MessageManagement;
using SimpleServiceBus.Bus.MessageManagement.Callbacks;
using SimpleServiceBus.Bus.Pipeline;
using SimpleServiceBus.Bus.Subscriptions;
using SimpleServiceBus.Bus.Transport;
using SimpleServiceBus.Endpoint;
using SimpleServiceBus.Messages.ControlMessages;
using SimpleServiceBus.Messages.Subscriptions;
using SimpleServiceBus.Tests.Stubs;
using NUnit.Framework;
using Rhino.Mocks;

namespace SimpleServiceBus.Tests.Bus
{
    [TestFixture]
    public class MessageBusTestFixture
    {
        [Test]
        public void Can_Start_And_Stop()
        {
            // With no distributor address set, a single start/stop cycle is expected to leave
            // exactly one envelope sent and one queued for local receipt.
            var bus = CreateBus();

            // A stub subscription manager is registered so that Start runs against a Rhino stub
            // for that service, which does nothing unless told to.
            RegisterStubService<ISubscriptionManager>(bus);

            bus.Start();
            bus.Stop();

            Assert.That(bus.Transport.SentMessages.Count, Is.EqualTo(1));
            Assert.That(bus.Transport.ToReceive.Count, Is.EqualTo(1));

            var envelope = bus.Transport.ToReceive.Dequeue();
            // The envelope queued for local receipt during the cycle must carry a
            // CompletionMessage body.
            Assert.That(envelope.Body is CompletionMessage);

            // Verify start / stop starts control bus
            bus.Transport.SentMessages.Clear();
            // Once a distributor control address is set, the next cycle must send a second
            // envelope, and that second one must carry a ReadyMessage.
            bus.DistributorControlAddress = "haha";

            bus.Start();
            bus.Stop();

            Assert.That(bus.Transport.SentMessages.Count, Is.EqualTo(2));
            Assert.That(bus.Transport.SentMessages[1].Message.Body, Is.TypeOf(typeof(ReadyMessage)));
        }

        // Publish

        [Test]
        public void Publish_Will_Delegate_To_Subscription_Manager()
        {
            var bus = CreateBus();
            var subscriptionManager = RegisterStubService<ISubscriptionManager>(bus);

            // The stub is given no return value; the point is that AssertWasCalled later confirms
            // that the bus handed the very same argument to the subscription manager.
            subscriptionManager.Stub(action => action.Publish("message"));

            bus.Publish("message");

            subscriptionManager.AssertWasCalled(action => action.Publish("message"));
        }
        
        // Subscribe

        [Test]
        public void Subscribe_Will_Resolve_Destination_And_Send_Subscription_Request()
        {
            var bus = CreateBus();
            var stub = RegisterStubService<IMessageTypeManagementService>(bus);

            // Start runs before the destination stub is configured. The clears that follow then
            // drop any start-up traffic, so the count of 1 below reflects only the subscribe
            // request.
            bus.Start();

            try
            {
                stub.Stub(action => action.GetDestinationFor<string>()).Return("destination");

                bus.Transport.SentMessages.Clear();
                bus.Transport.ToReceive.Clear();

                bus.Subscribe<string>();

                // The destination is looked up by the generic type argument, not by an instance,
                // because Subscribe has no message to inspect.
                stub.AssertWasCalled(action => action.GetDestinationFor<string>());

                Assert.That(bus.Transport.SentMessages.Count, Is.EqualTo(1));
                Assert.That(bus.Transport.SentMessages[0].Recipients[0], Is.EqualTo("destination"));

                var subscribe = (SubscribeToMessageRequest)bus.Transport.SentMessages[0].Message.Body;

                // The request names the message type by its assembly-qualified name and gives the
                // transport's return address as the subscriber. The destination that
                // GetDestinationFor returned becomes the only recipient.
                Assert.That(subscribe.MessageType, Is.EqualTo(typeof(string).AssemblyQualifiedName));
                Assert.That(subscribe.SubscriberAddress, Is.EqualTo(bus.Transport.ReturnAddress));
            }
            finally
            {
                bus.Stop();
            }
        }

        /// <summary>
        /// An empty destination must make Subscribe throw. The finally block still stops the bus
        /// before NUnit checks the exception type.
        /// </summary>
        [Test, ExpectedException(typeof (Exception))]
        public void Subscribing_To_Message_Without_Known_Destination_Will_Throw_Exception()
        {
             var bus = CreateBus();
            var stub = RegisterStubService<IMessageTypeManagementService>(bus);

            bus.Start();

            try
            {
                // String.Empty is the unknown-destination case here, while the Send test below
                // uses null for the same purpose.
                stub.Stub(action => action.GetDestinationFor<string>()).Return(String.Empty);

                bus.Transport.SentMessages.Clear();
                bus.Transport.ToReceive.Clear();

                // No assertions follow, because the test passes only if this call throws.
                bus.Subscribe<string>();
            }
            finally
            {
                bus.Stop();
            }
        }

        // Unsubscribe

        [Test]
        public void Unsubscribe_Will_Resolve_Destination_And_Send_Unsubscribe_Request()
        {
            var bus = CreateBus();
            var stub = RegisterStubService<IMessageTypeManagementService>(bus);

            bus.Start();

            try
            {
                stub.Stub(action => action.GetDestinationFor<string>()).Return("destination");

                bus.Transport.SentMessages.Clear();
                bus.Transport.ToReceive.Clear();

                // Unsubscribe resolves its destination the same way Subscribe does, through
                // GetDestinationFor with the type argument, and sends a single
                // UnsubscribeFromMessageRequest.
                bus.Unsubscribe<string>();

                stub.AssertWasCalled(action => action.GetDestinationFor<string>());

                Assert.That(bus.Transport.SentMessages.Count, Is.EqualTo(1));
                Assert.That(bus.Transport.SentMessages[0].Recipients[0], Is.EqualTo("destination"));

                var unsubscribe = (UnsubscribeFromMessageRequest)bus.Transport.SentMessages[0].Message.Body;

                Assert.That(unsubscribe.MessageType, Is.EqualTo(typeof(string).AssemblyQualifiedName));
                Assert.That(unsubscribe.SubscriberAddress, Is.EqualTo(bus.Transport.ReturnAddress));
            }
            finally
            {
                bus.Stop();
            }
        }

        [Test, ExpectedException(typeof (Exception))]
        public void Unsubscribing_From_Message_Without_Known_Destination_Will_Throw_Exception()
        {
            var bus = CreateBus();
            var stub = RegisterStubService<IMessageTypeManagementService>(bus);

            bus.Start();

            try
            {
                stub.Stub(action => action.GetDestinationFor<string>()).Return(String.Empty);

                // No queues are cleared here, because the test asserts only that an exception is
                // thrown, not what was sent.
                bus.Unsubscribe<string>();
            }
            finally
            {
                bus.Stop();
            }
        }

        // Send

        [Test]
        public void Send_Will_Resolve_Destination()
        {
            var bus = CreateBus();
            var stub = RegisterStubService<IMessageTypeManagementService>(bus);
            var message = "message";

            bus.Start();

            try
            {
                // Unlike Subscribe, Send resolves its destination from the message instance
                // through GetDestinationForMessage.
                stub.Stub(action => action.GetDestinationForMessage(message)).Return("destination");

                bus.Transport.SentMessages.Clear();
                bus.Transport.ToReceive.Clear();


                bus.Send(message);

                stub.AssertWasCalled(action => action.GetDestinationForMessage(message));

                Assert.That(bus.Transport.SentMessages.Count, Is.EqualTo(1));
                Assert.That(bus.Transport.SentMessages[0].Recipients[0], Is.EqualTo("destination"));

                // The body arrives at the transport as the original string, so the cast and the
                // equality check confirm that Send did not wrap or alter it.
                var body = (String)bus.Transport.SentMessages[0].Message.Body;

                Assert.That(body, Is.EqualTo(message));
            }
            finally
            {
                bus.Stop();
            }
        }

        [Test, ExpectedException(typeof (Exception))]
        public void Send_Message_Without_Known_Destination_Will_Throw_Exception()
        {
            var bus = CreateBus();
            var stub = RegisterStubService<IMessageTypeManagementService>(bus);
            var message = "message";

            bus.Start();

            try
            {
                // A null destination from the lookup must make Send throw before anything reaches
                // the transport.
                stub.Stub(action => action.GetDestinationForMessage(message)).Return(null);

                bus.Send(message);
            }
            finally
            {
                bus.Stop();
            }
        }

        [Test]
        public void Send_Will_Execute_Pipeline_Give_Message_To_Transport_And_Register_Callback()
        {
            var bus = CreateBus();
            var factory = RegisterStubService<IMessagePipelineFactory>(bus);
            var correlationManager = RegisterStubService<ICorrelatedCallbackManager>(bus);
            var pipeline = MockRepository.GenerateStub<IMessagePipeline>();

            // DummyEnvelopeToSend makes the bus use this exact envelope for the outgoing message.
            // That lets the stubs below be keyed on the same instance and its MessageID.
            bus.DummyEnvelopeToSend = new MessageEnvelope { MessageID = "testid" };

            var message = "message";

            bus.Start();

            try
            {
                // The factory stub returns the pipeline only for this envelope in the Send
                // direction, so a call with another envelope or direction would not receive this
                // pipeline.
                factory.Stub(action => action.CreatePipelineFor(bus.DummyEnvelopeToSend, PipelineDirection.Send)).Return(pipeline);
                // The correlation manager is stubbed to hand back a Callback built from the
                // envelope's MessageID, which is what Send is expected to return.
                correlationManager.Stub(action => action.Register(bus.DummyEnvelopeToSend.MessageID)).Return(new Callback(bus.DummyEnvelopeToSend.MessageID));

                bus.Transport.SentMessages.Clear();

                // Because a destination is passed explicitly, no message type management stub is
                // registered and none is consulted.
                var callback = bus.Send(message, "destination");

                // This checks the whole send path: a pipeline built for Send and processed, a
                // callback registered under the message ID, and then the same envelope instance
                // passed to the transport.
                factory.AssertWasCalled(action => action.CreatePipelineFor(bus.DummyEnvelopeToSend, PipelineDirection.Send));
                pipeline.AssertWasCalled(action => action.ProcessMessage());
                correlationManager.AssertWasCalled(action => action.Register(bus.DummyEnvelopeToSend.MessageID));
                
                Assert.That(bus.Transport.SentMessages[0].Message, Is.SameAs(bus.DummyEnvelopeToSend));
                Assert.That(bus.Transport.SentMessages[0].Recipients[0], Is.EqualTo("destination"));
                // SameAs checks that the callback's MessageId is the envelope's own ID string
                // instance, passed through unchanged rather than copied.
                Assert.That(((Callback)callback).MessageId, Is.SameAs(bus.DummyEnvelopeToSend.MessageID));
            }
            finally
            {
                bus.Stop();
            }
        }

        // Send Local

        [Test]
        public void Send_Local_Will_Ask_Transport_To_Receive_Later_With_No_Distributor_Configured()
        {
            var bus = CreateBus();
            
            // Stop Transport worker threads so they don't process the ToReceive queue.
            ((TestTransport)bus.ServiceManager.GetService<ITransport>()).StartWorkerThreads = false;

            bus.Start();

            try
            {
                bus.Transport.ToReceive.Clear();

                // With no DistributorDataAddress, SendLocal must place the envelope on the
                // transport's own receive queue instead of sending it.
                bus.SendLocal("test");

                Assert.That(bus.Transport.ToReceive.Count, Is.EqualTo(1));
                Assert.That(bus.Transport.ToReceive.Peek().Body, Is.EqualTo("test"));
            }
            finally
            {
                bus.Stop();
            }
        }

        [Test]
        public void Send_Local_Will_Send_To_Distributor_When_Configured()
        {
            var bus = CreateBus();
            // Any non-null data address makes SendLocal address the distributor instead of queuing
            // locally.
            bus.DistributorDataAddress = "notnull";

            bus.Start();

            try
            {
                bus.Transport.SentMessages.Clear();
                bus.Transport.ToReceive.Clear();

                bus.SendLocal("test");

                Assert.That(bus.Transport.SentMessages.Count, Is.EqualTo(1));
                Assert.That(bus.Transport.ToReceive.Count, Is.EqualTo(0));
                // The single sent envelope must go to the data address, and the local receive
                // queue must stay empty.
                Assert.That(bus.Transport.SentMessages[0].Recipients[0], Is.EqualTo(bus.DistributorDataAddress));
            }
            finally
            {
                bus.Stop();
            }
        }

        [Test]
        public void Reply_Will_Send_Correlated_Message_To_Sender_Of_Current_Message()
        {
            var bus = CreateBus();
            var message = new MessageEnvelope { ReturnAddress = "BabyComeBackToMe", MessageID = "TheIdYouLoveToHate" };

            // This sets the envelope that the bus treats as the message currently being handled.
            // Reply reads its ReturnAddress and MessageID from it.
            bus.DummyEnvelopeBeingReceived = message;

            bus.Start();

            try
            {
                bus.Transport.SentMessages.Clear();

                bus.Reply("Hey, thanks for nothing buddy...");

                var sentMessage = bus.Transport.SentMessages[0].Message;

                Assert.That(bus.Transport.SentMessages.Count, Is.EqualTo(1));
                // The reply is correlated by copying the incoming MessageID into CorrelationID,
                // and it is addressed to the incoming ReturnAddress.
                Assert.That(sentMessage.CorrelationID, Is.EqualTo(message.MessageID));
                Assert.That(bus.Transport.SentMessages[0].Recipients[0], Is.EqualTo("BabyComeBackToMe"));
                Assert.That(sentMessage.Body, Is.EqualTo("Hey, thanks for nothing buddy..."));
            }
            finally
            {
                bus.Stop();
            }
        }

        // Forward

        [Test]
        public void Forward_Will_Pass_Message_Directly_To_Transport()
        {
            var bus = CreateBus();
            var message = new MessageEnvelope { Body = "hi", MessageID = "ho" };

            bus.Start();

            try
            {
                bus.Transport.SentMessages.Clear();

                // Forward takes a ready-made envelope and a destination and must hand that same
                // envelope instance to the transport, not a newly built one.
                bus.Forward(message, "Tag, you're it");

                Assert.That(bus.Transport.SentMessages[0].Message, Is.SameAs(message));
                Assert.That(bus.Transport.SentMessages[0].Recipients[0], Is.EqualTo("Tag, you're it"));
            }
            finally
            {
                bus.Stop();
            }
        }

        // AcceptMessageFromTransport

        [Test]
        public void When_Message_Received_From_Transport_Will_Handle_Message_And_Send_Ready_Message()
        {
            var bus = CreateBus();
            // StubHandleMessage makes the bus record WasMessageHandled instead of doing real
            // handling. The control address is set so that ready messages have somewhere to go.
            bus.StubHandleMessage = true;
            bus.DistributorControlAddress = "notnull";

            // MessageEnvelope is a class, so Rhino can stub IsInitializationMessageFor only
            // through its overridable behaviour. Returning false routes the envelope to normal
            // handling.
            var envelope = MockRepository.GenerateStub<MessageEnvelope>();

            envelope.Stub(action => action.IsInitializationMessageFor(bus)).Return(false);

            bus.Start();

            try
            {
                bus.Transport.SentMessages.Clear();

                // PublicAcceptMessageFromTransport exposes the bus's handler for the transport's
                // message-received event, and the fixture is passed as the sender.
                bus.PublicAcceptMessageFromTransport(this, new MessageReceivedEventArgs(envelope));

                Assert.That(bus.WasMessageHandled, Is.True);
                // After a handled message, exactly one envelope is sent, and it is a ReadyMessage.
                Assert.That(bus.Transport.SentMessages.Count, Is.EqualTo(1));
                Assert.That(bus.Transport.SentMessages[0].Message.Body, Is.TypeOf(typeof(ReadyMessage)));
            }
            finally
            {
                bus.Stop();
            }
        }

        [Test]
        public void Ready_Message_Is_Sent_On_Resuming_And_After_Failed_Handling_But_Not_While_Paused()
        {
            var bus = CreateBus();
            bus.StubHandleMessage = true;
            bus.DistributorControlAddress = "notnull";

            var envelope = MockRepository.GenerateStub<MessageEnvelope>();

            envelope.Stub(action => action.IsInitializationMessageFor(bus)).Return(false);

            bus.Start();

            try
            {
                bus.Transport.SentMessages.Clear();
                // While paused, a handled message produces no ready message, so the sent count
                // stays at 0.
                bus.StopSendingReadyMessages();

                bus.PublicAcceptMessageFromTransport(this, new MessageReceivedEventArgs(envelope));

                Assert.That(bus.Transport.SentMessages.Count, Is.EqualTo(0));

                // Resuming tells the distributor at once that this worker takes work again.
                bus.ContinueSendingReadyMessages();

                Assert.That(bus.Transport.SentMessages.Count, Is.EqualTo(1));
                Assert.That(bus.Transport.SentMessages[0].Message.Body, Is.TypeOf(typeof(ReadyMessage)));

                // The failure still reaches the transport, and the worker is ready all the same.
                bus.HandleMessageException = new InvalidOperationException();

                // The handling exception must propagate out of the accept call unchanged. Even so,
                // a second ReadyMessage is recorded, bringing the count from 1 to 2.
                Assert.Throws<InvalidOperationException>(
                    () => bus.PublicAcceptMessageFromTransport(this, new MessageReceivedEventArgs(envelope)));
                Assert.That(bus.Transport.SentMessages.Count, Is.EqualTo(2));
                Assert.That(bus.Transport.SentMessages[1].Message.Body, Is.TypeOf(typeof(ReadyMessage)));
            }
            finally
            {
                bus.Stop();
            }
        }

        [Test]
        public void When_Message_Received_From_Transport_Will_Discard_Init_Message()
        {
            var bus = CreateBus();
            var envelope = MockRepository.GenerateStub<MessageEnvelope>();
            
            // When the envelope reports itself as an initialization message for this bus, the
            // accept call must send nothing.
            envelope.Stub(action => action.IsInitializationMessageFor(bus)).Return(true);

            bus.Start();

            try
            {
                bus.Transport.SentMessages.Clear();

                bus.PublicAcceptMessageFromTransport(this, new MessageReceivedEventArgs(envelope));

                Assert.That(bus.Transport.SentMessages.Count, Is.EqualTo(0));
            }
            finally
            {
                bus.Stop();
            }
        }
        
        // Executes Pipeline

        [Test]
        public void HandleMessage_Will_Execute_Pipeline()
        {
            var bus = CreateBus();
            var factory = RegisterStubService<IMessagePipelineFactory>(bus);
            var pipeline = MockRepository.GenerateStub<IMessagePipeline>();

            var msg = new MessageEnvelope();

            // Incoming messages must get a pipeline built for the Receive direction.
            factory.Stub(action => action.CreatePipelineFor(msg, PipelineDirection.Receive)).Return(pipeline);

            bus.Start();
            
            try
            {
                // PublicHandleMessage calls the handling step directly, skipping the
                // initialization check and the ready-message logic covered above.
                bus.PublicHandleMessage(msg);

                // Only a pipeline created for this envelope in the Receive direction is stubbed,
                // so this assertion pins both the argument and the direction.
                factory.AssertWasCalled(action => action.CreatePipelineFor(msg, PipelineDirection.Receive));
                pipeline.AssertWasCalled(action => action.ProcessMessage());
            }
            finally
            {
                bus.Stop();
            }
        }

        // GetMessageEnvelopeFor

        [Test]
        public void GetMessageEnvelopeFor_Propertly_Initializes_Envelope_From_Message()
        {
            var bus = CreateBus();

            bus.Start();

            try
            {
                // (The message body is an attributed message, the others are not)

                var envelope = bus.PublicGetMessageEnvelopeFor(new TestBusMessage(), "forme?");

                // TestBusMessage must produce a recoverable envelope with a five-second
                // TimeToBeReceived. Its ReturnAddress must match what GetReturnAddressFor gives
                // for the same destination.
                Assert.That(envelope.Body, Is.TypeOf(typeof(TestBusMessage)));
                Assert.That(envelope.ReturnAddress, Is.EqualTo(bus.PublicGetReturnAddressFor("forme?")));
                Assert.That(envelope.Recoverable, Is.True);
                Assert.That(envelope.TimeToBeReceived, Is.EqualTo(TimeSpan.Parse("00:00:05")));

                envelope = bus.PublicGetMessageEnvelopeFor(new TestBusMessageWithoutAttributes(), "forme?");
                
                // A message type without those attributes falls back to Recoverable false and
                // TimeSpan.MaxValue.
                Assert.That(envelope.Recoverable, Is.False);
                Assert.That(envelope.TimeToBeReceived, Is.EqualTo(TimeSpan.MaxValue));
            }
            finally
            {
                bus.Stop();
            }
        }

        // GetReturnAddress

        [Test]
        public void GetReturnAddressFor_Returns_Transport_Address_When_No_Distributor()
        {
            var bus = CreateBus();

            bus.Start();

            try
            {
                // With no distributor configured, the return address for any destination is the
                // transport's own return address.
                Assert.That(bus.PublicGetReturnAddressFor("whoever"), Is.EqualTo(bus.Transport.ReturnAddress));
            }
            finally
            {
                bus.Stop();
            }
        }

        [Test]
        public void GetReturnAddressFor_Returns_Distributor_When_Configured()
        {
            var bus = CreateBus();
            bus.DistributorDataAddress = "hello";
            bus.DistributorControlAddress = "goodbye";

            bus.Start();

            try
            {
                // With both distributor addresses set, a destination other than the control
                // address gets the distributor data address as its return address.
                Assert.That(bus.PublicGetReturnAddressFor("whoever"), Is.EqualTo(bus.DistributorDataAddress));
            }
            finally
            {
                bus.Stop();
            }
        }

        [Test]
        public void GetReturnAddrssFor_Returns_Transport_Address_When_Sent_To_Distributor_Control_Bus()
        {
            var bus = CreateBus();
            bus.DistributorDataAddress = "hello";
            bus.DistributorControlAddress = "goodbye";

            bus.Start();

            try
            {
                // Messages sent to the distributor control address carry the transport's own
                // return address, not the data address.
                Assert.That(bus.PublicGetReturnAddressFor("goodbye"), Is.EqualTo(bus.Transport.ReturnAddress));
            }
            finally
            {
                bus.Stop();
            }
        }

        [Test]
        public void GetReturnAddressFor_Respects_PropegateReturnAddressOnSent()
        {
            var bus = CreateBus();
            bus.DistributorDataAddress = "hereiam";
            bus.DistributorControlAddress = "thereigo";
            // With PropogateReturnAddressOnSend set, the transport's return address is expected
            // even when the destination is the distributor data address itself.
            bus.PropogateReturnAddressOnSend = true;

            bus.Start();

            try
            {
                Assert.That(bus.PublicGetReturnAddressFor(bus.DistributorDataAddress), Is.EqualTo(bus.Transport.ReturnAddress));
            }
            finally
            {
                bus.Stop();
            }
        }

        #region Helpers

        /// <summary>
        /// Each call builds an independent service manager, transport and endpoint stub, so tests
        /// share no state. The same endpoint stub is given both to the service manager and to the
        /// bus.
        /// </summary>
        private static TestableBus CreateBus()
        {
            var mockEndpoint = MockRepository.GenerateStub<IMessagingEndpoint>();
            var sm = new EndpointServiceManager(mockEndpoint);
            var transport = new TestTransport();

            // The transport is registered before the bus is constructed, so the bus is created
            // with a TestTransport already available.
            sm.RegisterService<ITransport>(transport);

            return new TestableBus(sm) { Endpoint = mockEndpoint };
        }

        /// <summary>
        /// Registers a Rhino stub as the implementation of service T on the bus's service manager
        /// and returns it, so a test can program its results and later verify calls. The class
        /// constraint matches the constraint on GenerateStub.
        /// </summary>
        private static T RegisterStubService<T>(EndpointServiceBase bus) where T : class 
        {
            var stub = MockRepository.GenerateStub<T>();

            bus.ServiceManager.RegisterService<T>(stub);

            return stub;
        }
        
        #endregion
    }
}
