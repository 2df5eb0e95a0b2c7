namespace SimpleServiceBus.Endpoint.Management
{
  /// <summary>
  /// Reports the endpoint's status to an endpoint monitor.
  /// </summary>
  public interface IEndpointManagementClientService : IEndpointService
  {
  }
}
