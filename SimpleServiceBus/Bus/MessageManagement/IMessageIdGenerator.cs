/*
 * Contract for producing the string id given to a message.
 */
namespace SimpleServiceBus.Bus.MessageManagement
{
    public interface IMessageIdGenerator
    {
        string GenerateMessageID();
  }
}
