/*
 * Tests that cover the pipeline component base class: its default name and enabled state, that
 * processing without a pipeline is expected to throw InvalidOperationException, and that
 * processing with a pipeline passes both the envelope and the pipeline's current context to the
 * overridden ProcessMessage. TestPipelineComponent records its last arguments in static fields,
 * which the third test reads back; those fields are shared by every instance and every test, and
 * Reset clears them.
 */
using System;
using NUnit.Framework;
using Rhino.Mocks;
using SimpleServiceBus.Bus;
using SimpleServiceBus.Bus.Pipeline;
using SimpleServiceBus.Bus.Pipeline.PipelineComponents;

namespace SimpleServiceBus.Tests.Bus.Pipeline.PipelineComponents
{


    [TestFixture]
    public class PipelineComponentBaseTestFixture
    {

        [Test]
        public void Test_Component_Gets_Default_Name_And_Is_Enabled()
        {
            var component = new TestPipelineComponent();
            Assert.That(component.Name, Is.EqualTo(component.GetType().FullName));
            Assert.IsTrue(component.Enabled);
            // A null argument is accepted here and still reports enabled.
            Assert.IsTrue(component.EnabledFor(null));
        }

        [Test]
        [ExpectedException(typeof(InvalidOperationException))]
        public void Wont_Process_Without_Pipeline()
        {
            var component = new TestPipelineComponent();
            component.ProcessMessage(new MessageEnvelope { Body = 1 });
        }

        [Test]
        public void Will_Call_Abstract_Process_Method()
        {
            var component = new TestPipelineComponent();
            IMessagePipeline pipeline = MockRepository.GenerateStub<IMessagePipeline>();
            var env = new MessageEnvelope { Body = "Hello" };
            IMessageContext context = new MessageContext(env, pipeline);

            // The stubbed CurrentContext returns this exact context, which the test then expects
            // to reach the override unchanged.
            pipeline.Stub(action => action.CurrentContext).Return(context);
            component.Pipeline = pipeline;
            component.ProcessMessage(env);

            Assert.AreSame(TestPipelineComponent.LastEnvelope, env);
            Assert.AreSame(TestPipelineComponent.LastContext, context);
        }
    }

    public class TestPipelineComponent : PipelineComponentBase
    {
        /// <summary>
        /// Static, so values survive from one test to the next unless Reset is called.
        /// </summary>
        public static MessageEnvelope LastEnvelope;
        public static IMessageContext LastContext;

        public static void Reset()
        {
            LastEnvelope = null;
            LastContext = null;
        }

        protected override void ProcessMessage(MessageEnvelope messageEnvelope, IMessageContext context)
        {
            LastEnvelope = messageEnvelope;
            LastContext = context;
        }
    }
}
