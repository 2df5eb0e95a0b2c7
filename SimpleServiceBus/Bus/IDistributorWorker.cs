/*
 * A message bus whose sending of ready messages can be paused and then resumed.
 */
namespace SimpleServiceBus.Bus
{
  using Endpoint;
  using Utilities;

  public interface IDistributorWorker : IMessageBus
  {
    void StopSendingReadyMessages();

    void ContinueSendingReadyMessages();
  }
}
