/*
 * Tests that the default pipeline factory, fetched from an endpoint service manager, builds
 * receive and send pipelines with the right direction and default components. The fixture setup
 * registers an object builder and the factory on a stubbed endpoint and starts the manager once
 * for all tests. Before each CreatePipelineFor call, a test stubs the endpoint's LocalServices to
 * return that manager. Afterwards it clears the current pipeline for each direction it used, so no
 * pipeline stays set for the next test.
 */
using NUnit.Framework;
using Rhino.Mocks;
using SimpleServiceBus.Bus;
using SimpleServiceBus.Bus.Pipeline;
using SimpleServiceBus.Bus.Pipeline.PipelineComponents;
using SimpleServiceBus.Endpoint;
using SimpleServiceBus.Utilities.ObjectBuilder;

namespace SimpleServiceBus.Tests.Bus.Pipeline
{
	[TestFixture]
	public class DefaultMessagePipelineFactoryTestFixture
	{
		private IMessagingEndpoint _endpoint;
		private EndpointServiceManager _services;

		/// <summary>
		/// TestFixtureSetUp runs once, so both tests share the same endpoint stub and service
		/// manager.
		/// </summary>
		[TestFixtureSetUp]
		public void SetUp()
		{
			_endpoint = MockRepository.GenerateStub<IMessagingEndpoint>();
			_services = new EndpointServiceManager(_endpoint);

			_services.RegisterService<IObjectBuilderService>(new DefaultObjectBuilderService());
			_services.RegisterService<IMessagePipelineFactory>(new DefaultMessagePipelineFactory());
			_services.Start();
		}

		[Test]
		public void Can_Create_Send_And_Receive_Pipelines()
		{
			IMessagePipelineFactory factory = _services.GetService<IMessagePipelineFactory>();
			
			// create a receive pipeline
			_endpoint.Stub(action => action.LocalServices).Return(_services);
			IMessagePipeline rcvPipeline = factory.CreatePipelineFor(new MessageEnvelope(), PipelineDirection.Receive);
			Assert.That(rcvPipeline.PipelineDirection, Is.EqualTo(PipelineDirection.Receive));

			// create a send pipeline
			_endpoint.Stub(action => action.LocalServices).Return(_services);
			IMessagePipeline sndPipeline = factory.CreatePipelineFor(new MessageEnvelope(), PipelineDirection.Send);
			Assert.That(sndPipeline.PipelineDirection, Is.EqualTo(PipelineDirection.Send));

			// cleanup
			MessagePipeline.ClearCurrentPipeline(PipelineDirection.Receive);
			MessagePipeline.ClearCurrentPipeline(PipelineDirection.Send);
		}

		[Test]
		public void Pipelines_Are_Initialized_With_Appropriate_Default_Components()
		{
			MessageEnvelope envelope = new MessageEnvelope
			{
				Body = System.Guid.NewGuid()
			};

			IMessagePipelineFactory factory = _services.GetService<IMessagePipelineFactory>();

			// create an "incoming" message pipeline
			_endpoint.Stub(action => action.LocalServices).Return(_services);
			IMessagePipeline pipeline = factory.CreatePipelineFor(envelope, PipelineDirection.Receive);

			// Order matters here: a receive pipeline runs body serialization first, then local
			// callback dispatch, then handler dispatch.
			Assert.That(pipeline.PipelineComponents.Count, Is.EqualTo(3));
			Assert.That(pipeline.PipelineComponents[0], Is.TypeOf(typeof(MessageBodySerializationComponent)));
			Assert.That(pipeline.PipelineComponents[1], Is.TypeOf(typeof(LocalCallbackDispatcherComponent)));
			Assert.That(pipeline.PipelineComponents[2], Is.TypeOf(typeof(MessageHandlerDispatcherComponent)));
			
			// cleanup
			MessagePipeline.ClearCurrentPipeline(PipelineDirection.Receive);
			// Clearing the current receive pipeline does not detach its context; it still holds
			// the very envelope instance passed in.
			Assert.That(pipeline.CurrentContext.MessageEnvelope, Is.SameAs(envelope));

			// create a sending pipeline
			_endpoint.Stub(action => action.LocalServices).Return(_services);
			pipeline = factory.CreatePipelineFor(envelope, PipelineDirection.Send);

			// The send pipeline, built from the same envelope, gets only the serialization
			// component.
			Assert.That(pipeline.PipelineComponents.Count, Is.EqualTo(1));
			Assert.That(pipeline.PipelineComponents[0], Is.TypeOf(typeof(MessageBodySerializationComponent)));

			// cleanup
			MessagePipeline.ClearCurrentPipeline(PipelineDirection.Send);
		}
	}
}
