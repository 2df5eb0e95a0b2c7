namespace SimpleServiceBus.Bus.MessageManagement.MessageHandling
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Reflection;
  using Pipeline;

  /// <summary>
  /// Resolves the IMessageHandler&lt;T&gt; types registered for the envelope's body, a new instance
  /// of each for every message, in the order they were registered.
  /// </summary>
  public class DefaultMessageHandlerResolutionService : IMessageHandlerResolutionService
  {
    private readonly List<KeyValuePair<Type, Type>> _handlerTypes = new List<KeyValuePair<Type, Type>>();

    public void RegisterMessageHandlerAssembly(Assembly asm)
    {
      foreach (Type type in asm.GetTypes())
        RegisterMessageHandler(type);
    }

    /// <summary>
    /// Registers the type for each message type it implements IMessageHandler&lt;T&gt; for; other
    /// types are passed over.
    /// </summary>
    public void RegisterMessageHandler(Type messageHandlerType)
    {
      if (!messageHandlerType.IsClass || messageHandlerType.IsAbstract || messageHandlerType.ContainsGenericParameters)
        return;

      foreach (Type handlerInterface in messageHandlerType.GetInterfaces())
      {
        if (!handlerInterface.IsGenericType || handlerInterface.GetGenericTypeDefinition() != typeof(IMessageHandler<>))
          continue;

        var entry = new KeyValuePair<Type, Type>(handlerInterface.GetGenericArguments()[0], messageHandlerType);
        lock (_handlerTypes)
          if (!_handlerTypes.Contains(entry))
            _handlerTypes.Add(entry);
      }
    }

    public IMessageHandler[] ResolveHandlersFor(MessageEnvelope messageEnvelope)
    {
      lock (_handlerTypes)
        return _handlerTypes
          .Where(h => h.Key.IsInstanceOfType(messageEnvelope.Body))
          .Select(h => (IMessageHandler)Activator.CreateInstance(
            typeof(MessageHandlerAdapter<>).MakeGenericType(h.Key), Activator.CreateInstance(h.Value)))
          .ToArray();
    }

    private class MessageHandlerAdapter<T> : IMessageHandler
    {
      private readonly IMessageHandler<T> _handler;

      public MessageHandlerAdapter(IMessageHandler<T> handler)
      {
        _handler = handler;
      }

      public void Handle(object message, IMessageContext context)
      {
        _handler.Handle((T)message, context);
      }
    }
  }
}
