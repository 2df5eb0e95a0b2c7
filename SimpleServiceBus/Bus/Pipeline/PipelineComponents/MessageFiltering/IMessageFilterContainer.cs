/*
 * Contract for registering a predicate that filters messages of one type in one pipeline
 * direction.
 */
using System;
using SimpleServiceBus.Bus.MessageManagement;

namespace SimpleServiceBus.Bus.Pipeline.PipelineComponents.MessageFiltering
{
    public interface IMessageFilterContainer
    {
        void RegisterMessageFilter(Type messageType, IMessagePredicate predicate, PipelineDirection pipelineDirection);
    }
}
