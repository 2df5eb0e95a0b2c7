/*
 * Handles TestMessage by writing a fixed line to the console and doing nothing else.
 */
using System;
using SimpleServiceBus.Bus.MessageManagement.MessageHandling;
using SimpleServiceBus.Bus.Pipeline;

namespace SimpleServiceBus.Tests.Stubs
{
    public class TestMessageHandler : IMessageHandler<TestMessage>
    {
        #region IMessageHandler Members

        public void Handle(TestMessage message, IMessageContext context)
        {
            Console.WriteLine("Handle me rough, baby...");
        }

        #endregion
    }
}
