/*
 * Drives a whole endpoint in one process. A ping sent to the endpoint's own address is handled by
 * the handlers in the endpoint assembly, and the reply completes the sender's callback. A
 * subscription to a message type, followed by a publish, reaches a handler registered in the test.
 * The tests use polling and wait handles with timeouts, because delivery happens on the
 * transport's worker threads.
 */
using System;
using System.Threading;
using NUnit.Framework;
using SampleMessages;
using SimpleServiceBus.Bus;
using SimpleServiceBus.Bus.MessageManagement.MessageHandling;
using SimpleServiceBus.Bus.Pipeline;
using SimpleServiceBus.Bus.Subscriptions;
using SimpleServiceBus.Bus.Transport;
using SimpleServiceBus.Configuration;
using SimpleServiceBus.Endpoint;
using SimpleServiceBus.Messages.Management.Monitoring;
using SimpleServiceBus.Tests.Stubs;

namespace SimpleServiceBus.Tests.Endpoint
{
    /// <summary>
    /// An endpoint built by the EndpointBuilder on a TestTransport, which loops back what is sent
    /// to the endpoint's own address.
    /// </summary>
    [TestFixture]
    public class MessagingEndpointTestFixture
    {
        /// <summary>
        /// Makes the return address equal to the address the tests send to. The handlers from the
        /// assembly holding MessagingEndpoint are registered so the endpoint can answer its own
        /// pings.
        /// </summary>
        private static IEndpointBuilder CreateEndpoint()
        {
            var builder = new EndpointBuilder();
            builder.CreateEndpoint();
            builder.Metadata.ReturnAddress = "Test";
            builder.RegisterService<ITransport>(new TestTransport { StartWorkerThreads = true });
            builder.MessageHandlers.RegisterMessageHandlerAssembly(typeof(MessagingEndpoint).Assembly);
            return builder;
        }

        [Test]
        public void Ping_Sent_To_Endpoint_Is_Answered_To_The_Callers_Callback()
        {
            IEndpointBuilder builder = CreateEndpoint();
            builder.Endpoint.Start();
            try
            {
                // Blocks for up to 5 seconds until the reply to this send arrives through the
                // callback.
                CompletionResult result = builder.Endpoint.MessageBus
                    .Send(new EndpointPingRequest { Message = "Hello" }, "Test")
                    .WaitForResponse(TimeSpan.FromSeconds(5));

                Assert.AreEqual("Pong: Hello", ((EndpointPingResponse)result.Message).Message);
            }
            finally
            {
                builder.Endpoint.Stop();
            }
        }

        [Test]
        public void Published_Message_Reaches_Subscribers_Handler()
        {
            IEndpointBuilder builder = CreateEndpoint();
            // Gives the publication type the endpoint's own address, so its subscription traffic
            // loops back to this endpoint.
            builder.MessageTypes.RegisterMessageType(typeof(TestPublicationMessage), "Test");
            builder.MessageHandlers.RegisterMessageHandler(typeof(PublicationHandler));
            builder.Endpoint.Start();
            try
            {
                builder.Endpoint.MessageBus.Subscribe<TestPublicationMessage>();
                var published = new TestPublicationMessage { Message = "news" };
                var subscriptions = builder.GetService<ISubscriptionManager>();
                // Waits for at most 5 seconds until the subscription manager lists a subscriber,
                // because the subscription is processed asynchronously and publishing earlier
                // would reach no one.
                for (int i = 0; i < 500 && subscriptions.GetSubscribersForMessage(published).Count == 0; i++)
                    Thread.Sleep(10);

                // Clears the static left by an earlier run, so the assertion below sees only this
                // publish.
                PublicationHandler.Received = null;
                builder.Endpoint.MessageBus.Publish(published);

                // The AutoResetEvent returns to unsignalled after this wait succeeds. A later test
                // therefore needs a fresh Set.
                Assert.IsTrue(PublicationHandler.Handled.WaitOne(TimeSpan.FromSeconds(5), false));
                Assert.AreEqual("news", PublicationHandler.Received.Message);
            }
            finally
            {
                builder.Endpoint.Stop();
            }
        }

        /// <summary>
        /// Its state is static because the endpoint creates its own handler instances, and the test
        /// can only observe them through shared fields.
        /// </summary>
        public class PublicationHandler : IMessageHandler<TestPublicationMessage>
        {
            public static readonly AutoResetEvent Handled = new AutoResetEvent(false);
            public static TestPublicationMessage Received;

            public void Handle(TestPublicationMessage message, IMessageContext context)
            {
                Received = message;
                Handled.Set();
            }
        }
    }
}
