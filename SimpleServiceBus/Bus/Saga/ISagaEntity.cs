/*
 * Identity, completion flag and timeout callback shared by every saga.
 */
namespace SimpleServiceBus.Bus.Saga
{
  using System;

  public interface ISagaEntity
  {
    Guid Id { get; set; }

    bool Completed { get; }

    void Timeout(object state);
  }
}
