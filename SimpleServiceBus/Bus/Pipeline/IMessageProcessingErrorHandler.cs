/*
 * Contract for handling an exception raised while processing a message; the ref parameter lets the
 * handler replace the exception, and the result is a bool.
 */
using SimpleServiceBus.Bus.MessageManagement;

namespace SimpleServiceBus.Bus.Pipeline
{
    public interface IMessageProcessingErrorHandler
    {
        bool HandleMessageProcessingError(ref MessageProcessingException exception, MessageEnvelope message, IMessageBus messageBus);
    }
}
