using System;
using NUnit.Framework;
using SimpleServiceBus.Bus;
using SimpleServiceBus.Bus.Transport;
using SimpleServiceBus.Tests.Stubs;

namespace SimpleServiceBus.Tests.Bus.Transport
{
	[TestFixture]
	public class BaseTransportTestFixture
	{
		[Test]
		public void Can_Receive_Message_And_Fire_Correct_Events()
		{
			TestTransport transport = new TestTransport();
			transport.Start(true);

			try
			{
				MessageEnvelope envelope = new MessageEnvelope
				                           	{
				                           		Body = "Hello"
				                           	};

				// The recorder is attached after Start, so only the events raised for this Receive
				// are counted.
				using (EventRecorder recorder = new EventRecorder(transport))
				{
					transport.Receive(envelope);
				
					// wait up to 1 second for the next message to stop spinning.
					// we should really have an interface that says we're "busy"
					transport.NextMessage.WaitOne(TimeSpan.FromSeconds(1), false);

					// Expected order: started, received, finished. The envelope is carried by the
					// middle event.
					Assert.That(recorder.EventCount, Is.EqualTo(3));
					Assert.That(recorder.EventHistory[0].EventName, Is.EqualTo("StartedMessageProcessing"));
					Assert.That(recorder.EventHistory[1].EventName, Is.EqualTo("MessageReceived"));
					Assert.That(recorder.EventHistory[2].EventName, Is.EqualTo("FinishedMessageProcessing"));

					Assert.That(((MessageReceivedEventArgs)recorder.EventHistory[1].Args).MessageEnvelope, Is.SameAs(envelope));
				}
			}
			finally
			{
				transport.Stop();
			}
		}

		[Test]
		public void Can_Receive_Null_Message_Gracefully()
		{
			TestTransport transport = new TestTransport();
			transport.Start(true);

			try
			{
				using (EventRecorder recorder = new EventRecorder(transport))
				{
					transport.Receive(null);

					// wait up to 1 second for the next message to stop spinning.
					// we should really have an interface that says we're "busy"
					transport.NextMessage.WaitOne(TimeSpan.FromSeconds(1), false);

					// A null envelope raises no MessageReceived, but processing still starts and
					// finishes.
					Assert.That(recorder.EventCount, Is.EqualTo(2));
					Assert.That(recorder.EventHistory[0].EventName, Is.EqualTo("StartedMessageProcessing"));
					Assert.That(recorder.EventHistory[1].EventName, Is.EqualTo("FinishedMessageProcessing"));
				}
			}
			finally
			{
				transport.Stop();
			}
		}

		[Test]
		[Ignore("This test relies too much on timing - it passes usually, but if the "+
			"thread sleeps aren't set at a high value, it doesn't always pass, and then it takes too long to run.")]
		public void Change_Number_Of_Worker_Threads_Test()
		{
			TestTransport transport = new TestTransport
			                          	{
			                          		NumberOfWorkerThreads = 3
			                          	};

			transport.Start();

			// Should have 3 worker threads
			Assert.That(transport.NumberOfWorkerThreads, Is.EqualTo(3));

			// Set to 2 and wait 50 ms - paused thread should take another 25.
			transport.ChangeNumberOfWorkerThreads(2);
			System.Threading.Thread.Sleep(50);
			Assert.That(transport.NumberOfWorkerThreads, Is.EqualTo(2));

			// Set to 1 and wait 25 ms - paused thread should take the 25 ms.
			transport.ChangeNumberOfWorkerThreads(1);
			System.Threading.Thread.Sleep(25);
			Assert.That(transport.NumberOfWorkerThreads, Is.EqualTo(1));

			// Set to 2 and wait 25 ms - new thread should spin up in 25.
			transport.ChangeNumberOfWorkerThreads(2);
			System.Threading.Thread.Sleep(25);
			Assert.That(transport.NumberOfWorkerThreads, Is.EqualTo(2));
			
			// Back to 3 - new thread should spin up in 25.
			transport.ChangeNumberOfWorkerThreads(3);
			System.Threading.Thread.Sleep(25);
			Assert.That(transport.NumberOfWorkerThreads, Is.EqualTo(3));

			transport.Stop();
			System.Threading.Thread.Sleep(25);
			Assert.That(transport.NumberOfWorkerThreads, Is.EqualTo(0));
		}

		[Test]
		public void Receive_Message_Later_Test()
		{
			TestTransport transport = new TestTransport();
			transport.Start(true);

			try
			{
				MessageEnvelope envelope = new MessageEnvelope
				{
					Body = "Hello"
				};

				using (EventRecorder recorder = new EventRecorder(transport))
				{
					transport.ReceiveMessageLater(envelope);
					// wait up to 1 second for the next message to stop spinning.
					// we should really have an interface that says we're "busy"
					transport.NextMessage.WaitOne(TimeSpan.FromSeconds(1), false);

					Assert.That(recorder.EventCount, Is.EqualTo(3));
					Assert.That(recorder.EventCountFor("MessageReceived"), Is.EqualTo(1));
					// Index 1 is assumed to be MessageReceived, the same order as the direct
					// Receive case.
					Assert.That(((MessageReceivedEventArgs)recorder.EventHistory[1].Args).MessageEnvelope, Is.SameAs(envelope));
				}
			}
			finally
			{
				transport.Stop();
			}
		}

		[Test]
		public void Start_Stop_Test()
		{
			TestTransport transport = new TestTransport();

			transport.Start();

			Assert.IsTrue(transport.IsRunning);

			transport.Stop();

			Assert.IsFalse(transport.IsRunning);
		}
	}
}
