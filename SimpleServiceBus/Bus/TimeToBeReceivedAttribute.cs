namespace SimpleServiceBus.Bus
{
  using System;

  /// <summary>
  /// Messages of this type are discarded when not received within the time span given, such as
  /// "00:00:05".
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
  public class TimeToBeReceivedAttribute : Attribute
  {
    public TimeToBeReceivedAttribute(string timeToBeReceived)
    {
      TimeToBeReceived = TimeSpan.Parse(timeToBeReceived);
    }

    public TimeSpan TimeToBeReceived { get; private set; }
  }
}
