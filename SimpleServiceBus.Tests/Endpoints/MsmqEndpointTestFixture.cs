/*
 * Runs endpoints over real message queues. In one test, two endpoints built from named config
 * sections exchange a ping and its reply. In another, an endpoint built on the StructureMap object
 * builder pings itself. In the third, a handler that always throws drives a message to the error
 * queue. The queues are drained once before the fixture, so leftovers cannot satisfy a Receive or
 * a WaitForResponse. Every test stops its endpoints in finally, so a failed assertion still leaves
 * them stopped.
 */
using System;
using System.Configuration;
using System.IO;
using System.Messaging;
using System.Threading;
using NUnit.Framework;
using SimpleServiceBus.Bus;
using SimpleServiceBus.Bus.MessageManagement.MessageHandling;
using SimpleServiceBus.Bus.Transport;
using SimpleServiceBus.Configuration;
using SimpleServiceBus.Bus.MessageManagement.Serialization;
using SimpleServiceBus.Bus.Pipeline;
using SimpleServiceBus.Endpoint;
using SimpleServiceBus.Endpoints.Msmq;
using SimpleServiceBus.Endpoints.Msmq.Configuration;
using SimpleServiceBus.Messages.Management.Monitoring;
using SimpleServiceBus.StructureMap;
using SimpleServiceBus.Tests.Stubs;

namespace SimpleServiceBus.Tests.Endpoints
{
    /// <summary>
    /// Endpoints built from TestApp.config on the MSMQ transport; under Mono the queues are RabbitMQ's
    /// (MONO_MESSAGING_PROVIDER=rabbitmq).
    /// </summary>
    [TestFixture]
    public class MsmqEndpointTestFixture
    {
        private const string ServerQueue = @".\private$\ssb_test_server";
        private const string ErrorQueue = @".\private$\ssb_test_errors";

        /// <summary>
        /// Reads TestApp.config from the test assembly's folder instead of the runner's own config.
        /// A missing section makes the cast give null and CreateEndpoint throw
        /// NullReferenceException. A section of another type throws InvalidCastException.
        /// </summary>
        private static IMessagingEndpoint CreateEndpoint(string sectionName)
        {
            var fileMap = new ExeConfigurationFileMap
                              {
                                  ExeConfigFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestApp.config")
                              };
            var config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            return ((MsmqEndpointConfiguration)config.GetSection(sectionName)).CreateEndpoint();
        }

        [TestFixtureSetUp]
        public void EmptyQueues()
        {
            // Drains the three test queues. Each Receive waits 200 ms, and the exception raised
            // when nothing arrives, or when the queue can't be opened, ends the loop for that
            // queue.
            foreach (string path in new[] { ServerQueue, ErrorQueue, @".\private$\ssb_test_client" })
                using (var queue = new MessageQueue(path))
                    try
                    {
                        while (true)
                            queue.Receive(TimeSpan.FromMilliseconds(200)).Dispose();
                    }
                    catch (MessageQueueException)
                    {
                    }
        }

        [Test]
        public void Request_Is_Handled_By_Other_Endpoint_And_Reply_Completes_Senders_Callback()
        {
            // Server and client come from separate sections, so each has its own settings. The
            // client sends straight to the server's queue path.
            IMessagingEndpoint server = CreateEndpoint("pingServer");
            IMessagingEndpoint client = CreateEndpoint("pingClient");
            server.Start();
            client.Start();
            try
            {
                // Blocks for up to 20 seconds until the server's reply completes the callback of
                // this send.
                var result = client.MessageBus.Send(new EndpointPingRequest { Message = "over the wire" }, ServerQueue)
                    .WaitForResponse(TimeSpan.FromSeconds(20));

                Assert.AreEqual("Pong: over the wire", ((EndpointPingResponse)result.Message).Message);
            }
            finally
            {
                // The client is stopped first, so it is no longer waiting on anything when the
                // server goes down.
                client.Stop();
                server.Stop();
            }
        }

        [Test]
        public void Endpoint_Built_With_StructureMap_Answers_Ping()
        {
            var builder = new EndpointBuilder();
            // Passing a StructureMapObjectBuilder makes the endpoint's services resolve through
            // StructureMap. Metadata, handlers and transport are set after creation but before
            // Start.
            IMessagingEndpoint endpoint = builder.CreateEndpoint(new StructureMapObjectBuilder());
            // The return address and the input queue are the same queue, so the ping and its reply
            // both come back to this one endpoint.
            builder.Metadata.ReturnAddress = ServerQueue;
            builder.MessageHandlers.RegisterMessageHandlerAssembly(typeof(MessagingEndpoint).Assembly);
            builder.RegisterService<ITransport>(new MsmqTransport { InputQueue = ServerQueue });
            endpoint.Start();
            try
            {
                var result = endpoint.MessageBus.Send(new EndpointPingRequest { Message = "container" }, ServerQueue)
                    .WaitForResponse(TimeSpan.FromSeconds(20));

                Assert.AreEqual("Pong: container", ((EndpointPingResponse)result.Message).Message);
            }
            finally
            {
                endpoint.Stop();
                // The endpoint registered its services in StructureMap's process-wide container:
                // the StructureMap fixture expects no bus there.
                global::StructureMap.ObjectFactory.EjectAllInstancesOf<IMessageBus>();
            }
        }

        [Test]
        public void Message_Whose_Handler_Always_Throws_Ends_On_Error_Queue_After_MaxRetries()
        {
            IMessagingEndpoint server = CreateEndpoint("pingServer");
            // The failing handler is added to those the section already registers, before Start,
            // so it is in place when the message arrives.
            server.LocalServices.GetService<IMessageHandlerResolutionService>().RegisterMessageHandler(typeof(FailingHandler));
            server.Start();
            try
            {
                // Sent to the server's own queue. Every delivery makes FailingHandler throw, and
                // once the retries run out the message is moved to ErrorQueue.
                server.MessageBus.Send(new TestMessage(), ServerQueue);

                using (var errors = new MessageQueue(ErrorQueue))
                using (Message failed = errors.Receive(TimeSpan.FromSeconds(20)))
                {
                    // Rewinds the body before deserializing it. It must be in the BinaryFormatter
                    // format for this read to work.
                    failed.BodyStream.Position = 0;
                    Assert.That(new BinaryMessageSerializer().Deserialize(failed.BodyStream), Is.TypeOf(typeof(TestMessage)));
                }
                // Tries counts every handler call, so two calls means the pingServer section
                // allowed two attempts before the message was moved.
                Assert.AreEqual(2, FailingHandler.Tries);
            }
            finally
            {
                server.Stop();
            }
        }

        public class FailingHandler : IMessageHandler<TestMessage>
        {
            /// <summary>
            /// Static, so the count is shared by all handler instances. Interlocked makes each
            /// increment from a worker thread count exactly once.
            /// </summary>
            public static int Tries;

            public void Handle(TestMessage message, IMessageContext context)
            {
                Interlocked.Increment(ref Tries);
                throw new InvalidOperationException("This handler always fails.");
            }
        }
    }
}
