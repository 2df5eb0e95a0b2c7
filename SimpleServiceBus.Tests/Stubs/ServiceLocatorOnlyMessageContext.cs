/*
 * An IMessageContext that answers GetLocalService only from its own LocalServiceManager, filled
 * through RegisterService. Its endpoint, pipeline, envelope and abort flag are plain settable
 * properties with no behaviour. Tests can therefore hand a component a context without building an
 * endpoint, and read back what the component set on it.
 */
using System.Collections.Generic;
using SimpleServiceBus.Bus;
using SimpleServiceBus.Bus.Pipeline;
using SimpleServiceBus.Endpoint;
using SimpleServiceBus.Utilities.ServiceManager;

namespace SimpleServiceBus.Tests.Stubs
{
    /// <summary>
    /// Message context that only serves the local services registered on it.
    /// </summary>
    public class ServiceLocatorOnlyMessageContext : IMessageContext
    {
        private readonly LocalServiceManager _services = new LocalServiceManager();
        private readonly Dictionary<string, object> _messageState = new Dictionary<string, object>();

        public IMessagingEndpoint Endpoint { get; set; }
        public IMessagePipeline MessagePipeline { get; set; }
        public MessageEnvelope MessageEnvelope { get; set; }
        public bool AbortMessageProcessing { get; set; }

        public IDictionary<string, object> MessageState
        {
            get { return _messageState; }
        }

        public void RegisterService<T>(T service)
        {
            // Registers under T, which is how GetLocalService<T> finds it later.
            _services.RegisterService(service);
        }

        public T GetLocalService<T>()
        {
            // Looks only in this context's own services, never in Endpoint's, even when Endpoint
            // is set.
            return _services.GetService<T>();
        }
    }
}
