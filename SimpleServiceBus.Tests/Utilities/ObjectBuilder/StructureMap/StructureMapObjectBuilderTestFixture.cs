/*
 * Tests that resolve objects through DefaultObjectBuilderService backed by
 * StructureMapObjectBuilder. The first test registers DefaultObjectBuilder for IObjectBuilder
 * through StructureMap's static configuration and expects BuildObject to return that type. The
 * second test asks BuildService for IMessageBus, naming TestBus as the concrete type, and expects
 * a TestBus back.
 */
using NUnit.Framework;
using SimpleServiceBus.StructureMap;
using SimpleServiceBus.Utilities.ObjectBuilder;
using StructureMap;
using IObjectBuilder=SimpleServiceBus.Utilities.ObjectBuilder.IObjectBuilder;

namespace SimpleServiceBus.Tests.Utilities.ObjectBuilder.StructureMap
{
    [TestFixture]
    public class StructureMapObjectBuilderTestFixture
    {

        [Test]
        public void ShouldProvideConfiguredTypeWhenRequested()
        {
            StructureMapObjectBuilder structureMapObjectBuilder = new StructureMapObjectBuilder();
            DefaultObjectBuilderService defaultObjectBuilderService = new DefaultObjectBuilderService(structureMapObjectBuilder);
            // Registered only after the service is built, so the test relies on the lookup
            // happening when BuildObject is called; the static configuration is shared state.
            StructureMapConfiguration.ForRequestedType<IObjectBuilder>().TheDefaultIsConcreteType<DefaultObjectBuilder>();

            //When we request the builder, we should get it.
            IObjectBuilder returnedObjectBuilder = defaultObjectBuilderService.BuildObject<IObjectBuilder>();
            
            Assert.IsNotNull(returnedObjectBuilder);
            Assert.That(returnedObjectBuilder, Is.InstanceOfType(typeof (DefaultObjectBuilder)));
        }

        [Test]
        public void ShouldProvideDefaultInstanceWhenRequestedTypeIsNotRegistered()
        {
            StructureMapObjectBuilder structureMapObjectBuilder = new StructureMapObjectBuilder();
            DefaultObjectBuilderService defaultObjectBuilderService = new DefaultObjectBuilderService(structureMapObjectBuilder);

            //When we request the bus, we should get the default implementation.
            SimpleServiceBus.Bus.IMessageBus returnedMessageBus = defaultObjectBuilderService.BuildService <SimpleServiceBus.Bus.IMessageBus, Stubs.TestBus>();

            // No IMessageBus registration is made in this test, and the result must be the TestBus
            // passed as the second type argument.
            Assert.IsNotNull(returnedMessageBus);
            Assert.That(returnedMessageBus, Is.InstanceOfType(typeof(Stubs.TestBus)));

            
        }
    }
}
