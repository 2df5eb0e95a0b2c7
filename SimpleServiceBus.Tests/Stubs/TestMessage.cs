/*
 * Declares an empty serializable class that tests can use as a message.
 */
using System;

namespace SimpleServiceBus.Tests.Stubs
{
	[Serializable]
	public class TestMessage
	{
	}
}
