/*
 * Extends the endpoint configuration section with a required msmq child element, and registers an
 * MSMQ transport built from that element and from the section's worker-thread and retry settings.
 */
namespace SimpleServiceBus.Endpoints.Msmq.Configuration
{
  using System.Configuration;
  using Bus.Transport;
  using SimpleServiceBus.Configuration;

  /// <summary>
  /// The configuration section of an endpoint on the MSMQ transport.
  /// </summary>
  public class MsmqEndpointConfiguration : EndpointConfiguration
  {
    [ConfigurationProperty("msmq", IsRequired = true)]
    public MsmqElement Msmq
    {
      get { return (MsmqElement)this["msmq"]; }
    }

    protected override void Configure(IEndpointBuilder builder)
    {
      // Base settings are applied first. The endpoint is already built, so the transport goes
      // straight into LocalServices as the ITransport.
      base.Configure(builder);
      builder.RegisterService<ITransport>(new MsmqTransport
                                          {
                                            InputQueue = Msmq.InputQueue,
                                            IsTransactional = Msmq.IsTransactional,
                                            PurgeOnStartup = Msmq.PurgeOnStartup,
                                            NumberOfWorkerThreads = NumberOfWorkerThreads,
                                            MaxRetries = MaxRetries
                                          });
    }
  }

  /// <summary>
  /// The msmq element gives the queue to receive from, whether it is transactional, and whether to
  /// empty it at start; both flags default to false.
  /// </summary>
  public class MsmqElement : ConfigurationElement
  {
    [ConfigurationProperty("inputQueue", IsRequired = true)]
    public string InputQueue
    {
      get { return (string)this["inputQueue"]; }
    }

    [ConfigurationProperty("isTransactional", DefaultValue = false)]
    public bool IsTransactional
    {
      get { return (bool)this["isTransactional"]; }
    }

    [ConfigurationProperty("purgeOnStartup", DefaultValue = false)]
    public bool PurgeOnStartup
    {
      get { return (bool)this["purgeOnStartup"]; }
    }
  }
}
