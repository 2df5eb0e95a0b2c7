/*
 * Exposes a readable and replaceable Headers collection for whatever implements it.
 */
namespace SimpleServiceBus.Bus
{
  public interface IHeadersProvider
  {
    Headers Headers { get; set; }
  }
}
