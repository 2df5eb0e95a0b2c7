/*
 * Checks SimpleMessageRouter's two outcomes. A direct route forwards the envelope unchanged to its
 * destinations and stops further processing. A message that matches no route is either discarded,
 * which ends processing, or passed on. The Route helper gives the router a stub pipeline whose
 * CurrentContext is a context holding only the bus. This lets each test read the abort flag back
 * afterwards.
 */
using NUnit.Framework;
using Rhino.Mocks;
using SimpleServiceBus.Bus;
using SimpleServiceBus.Bus.Pipeline;
using SimpleServiceBus.Bus.Pipeline.PipelineComponents.Routing;
using SimpleServiceBus.Tests.Stubs;

namespace SimpleServiceBus.Tests.Bus.Pipeline.PipelineComponents
{
    [TestFixture]
    public class SimpleMessageRouterTestFixture
    {
        /// <summary>
        /// Builds a fresh context per call, so the abort flag seen by one route cannot leak into
        /// the next check.
        /// </summary>
        private static ServiceLocatorOnlyMessageContext Route(SimpleMessageRouter router, MessageEnvelope envelope, IMessageBus bus)
        {
            var context = new ServiceLocatorOnlyMessageContext();
            context.RegisterService<IMessageBus>(bus);
            var pipeline = MockRepository.GenerateStub<IMessagePipeline>();
            // Any read of CurrentContext on the stub pipeline returns this context, which is where
            // the router can find the bus.
            pipeline.Stub(action => action.CurrentContext).Return(context);
            router.Pipeline = pipeline;
            router.ProcessMessage(envelope);
            return context;
        }

        [Test]
        public void Direct_Route_Forwards_Envelope_To_Its_Destinations_And_Ends_Processing()
        {
            var bus = MockRepository.GenerateStub<IMessageBus>();
            var envelope = new MessageEnvelope { Body = "Hello" };
            var router = new SimpleMessageRouter();
            router.Routes.Add(new DirectRoute { Destinations = new[] { "a", "b" } });

            var context = Route(router, envelope, bus);

            // The same envelope object is expected, with both destinations in the order the route
            // lists them.
            bus.AssertWasCalled(action => action.Forward(envelope, "a", "b"));
            Assert.IsTrue(context.AbortMessageProcessing);
        }

        [Test]
        public void Without_Route_Message_Is_Discarded_Or_Passed_On_As_Configured()
        {
            var envelope = new MessageEnvelope { Body = "Hello" };

            var context = Route(new SimpleMessageRouter { RouteNotFoundBehavior = RouteNotFoundBehavior.DiscardMessage },
                                envelope, MockRepository.GenerateStub<IMessageBus>());
            Assert.IsTrue(context.AbortMessageProcessing);

            // Without a RouteNotFoundBehavior set, the default keeps the message moving through
            // the pipeline.
            context = Route(new SimpleMessageRouter(), envelope, MockRepository.GenerateStub<IMessageBus>());
            Assert.IsFalse(context.AbortMessageProcessing);
        }
    }
}
