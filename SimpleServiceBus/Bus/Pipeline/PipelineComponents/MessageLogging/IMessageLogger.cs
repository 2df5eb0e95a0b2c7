/*
 * Contract for logging a message context at one of the MessageLoggingLevel settings.
 */
using SimpleServiceBus.Endpoint.Metadata;

namespace SimpleServiceBus.Bus.Pipeline.PipelineComponents.MessageLogging
{
    public interface IMessageLogger
    {
        void LogMessage(IMessageContext messageContext, MessageLoggingLevel logLevel);
    }
}
