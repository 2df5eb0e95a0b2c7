/*
 * Produces message ids as the string form of a freshly generated Guid, giving a new id on each
 * call.
 */
namespace SimpleServiceBus.Bus.MessageManagement
{
    using System;

    public class DefaultMessageIdGenerator : IMessageIdGenerator
    {
        public string GenerateMessageID()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
