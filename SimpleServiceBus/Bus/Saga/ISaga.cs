/*
 * A saga entity that handles messages of type T.
 */
namespace SimpleServiceBus.Bus.Saga
{
  public interface ISaga<T> : ISagaEntity
  {
    void Handle(T message);
  }
}
