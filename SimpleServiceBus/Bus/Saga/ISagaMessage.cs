/*
 * A message that names the saga it belongs to by id.
 */
namespace SimpleServiceBus.Bus.Saga
{
  using System;

  public interface ISagaMessage
  {
    Guid SagaId { get; set; }
  }
}
