/*
 * A serializable message marked Recoverable and limited by TimeToBeReceived, paired with one
 * carrying neither attribute.
 */
using System;
using SimpleServiceBus.Bus;

namespace SimpleServiceBus.Tests.Stubs
{
    [Serializable]
    [Recoverable]
    [TimeToBeReceived("00:00:05")]
    public class TestBusMessage
    {
    }

    [Serializable]
    public class TestBusMessageWithoutAttributes
    {
    }
}
