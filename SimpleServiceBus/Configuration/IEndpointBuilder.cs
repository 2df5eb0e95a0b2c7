/*
 * Contract for assembling a messaging endpoint: it exposes the endpoint, its metadata, the object
 * factory and registries for message types and handlers, creates an endpoint with or without a
 * supplied object builder, and registers or looks up services. ConfigureEndpointManager sets up
 * the management client with a monitor address, report interval, grace period and status probes,
 * and IsBuilt reports build state.
 */
namespace SimpleServiceBus.Configuration
{
  using System;
  using Bus;
  using Bus.MessageManagement;
  using Bus.MessageManagement.MessageHandling;
  using Bus.Pipeline.PipelineComponents.Routing;
  using Endpoint;
  using Endpoint.Management;
  using Endpoint.Management.Monitoring;
  using Endpoint.Metadata;
  using Utilities.ObjectBuilder;

  public interface IEndpointBuilder
  {
    bool IsBuilt { get; }

    IMessagingEndpoint Endpoint { get; }

    EndpointDescription Metadata { get; }

    IObjectBuilderService Factory { get; }

    IMessageTypeContainer MessageTypes { get; }
    
    IMessageHandlerContainer MessageHandlers { get; }

    void BuildEndpoint(IMessagingEndpoint endpoint);

    IEndpointManagementClientService ConfigureEndpointManager(
      string monitorServiceAddress, 
      TimeSpan statusReportInterval, 
      TimeSpan statusReportGracePeriod,
      params IEndpointStatusProbe[] statusProbes);

    IMessagingEndpoint CreateEndpoint();

    IMessagingEndpoint CreateEndpoint(IObjectBuilder ioc);

    ServiceType GetService<ServiceType>() where ServiceType : class;

    /// <summary>
    /// The constraints require DefaultImplementation to be a class assignable to ServiceType.
    /// </summary>
    ServiceType RegisterService<ServiceType,
                                DefaultImplementation>()
      where ServiceType : class
      where DefaultImplementation : class, ServiceType;

    /// <summary>
    /// Registers an already constructed instance rather than a type.
    /// </summary>
    ServiceType RegisterService<ServiceType>(
      ServiceType serviceImplementation) where ServiceType : class;
  }
}
