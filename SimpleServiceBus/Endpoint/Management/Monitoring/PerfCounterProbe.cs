namespace SimpleServiceBus.Endpoint.Management.Monitoring
{
  using System.Diagnostics;
  using Messages.Management.Monitoring;

  /// <summary>
  /// Measures a performance counter, given by its Category, Counter and Instance. The counter is
  /// kept across measurements, since a rate counter's first value is always 0.
  /// </summary>
  public class PerfCounterProbe : IEndpointStatusProbe
  {
    private PerformanceCounter _counter;

    public string Name { get; set; }

    public string UnitOfMeasurement { get; set; }

    public MeasurementDataType DataType { get; set; }

    public string Category { get; set; }

    public string Counter { get; set; }

    public string Instance { get; set; }

    public EndpointMeasurement TakeMeasurement(IMessagingEndpoint endpoint)
    {
      if (_counter == null)
        _counter = new PerformanceCounter(Category, Counter, Instance, true);
      return new EndpointMeasurement
             {
               Name = Name,
               UnitOfMeasurement = UnitOfMeasurement,
               DataType = DataType,
               CanAggregate = true,
               Value = _counter.NextValue().ToString()
             };
    }
  }
}
