/*
 * Empty marker interfaces that tests register as shared destinations for message types.
 */
namespace SimpleServiceBus.Tests.Bus.MessageManagement
{
    public interface IMessageFamily_A
    {
    }

    public interface IMessageFamily_B
    {
    }
}
