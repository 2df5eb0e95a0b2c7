/*
 * Tests that MessageBodySerializationComponent chooses its work from the pipeline's direction. On
 * Receive it calls IMessageSerializer.Deserialize and puts the result in the envelope's Body; on
 * Send it calls Serialize. The pipeline is a Rhino Mocks stub whose CurrentContext returns a
 * ServiceLocatorOnlyMessageContext with a stub serializer registered, which is how the component
 * reaches the serializer.
 */
using NUnit.Framework;
using Rhino.Mocks;
using SimpleServiceBus.Bus;
using SimpleServiceBus.Bus.MessageManagement.Serialization;
using SimpleServiceBus.Bus.Pipeline;
using SimpleServiceBus.Bus.Pipeline.PipelineComponents;
using SimpleServiceBus.Tests.Stubs;

namespace SimpleServiceBus.Tests.Bus.Pipeline.PipelineComponents
{
    [TestFixture]
    public class MessageBodySerializationComponentTestFixture
    {
        #region Receive

        [Test]
        public void Test_Componet_Deserializes_For_Receieve_Pipeline()
        {
            // Arrange
            var component = new MessageBodySerializationComponent();
            var pipeline = MockRepository.GenerateStub<IMessagePipeline>();
            var envelope = new MessageEnvelope{Body="Hello"};
            // Gives the receive path a non-null Payload; its contents do not matter because the
            // stubbed Deserialize ignores its arguments.
            envelope.Payload = new byte[]{};
            var context = new ServiceLocatorOnlyMessageContext();
            var serializer = MockRepository.GenerateStub<IMessageSerializer>();
            context.RegisterService<IMessageSerializer>(serializer);
            pipeline.Stub(action => action.CurrentContext).Return(context);
            pipeline.Stub(action => action.PipelineDirection).Return(PipelineDirection.Receive);
            // IgnoreArguments lets the null placeholder match any call, so every Deserialize call
            // returns this fixed marker string.
            serializer.Stub(action => action.Deserialize(null)).IgnoreArguments().Return("I was deserialized!");
            component.Pipeline = pipeline;

            // Act
            component.ProcessMessage(envelope);

            // Assert
            serializer.AssertWasCalled(action=>action.Deserialize(null),a=>a.IgnoreArguments());
            // Body starts as "Hello", so equality with the marker proves the component replaced
            // Body with the deserializer's result.
            Assert.AreEqual(envelope.Body,"I was deserialized!");

        }

        #endregion

        #region Send

        [Test]
        public void Test_Componet_Serialize_For_Send_Pipeline()
        {
            // Arrange
            var component = new MessageBodySerializationComponent();
            var pipeline = MockRepository.GenerateStub<IMessagePipeline>();
            // No Payload is set here, because the send path starts from Body.
            var envelope = new MessageEnvelope { Body = "Hello" };
            var context = new ServiceLocatorOnlyMessageContext();
            var serializer = MockRepository.GenerateStub<IMessageSerializer>();
            context.RegisterService<IMessageSerializer>(serializer);
            pipeline.Stub(action => action.CurrentContext).Return(context);
            // No return value is stubbed for Serialize, so this test only checks that the call was
            // made, not what ends up on the envelope.
            pipeline.Stub(action => action.PipelineDirection).Return(PipelineDirection.Send);
            component.Pipeline = pipeline;

            // Act
            component.ProcessMessage(envelope);

            // Assert
            serializer.AssertWasCalled(action => action.Serialize(envelope.Body, null), a => a.IgnoreArguments());
        }

        #endregion
    }
}
