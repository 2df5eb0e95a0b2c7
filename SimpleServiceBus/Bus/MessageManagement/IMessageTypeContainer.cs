/*
 * Registry of message types, added one at a time or from a whole assembly, optionally bound to a
 * destination address; GetRegisteredMessageTypes returns what has been registered.
 */
namespace SimpleServiceBus.Bus.MessageManagement
{
  using System;
  using System.Reflection;

  public interface IMessageTypeContainer
  {
    void RegisterMessageType(Type messageType);

    void RegisterMessageType(Type messageType, 
                             string destinationAddress);

    void RegisterMessageAssembly(Assembly asm);
    
    void RegisterMessageAssembly(Assembly asm, 
                                 string destinationAddress);

    Type[] GetRegisteredMessageTypes();
    
  }
}
