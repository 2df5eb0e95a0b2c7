namespace SimpleServiceBus.Endpoint.Management.Monitoring
{
  using System.Diagnostics;
  using Messages.Management.Monitoring;

  /// <summary>
  /// Measures a performance counter, given by its Category, Counter and Instance.
  /// </summary>
  public class PerfCounterProbe : IEndpointStatusProbe
  {
    public string Name { get; set; }

    public string UnitOfMeasurement { get; set; }

    public MeasurementDataType DataType { get; set; }

    public string Category { get; set; }

    public string Counter { get; set; }

    public string Instance { get; set; }

    public EndpointMeasurement TakeMeasurement(IMessagingEndpoint endpoint)
    {
      using (var counter = new PerformanceCounter(Category, Counter, Instance, true))
        return new EndpointMeasurement
               {
                 Name = Name,
                 UnitOfMeasurement = UnitOfMeasurement,
                 DataType = DataType,
                 CanAggregate = true,
                 Value = counter.NextValue().ToString()
               };
    }
  }
}
