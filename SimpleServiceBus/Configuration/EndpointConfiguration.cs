/*
 * Reads an endpoint's settings from an application configuration section and applies them to a
 * freshly built endpoint. CreateEndpoint builds the endpoint with its default services first and
 * only then calls Configure. As a result, every service that Configure or an override registers
 * goes straight into the endpoint's LocalServices. Overrides such as the MSMQ one add
 * transport-specific services after calling the base.
 */
namespace SimpleServiceBus.Configuration
{
  using System;
  using System.Configuration;
  using System.Linq;
  using Bus;
  using Endpoint;

  /// <summary>
  /// The configuration section of an endpoint; CreateEndpoint builds the endpoint it describes.
  /// </summary>
  public class EndpointConfiguration : ConfigurationSection
  {
    [ConfigurationProperty("endpointID")]
    public string EndpointID
    {
      get { return (string)this["endpointID"]; }
    }

    [ConfigurationProperty("name")]
    public string Name
    {
      get { return (string)this["name"]; }
    }

    [ConfigurationProperty("description")]
    public string Description
    {
      get { return (string)this["description"]; }
    }

    [ConfigurationProperty("returnAddress")]
    public string ReturnAddress
    {
      get { return (string)this["returnAddress"]; }
    }

    [ConfigurationProperty("poisonMessageAddress")]
    public string PoisonMessageAddress
    {
      get { return (string)this["poisonMessageAddress"]; }
    }

    [ConfigurationProperty("distributorAddress")]
    public string DistributorAddress
    {
      get { return (string)this["distributorAddress"]; }
    }

    [ConfigurationProperty("supportEmailAddress")]
    public string SupportEmailAddress
    {
      get { return (string)this["supportEmailAddress"]; }
    }

    [ConfigurationProperty("supportTelephoneNumber")]
    public string SupportTelephoneNumber
    {
      get { return (string)this["supportTelephoneNumber"]; }
    }

    [ConfigurationProperty("endpointLatitude")]
    public double EndpointLatitude
    {
      get { return (double)this["endpointLatitude"]; }
    }

    [ConfigurationProperty("endpointLongitude")]
    public double EndpointLongitude
    {
      get { return (double)this["endpointLongitude"]; }
    }

    /// <summary>
    /// MsmqEndpointConfiguration passes this value to its transport, together with MaxRetries.
    /// </summary>
    [ConfigurationProperty("numberOfWorkerThreads", DefaultValue = 1)]
    public int NumberOfWorkerThreads
    {
      get { return (int)this["numberOfWorkerThreads"]; }
    }

    /// <summary>
    /// With the default of 1, the MSMQ transport sends a message to its error address after the
    /// first failed handling.
    /// </summary>
    [ConfigurationProperty("maxRetries", DefaultValue = 1)]
    public int MaxRetries
    {
      get { return (int)this["maxRetries"]; }
    }

    [ConfigurationProperty("monitorServiceAddress")]
    public string MonitorServiceAddress
    {
      get { return (string)this["monitorServiceAddress"]; }
    }

    /// <summary>
    /// The configuration system converts the string default to a TimeSpan of five minutes. With the
    /// one-minute grace default, each status report stays valid for six minutes.
    /// </summary>
    [ConfigurationProperty("statusReportInterval", DefaultValue = "00:05:00")]
    public TimeSpan StatusReportInterval
    {
      get { return (TimeSpan)this["statusReportInterval"]; }
    }

    [ConfigurationProperty("statusReportGracePeriod", DefaultValue = "00:01:00")]
    public TimeSpan StatusReportGracePeriod
    {
      get { return (TimeSpan)this["statusReportGracePeriod"]; }
    }

    [ConfigurationProperty("messageHandlerAssemblies")]
    public ElementCollection<AssemblyElement> MessageHandlerAssemblies
    {
      get { return (ElementCollection<AssemblyElement>)this["messageHandlerAssemblies"]; }
    }

    [ConfigurationProperty("messageAssemblies")]
    public ElementCollection<MessageAssemblyElement> MessageAssemblies
    {
      get { return (ElementCollection<MessageAssemblyElement>)this["messageAssemblies"]; }
    }

    [ConfigurationProperty("statusProbes")]
    public ElementCollection<StatusProbeElement> StatusProbes
    {
      get { return (ElementCollection<StatusProbeElement>)this["statusProbes"]; }
    }

    public IMessagingEndpoint CreateEndpoint()
    {
      var builder = new EndpointBuilder();
      // The builder is built before Configure runs, so IsBuilt is true throughout Configure.
      builder.CreateEndpoint();
      Configure(builder);
      return builder.Endpoint;
    }

    /// <summary>
    /// Sets the endpoint's metadata, handler and message assemblies, with a distributor address its
    /// bus's distributor addresses and, with a monitor address, its status reporting.
    /// </summary>
    protected virtual void Configure(IEndpointBuilder builder)
    {
      builder.Metadata.EndpointID = EndpointID;
      builder.Metadata.ReturnAddress = ReturnAddress;
      builder.Metadata.PoisonMessageAddress = PoisonMessageAddress;

      // An empty or missing address leaves the bus's distributor addresses untouched.
      if (!String.IsNullOrEmpty(DistributorAddress))
      {
        // The cast throws InvalidCastException unless the registered IMessageBus is a MessageBus.
        var bus = (MessageBus)builder.Endpoint.MessageBus;
        bus.DistributorControlAddress = DistributorAddress;
        // The same address serves as both the control address and the data address.
        bus.DistributorDataAddress = DistributorAddress;
      }

      foreach (AssemblyElement handlerAssembly in MessageHandlerAssemblies)
        builder.MessageHandlers.RegisterMessageHandlerAssembly(handlerAssembly.Assembly);

      foreach (MessageAssemblyElement messageAssembly in MessageAssemblies)
        builder.MessageTypes.RegisterMessageAssembly(messageAssembly.Assembly, messageAssembly.DestinationAddress);

      // Probes are created only when a monitor address is set. Each StatusProbeElement
      // instantiates its probe here, so a bad probe type makes endpoint creation fail.
      if (!String.IsNullOrEmpty(MonitorServiceAddress))
        builder.ConfigureEndpointManager(MonitorServiceAddress, StatusReportInterval, StatusReportGracePeriod,
                                         StatusProbes.Cast<StatusProbeElement>()
                                           .Select(p => p.CreateProbeFromConfiguration()).ToArray());
    }
  }
}
