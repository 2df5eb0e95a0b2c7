/*
 * Writes a message object to a stream and reads one back.
 */
namespace SimpleServiceBus.Bus.MessageManagement.Serialization
{
  using System.IO;

  public interface IMessageSerializer
  {
    void Serialize(object message, Stream stream);

    object Deserialize(Stream stream);
  }
}
