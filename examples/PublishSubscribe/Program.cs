/*
 * Runs one publish-subscribe round trip in a single process and reports the result in the exit
 * code: 0 when the handler saw the message within 30 seconds, 1 when it did not, 2 on a wrong
 * argument count. The handler is registered before the endpoints start. The subscription has to
 * reach the publisher before the publish. A static event carries word from the handler back to
 * Main.
 */
using System;
using System.Configuration;
using System.Threading;
using SampleMessages;
using SimpleServiceBus.Bus.MessageManagement.MessageHandling;
using SimpleServiceBus.Bus.Pipeline;
using SimpleServiceBus.Bus.Subscriptions;
using SimpleServiceBus.Configuration;
using SimpleServiceBus.Endpoint;

namespace PublishSubscribe
{
    /// <summary>
    /// Two endpoints from App.config: the subscriber subscribes to TestPublicationMessage, the
    /// publisher publishes one with the text given, and the subscriber's handler prints it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: PublishSubscribe.exe <message text>");
                return 2;
            }

            IMessagingEndpoint publisher = CreateEndpoint("publisher");
            IMessagingEndpoint subscriber = CreateEndpoint("subscriber");
            subscriber.LocalServices.GetService<IMessageHandlerResolutionService>().RegisterMessageHandler(typeof(PrintingHandler));
            publisher.Start();
            subscriber.Start();

            subscriber.MessageBus.Subscribe<TestPublicationMessage>();
            var publication = new TestPublicationMessage { EventTime = DateTime.Now, Message = args[0] };
            var subscriptions = publisher.LocalServices.GetService<ISubscriptionManager>();
            // Polls the publisher's subscriber list up to 300 times at 100 ms, about 30 seconds,
            // because a publish sent before the subscription arrives has nobody to go to. After
            // the limit it publishes anyway.
            for (int i = 0; i < 300 && subscriptions.GetSubscribersForMessage(publication).Count == 0; i++)
                Thread.Sleep(100);

            publisher.MessageBus.Publish(publication);
            bool received = PrintingHandler.Received.WaitOne(TimeSpan.FromSeconds(30));

            subscriber.Stop();
            publisher.Stop();
            // The messaging provider's connection threads would keep the process alive.
            Environment.Exit(received ? 0 : 1);
            // Never reached, since Environment.Exit ends the process; it only satisfies the int
            // return type.
            return 0;
        }

        private static IMessagingEndpoint CreateEndpoint(string sectionName)
        {
            return ((EndpointConfiguration)ConfigurationManager.GetSection(sectionName)).CreateEndpoint();
        }

        public class PrintingHandler : IMessageHandler<TestPublicationMessage>
        {
            /// <summary>
            /// Static so that Main can wait on it without a handler instance; it is never reset, so
            /// it stays set after the first message.
            /// </summary>
            public static readonly ManualResetEvent Received = new ManualResetEvent(false);

            public void Handle(TestPublicationMessage message, IMessageContext context)
            {
                Console.WriteLine("{0} received: {1} (published {2:T})", context.Endpoint.Metadata.EndpointID, message.Message, message.EventTime);
                Received.Set();
            }
        }
    }
}
