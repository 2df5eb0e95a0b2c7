namespace SimpleServiceBus.Bus
{
  /// <summary>
  /// The reply a callback waited for, with the state given when it was registered.
  /// </summary>
  public class CompletionResult
  {
    public object Message { get; set; }

    public object State { get; set; }
  }
}
