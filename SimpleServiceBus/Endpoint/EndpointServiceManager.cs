/*
 * Binds local services to one endpoint: each registered IEndpointService is given the endpoint,
 * and each service is also registered as a singleton in the object builder when one is already
 * present. Starting runs the base start for every service except transports, then starts the
 * ITransport last.
 */
using System;
using SimpleServiceBus.Utilities.ServiceManager;
using SimpleServiceBus.Bus.Transport;
using SimpleServiceBus.Utilities;
using SimpleServiceBus.Utilities.ObjectBuilder;

namespace SimpleServiceBus.Endpoint {
  public class EndpointServiceManager : LocalServiceManager {
    public EndpointServiceManager(IMessagingEndpoint endpoint) {
      if (endpoint == null)
        throw new ArgumentNullException("endpoint");

      Endpoint = endpoint;
    }

    public IMessagingEndpoint Endpoint { get; private set; }

    public override void RegisterService<T>(T serviceImplementation) {
      if (serviceImplementation != null) {
        if (typeof(IEndpointService).IsAssignableFrom(serviceImplementation.GetType()))
          ((IEndpointService)serviceImplementation).Endpoint = Endpoint;
      }

      // Only services registered after the IObjectBuilderService reach the object builder.
      if (HasService<IObjectBuilderService>())
        GetService<IObjectBuilderService>().RegisterSingleton(serviceImplementation);

      base.RegisterService(serviceImplementation);
    }

    protected override void StartService() {
      base.StartService();

      StartTransportService();
    }

    protected override void StartLocalService(object service) {
      if (typeof(ITransport).IsAssignableFrom(service.GetType()) == false) {
        base.StartLocalService(service);
      }
    }

    protected virtual void StartTransportService() {
      ITransport transport = GetService<ITransport>();
      // If GetService yields null, no transport is started.
      if (transport != null)
        transport.Start();
    }
  }
}
