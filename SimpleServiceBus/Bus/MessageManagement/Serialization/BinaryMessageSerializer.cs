/*
 * Each call uses a new BinaryFormatter, so calls share no state. The object graph must be
 * [Serializable], or Serialize throws SerializationException. Deserialize reads from the stream's
 * current position, so callers rewind first.
 */
namespace SimpleServiceBus.Bus.MessageManagement.Serialization
{
  using System.IO;
  using System.Runtime.Serialization.Formatters.Binary;

  /// <summary>
  /// Serializes [Serializable] messages with the BinaryFormatter.
  /// </summary>
  public class BinaryMessageSerializer : IMessageSerializer
  {
    public void Serialize(object message, Stream stream)
    {
      new BinaryFormatter().Serialize(stream, message);
    }

    public object Deserialize(Stream stream)
    {
      return new BinaryFormatter().Deserialize(stream);
    }
  }
}
