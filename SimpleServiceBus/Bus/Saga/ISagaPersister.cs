/*
 * Disposable store that saves, updates, loads by id and completes saga entities.
 */
namespace SimpleServiceBus.Bus.Saga
{
  using System;

  public interface ISagaPersister : IDisposable
  {
    void Save(ISagaEntity saga);

    void Update(ISagaEntity saga);

    ISagaEntity Get(Guid sagaId);

    void Complete(ISagaEntity saga);
  }
}
