/*
 * Endpoint service that keeps registered message types and looks up the destination address for a
 * message instance, a generic type argument or a Type.
 */
namespace SimpleServiceBus.Bus.MessageManagement
{
  using System;
  using Endpoint;
  using Utilities;

  public interface IMessageTypeManagementService : IEndpointService, 
                                                   IMessageTypeContainer
  {
    string GetDestinationForMessage(object message);

    string GetDestinationFor<MessageType>();

    string GetDestinationForMessageType(Type messageType);

  }

}
