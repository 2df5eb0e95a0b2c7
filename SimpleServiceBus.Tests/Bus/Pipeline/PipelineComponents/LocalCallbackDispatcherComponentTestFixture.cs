/*
 * Checks that the local callback dispatcher, on processing an envelope, hands the envelope's
 * correlation ID and body to the callback manager registered in the pipeline's current context.
 */
using NUnit.Framework;
using Rhino.Mocks;
using SimpleServiceBus.Bus;
using SimpleServiceBus.Bus.MessageManagement.Callbacks;
using SimpleServiceBus.Bus.Pipeline;
using SimpleServiceBus.Bus.Pipeline.PipelineComponents;
using SimpleServiceBus.Messages;
using SimpleServiceBus.Tests.Stubs;

namespace SimpleServiceBus.Tests.Bus.Pipeline.PipelineComponents
{
    [TestFixture]
    public class LocalCallbackDispatcherComponentTestFixture
    {
        #region Receive

        [Test]
        public void Will_Call_Callback_Manager_On_Process()
        {
            // Arrange
            var component = new LocalCallbackDispatcherComponent();
            var pipeline = MockRepository.GenerateStub<IMessagePipeline>();
            // The final assertion expects Notify to receive exactly these values: correlation ID
            // "123" and body "Hello".
            var envelope = new MessageEnvelope { Body = "Hello", CorrelationID = "123" };
            var context = new ServiceLocatorOnlyMessageContext();
            // A generated stub still records its calls, so AssertWasCalled can check Notify
            // afterwards without any recorded expectations.
            var callbackManager = MockRepository.GenerateStub<ICorrelatedCallbackManager>();
            context.RegisterService<ICorrelatedCallbackManager>(callbackManager);
            // The component reads the callback manager from the pipeline's current context, so the
            // stub must hand back the context that holds the registered manager.
            pipeline.Stub(action => action.CurrentContext).Return(context);
            // The pipeline must be assigned before ProcessMessage, since the stubbed context is
            // reached only through it.
            component.Pipeline = pipeline;

            // Act
            component.ProcessMessage(envelope);

            // Assert
            callbackManager.AssertWasCalled(action => action.Notify(envelope.CorrelationID, envelope.Body));
        }

        #endregion
    }
}
