namespace SimpleServiceBus.Endpoint.Metadata
{
  using System;

  /// <summary>
  /// Who an endpoint is and where it is reached.
  /// </summary>
  [Serializable]
  public class EndpointDescription
  {
    public string EndpointID { get; set; }

    /// <summary>
    /// The address replies to this endpoint's messages are sent to.
    /// </summary>
    public string ReturnAddress { get; set; }

    /// <summary>
    /// Where the transport moves a message whose handling keeps failing.
    /// </summary>
    public string PoisonMessageAddress { get; set; }
  }
}
