/*
 * ConfigureEndpoint registers a TestBus as IMessageBus before BuildEndpoint. The built endpoint's
 * MessageBus is that TestBus, so tests can cast it and read what was sent.
 */
using SimpleServiceBus.Bus;
using SimpleServiceBus.Configuration;
using SimpleServiceBus.Endpoint;

namespace SimpleServiceBus.Tests.Stubs
{
    /// <summary>
    /// Endpoint whose bus is a TestBus.
    /// </summary>
    public class TestEndpoint : MessagingEndpoint
    {
        public static IEndpointBuilder ConfigureEndpoint()
        {
            var builder = new EndpointBuilder();
            builder.RegisterService<IMessageBus>(new TestBus());
            builder.BuildEndpoint(new TestEndpoint());
            return builder;
        }
    }
}
