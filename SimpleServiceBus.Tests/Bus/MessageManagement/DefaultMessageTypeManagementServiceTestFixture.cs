/*
 * Checks the order in which DefaultMessageTypeManagementService picks a destination. An address
 * registered for the type itself wins. Otherwise a registered base type or interface that has an
 * address supplies one. A type registered without an address, or never registered, yields null.
 */
using NUnit.Framework;
using SimpleServiceBus.Bus.MessageManagement;
using SimpleServiceBus.Messages.Management.Monitoring;

namespace SimpleServiceBus.Tests.Bus.MessageManagement
{
    [TestFixture]
    public class DefaultMessageTypeManagementServiceTestFixture
    {
        [Test]
        public void Destination_Comes_From_The_Type_Else_From_A_Registered_Base_Type_Or_Interface()
        {
            var service = new DefaultMessageTypeManagementService();
            service.RegisterMessageAssembly(typeof(EndpointNotification).Assembly, "monitor");
            service.RegisterMessageType(typeof(EndpointPingRequest), "pinged");
            service.RegisterMessageType(typeof(IMessageFamily_A), "family");
            service.RegisterMessageType(typeof(Message_B));

            // Registering the assembly gave every exported type in it the address "monitor", and
            // this notification comes from that assembly.
            Assert.That(service.GetDestinationFor<EndpointOnlineNotification>(), Is.EqualTo("monitor"));
            // The type-specific registration made before the lookup overrides whatever an assembly
            // registration would have given this type.
            Assert.That(service.GetDestinationForMessage(new EndpointPingRequest()), Is.EqualTo("pinged"));
            Assert.That(service.GetDestinationFor<Sub>(), Is.EqualTo("family"));
            // Registering without an address stores null, and the lookup skips null entries both
            // for the type itself and for its ancestors.
            Assert.That(service.GetDestinationFor<Message_B>(), Is.Null);
            Assert.That(service.GetDestinationFor<string>(), Is.Null);
        }
    }
}
