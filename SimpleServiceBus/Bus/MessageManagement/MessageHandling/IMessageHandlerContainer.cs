/*
 * Registry of handler types, added individually or by scanning an assembly.
 */
namespace SimpleServiceBus.Bus.MessageManagement.MessageHandling
{
  using System;
  using System.Reflection;

  public interface IMessageHandlerContainer
  {
    void RegisterMessageHandlerAssembly(Assembly asm);

    void RegisterMessageHandler(Type messageHandlerType);

  }
}
