/*
 * Configuration elements for endpoint setup: a generic collection of repeated child elements, an
 * element naming an assembly to load, a variant that adds a destination address, and a status
 * probe element that can instantiate and populate its probe from its attributes.
 */
namespace SimpleServiceBus.Configuration
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Configuration;
  using System.Reflection;
  using Endpoint.Management.Monitoring;
  using Messages.Management.Monitoring;

  /// <summary>
  /// A list of &lt;add /&gt; elements.
  /// </summary>
  public class ElementCollection<T> : ConfigurationElementCollection where T : ConfigurationElement, new()
  {
    public T this[int index]
    {
      get { return (T)BaseGet(index); }
    }

    protected override ConfigurationElement CreateNewElement()
    {
      return new T();
    }

    protected override object GetElementKey(ConfigurationElement element)
    {
      // Each element serves as its own key; no attribute identifies the entries.
      return element;
    }
  }

  /// <summary>
  /// An assembly given by its name.
  /// </summary>
  public class AssemblyElement : ConfigurationElement
  {
    [ConfigurationProperty("name", IsRequired = true)]
    public string Name
    {
      get { return (string)this["name"]; }
    }

    public Assembly Assembly
    {
      // Loads the assembly on every read of this property, so a name that cannot be loaded throws
      // here rather than when the configuration is read.
      get { return Assembly.Load(Name); }
    }
  }

  /// <summary>
  /// An assembly of message types, sent to DestinationAddress.
  /// </summary>
  public class MessageAssemblyElement : AssemblyElement
  {
    [ConfigurationProperty("destinationAddress")]
    public string DestinationAddress
    {
      get { return (string)this["destinationAddress"]; }
    }
  }

  /// <summary>
  /// A status probe: its type, name, unit and data type. Every other attribute sets the probe's
  /// property of that name.
  /// </summary>
  public class StatusProbeElement : ConfigurationElement
  {
    private readonly Dictionary<string, string> _probeProperties = new Dictionary<string, string>();

    [ConfigurationProperty("type", IsRequired = true)]
    public string Type
    {
      get { return (string)this["type"]; }
    }

    [ConfigurationProperty("name", IsRequired = true)]
    public string Name
    {
      get { return (string)this["name"]; }
    }

    [ConfigurationProperty("unitOfMeasurement")]
    public string UnitOfMeasurement
    {
      get { return (string)this["unitOfMeasurement"]; }
    }

    [ConfigurationProperty("dataType", DefaultValue = MeasurementDataType.Numeric)]
    public MeasurementDataType DataType
    {
      get { return (MeasurementDataType)this["dataType"]; }
    }

    public IEndpointStatusProbe CreateProbeFromConfiguration()
    {
      // System.Type must be qualified because Type here names this element's string property. The
      // string must resolve through Type.GetType to a type with a public parameterless constructor
      // that implements IEndpointStatusProbe, or this line throws.
      var probe = (IEndpointStatusProbe)Activator.CreateInstance(System.Type.GetType(Type, true));
      probe.Name = Name;
      probe.UnitOfMeasurement = UnitOfMeasurement;
      probe.DataType = DataType;

      // Extra attributes are applied after the declared ones. Each is matched to a public instance
      // property, ignoring case, and converted from string by that property type's converter; for
      // example, threshold="5" on an int property Threshold sets it to 5.
      foreach (KeyValuePair<string, string> setting in _probeProperties)
      {
        PropertyInfo property = probe.GetType().GetProperty(
          setting.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        property.SetValue(probe, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromString(setting.Value), null);
      }
      return probe;
    }

    protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
    {
      // Returning true accepts any attribute the element does not declare, so it is kept for the
      // probe instead of being rejected.
      _probeProperties[name] = value;
      return true;
    }
  }
}
