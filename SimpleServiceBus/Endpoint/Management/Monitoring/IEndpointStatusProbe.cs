namespace SimpleServiceBus.Endpoint.Management.Monitoring
{
  using Messages.Management.Monitoring;

  /// <summary>
  /// Takes one measurement of the endpoint for its status reports.
  /// </summary>
  public interface IEndpointStatusProbe
  {
    string Name { get; set; }

    string UnitOfMeasurement { get; set; }

    MeasurementDataType DataType { get; set; }

    EndpointMeasurement TakeMeasurement(IMessagingEndpoint endpoint);
  }
}
