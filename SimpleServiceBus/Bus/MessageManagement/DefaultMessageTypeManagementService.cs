/*
 * Keeps one optional address per registered type. A later registration of the same type overwrites
 * the earlier one. Lookup first takes the type's own non-null address, then scans every registered
 * type that the message type can be assigned to. Registering an assembly gives the same address to
 * each of its public types, interfaces included. Any other type implementing one of those
 * interfaces can then inherit that address. All reads and writes share one lock on the dictionary.
 */
namespace SimpleServiceBus.Bus.MessageManagement
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Reflection;
  using Endpoint;

  /// <summary>
  /// Keeps the endpoint's message types with their destinations. A message type without a
  /// destination of its own is sent to the destination of a registered base type or interface.
  /// </summary>
  public class DefaultMessageTypeManagementService : EndpointServiceBase, IMessageTypeManagementService
  {
    private readonly Dictionary<Type, string> _destinations = new Dictionary<Type, string>();

    public void RegisterMessageType(Type messageType)
    {
      RegisterMessageType(messageType, null);
    }

    public void RegisterMessageType(Type messageType, string destinationAddress)
    {
      lock (_destinations)
        _destinations[messageType] = destinationAddress;
    }

    public void RegisterMessageAssembly(Assembly asm)
    {
      RegisterMessageAssembly(asm, null);
    }

    public void RegisterMessageAssembly(Assembly asm, string destinationAddress)
    {
      foreach (Type messageType in asm.GetExportedTypes())
        RegisterMessageType(messageType, destinationAddress);
    }

    public Type[] GetRegisteredMessageTypes()
    {
      lock (_destinations)
        return _destinations.Keys.ToArray();
    }

    public string GetDestinationForMessage(object message)
    {
      // A null message throws NullReferenceException here.
      return GetDestinationForMessageType(message.GetType());
    }

    public string GetDestinationFor<MessageType>()
    {
      return GetDestinationForMessageType(typeof(MessageType));
    }

    public string GetDestinationForMessageType(Type messageType)
    {
      lock (_destinations)
      {
        string destination;
        // An entry with a null address counts as absent, so the search goes on to the ancestors.
        if (_destinations.TryGetValue(messageType, out destination) && destination != null)
          return destination;

        // When several registered ancestors have addresses, whichever the dictionary enumerates
        // first wins. Unregistered types with no registered ancestor give null.
        return _destinations.Where(d => d.Value != null && d.Key.IsAssignableFrom(messageType))
          .Select(d => d.Value)
          .FirstOrDefault();
      }
    }

    protected override void StartService()
    {
    }

    protected override void ShutDownService()
    {
    }
  }
}
