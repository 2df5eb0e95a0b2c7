/*
 * Assembles a MessagingEndpoint and its service set. Until an endpoint exists, RegisterService
 * hands an implementation to the object builder Factory as a singleton; after that it goes
 * straight into the endpoint's LocalServices. BuildEndpoint sets the endpoint first, so every
 * default it registers lands in LocalServices. The accessors for metadata, message types, handlers
 * and services all read through Endpoint, so they need a built endpoint.
 */
namespace SimpleServiceBus.Configuration
{
  using System;
  using Bus;
  using Bus.MessageManagement;
  using Bus.MessageManagement.Callbacks;
  using Bus.MessageManagement.MessageHandling;
  using Bus.MessageManagement.Serialization;
  using Bus.Pipeline;
  using Bus.Subscriptions;
  using Endpoint;
  using Endpoint.Management;
  using Endpoint.Management.Monitoring;
  using Endpoint.Metadata;
  using Utilities.ObjectBuilder;

  /// <summary>
  /// Builds an endpoint with its default services; a service registered before the build takes the
  /// place of the default one. After the build, registered services go to the endpoint.
  /// </summary>
  public class EndpointBuilder : IEndpointBuilder
  {
    public EndpointBuilder()
    {
      Factory = new DefaultObjectBuilderService();
    }

    public bool IsBuilt
    {
      get { return Endpoint != null; }
    }

    public IMessagingEndpoint Endpoint { get; private set; }

    public EndpointDescription Metadata
    {
      // Throws NullReferenceException before a build, since Endpoint is still null.
      get { return Endpoint.Metadata; }
    }

    public IObjectBuilderService Factory { get; private set; }

    public IMessageTypeContainer MessageTypes
    {
      get { return GetService<IMessageTypeManagementService>(); }
    }

    public IMessageHandlerContainer MessageHandlers
    {
      get { return GetService<IMessageHandlerResolutionService>(); }
    }

    public void BuildEndpoint(IMessagingEndpoint endpoint)
    {
      // This must come first: it makes IsBuilt true, which sends each RegisterService call below
      // to the endpoint's LocalServices instead of to Factory.
      Endpoint = endpoint;
      RegisterService(Factory);
      RegisterService<IMessageIdGenerator, DefaultMessageIdGenerator>();
      RegisterService<IMessageSerializer, BinaryMessageSerializer>();
      RegisterService<IMessagePipelineFactory, DefaultMessagePipelineFactory>();
      RegisterService<ICorrelatedCallbackManager, DefaultCallbackManager>();
      RegisterService<IMessageTypeManagementService, DefaultMessageTypeManagementService>();
      RegisterService<IMessageHandlerResolutionService, DefaultMessageHandlerResolutionService>();
      RegisterService<IMessageDispatcher, DefaultMessageDispatcher>();
      RegisterService<ISubscriptionManager, DefaultSubscriptionManager>();
      RegisterService<IMessageBus, MessageBus>();
    }

    public IEndpointManagementClientService ConfigureEndpointManager(string monitorServiceAddress,
                                                                     TimeSpan statusReportInterval,
                                                                     TimeSpan statusReportGracePeriod,
                                                                     params IEndpointStatusProbe[] statusProbes)
    {
      // The management client is created with the given settings and registered like any other
      // instance, so after a build it joins LocalServices.
      return RegisterService<IEndpointManagementClientService>(
        new EndpointManagementClientService(monitorServiceAddress, statusReportInterval, statusReportGracePeriod, statusProbes));
    }

    public IMessagingEndpoint CreateEndpoint()
    {
      BuildEndpoint(new MessagingEndpoint());
      return Endpoint;
    }

    public IMessagingEndpoint CreateEndpoint(IObjectBuilder ioc)
    {
      // Factory is replaced before the build, so the defaults are built by a factory over the
      // given ioc.
      Factory = new DefaultObjectBuilderService(ioc);
      return CreateEndpoint();
    }

    public ServiceType GetService<ServiceType>() where ServiceType : class
    {
      return Endpoint.LocalServices.GetService<ServiceType>();
    }

    public ServiceType RegisterService<ServiceType, DefaultImplementation>()
      where ServiceType : class
      where DefaultImplementation : class, ServiceType
    {
      // Asks Factory for the service, with DefaultImplementation as the type to build, then
      // registers the result the same way as an explicit instance.
      return RegisterService(Factory.BuildService<ServiceType, DefaultImplementation>());
    }

    public ServiceType RegisterService<ServiceType>(ServiceType serviceImplementation) where ServiceType : class
    {
      // Before a build, Factory keeps the instance as a singleton; after a build, the instance is
      // added to the endpoint's LocalServices. The same instance is returned either way.
      if (IsBuilt)
        Endpoint.LocalServices.RegisterService(serviceImplementation);
      else
        Factory.RegisterSingleton(serviceImplementation);
      return serviceImplementation;
    }
  }
}
