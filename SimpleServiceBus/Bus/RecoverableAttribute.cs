namespace SimpleServiceBus.Bus
{
  using System;

  /// <summary>
  /// Messages of this type are sent recoverable: a durable transport keeps them.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
  public class RecoverableAttribute : Attribute
  {
  }
}
