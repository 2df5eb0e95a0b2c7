/*
 * Adds to filter registration a check of whether an envelope matches, per pipeline direction.
 */
namespace SimpleServiceBus.Bus.Pipeline.PipelineComponents.MessageFiltering
{
    public interface IMessageFilterService : IMessageFilterContainer
    {
        bool Matches(MessageEnvelope message, PipelineDirection pipelineDirection);
    }
}
