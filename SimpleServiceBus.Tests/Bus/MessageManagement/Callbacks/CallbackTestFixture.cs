using System;
using System.Threading;
using NUnit.Framework;
using SimpleServiceBus.Bus;
using SimpleServiceBus.Bus.MessageManagement.Callbacks;

namespace SimpleServiceBus.Tests.Bus.MessageManagement.Callbacks
{
	/// <summary>
	/// Covers the Callback lifecycle: the Registered event hands out the async result, and
	/// completing that result runs the callback passed to Register.
	/// </summary>
	[TestFixture]
	public class CallbackTestFixture
	{
		[Test]
		public void Create_Register_And_Receive_Callback()
		{
			string id = Guid.NewGuid().ToString();
			bool registered = false;
			bool cbExec = false;
			BusAsyncResult argsAr = null;
			Callback cb = new Callback(id);

			cb.Registered += delegate(object sender, BusAsyncResultEventArgs args)
			{
				Assert.That(args.MessageId, Is.EqualTo(id));
				// Keep the async result from the event, because completing it is the only way this
				// test can finish the operation.
				argsAr = args.Result;
				registered = true;
			};

			// should be null until Register is called
			Assert.IsNull(argsAr);

			IAsyncResult iar = cb.Register(
				delegate(IAsyncResult arResult) 
				{
					BusAsyncResult ar = (BusAsyncResult) arResult;
					// The state passed to Register comes back wrapped in a CompletionResult, so
					// AsyncState is cast to that type and not to the raw id.
					Assert.That(((CompletionResult) ar.AsyncState).State, Is.EqualTo(id));
					cbExec = true;
				}, id);

			// load some stuff to ensure things are working properly
			Assert.IsFalse(iar.IsCompleted);
			Assert.IsFalse(cbExec);
			Assert.IsNotNull(argsAr);

			// complete the async operation
			argsAr.Complete(0, null);

			// make sure we ended on way!
			Assert.IsTrue(iar.IsCompleted);
			Assert.IsTrue(cbExec);
			Assert.IsTrue(registered);
		}

		[Test]
		public void Callback_Waits_For_Response_When_Requested()
		{
			// Timing: the response arrives after 25 ms and the wait allows 50 ms, so the wait ends
			// with a result before the limit.
			Callback cb = new Callback("tada");

			cb.Registered += delegate(object sender, BusAsyncResultEventArgs args)
			{
				// start the asynchronous "response"
				// in this case, the response is 25 ms.
				Action<TimeSpan> a = new Action<TimeSpan>(WaitForIt);
				// The BusAsyncResult travels as the BeginInvoke state so EndWaitForIt can complete
				// it on the pool thread.
				a.BeginInvoke(TimeSpan.FromMilliseconds(25), EndWaitForIt, args.Result);
			};

			// this thread will block
			// until the operation is abandoned or completed.
			CompletionResult result = cb.WaitForResponse(TimeSpan.FromMilliseconds(50));

			Assert.IsNotNull(result.Message);
			Assert.That(result.Message, Is.EqualTo("Hello"));
		}

		[Test]
		public void Callback_Wait_For_Response_Aborts_On_Timeout()
		{
			// Timing: the response needs 50 ms against a 1 ms wait, so the wait gives up first and
			// the message stays null.
			Callback cb = new Callback("tada");

			cb.Registered += delegate(object sender, BusAsyncResultEventArgs args)
			{
				// this will take 50 ms to respond...
				Action<TimeSpan> a = new Action<TimeSpan>(WaitForIt);
				a.BeginInvoke(TimeSpan.FromMilliseconds(50), EndWaitForIt, args.Result);
			};

			// will block until timeout period has passed (1 ms)
			CompletionResult result = cb.WaitForResponse(TimeSpan.FromMilliseconds(1));

			// the wait should "time out" since the response takes longer than the timeout
			Assert.IsNull(result.Message);
		}

		private void WaitForIt(TimeSpan timeToWait)
		{
			Thread.Sleep(timeToWait);
		}

		/// <summary>
		/// Runs on a pool thread after WaitForIt's sleep and completes the waiting callback with
		/// status 0 and the body "Hello".
		/// </summary>
		private void EndWaitForIt(IAsyncResult ar)
		{
			BusAsyncResult busAsyncResult = (BusAsyncResult) ar.AsyncState;
			busAsyncResult.Complete(
				// simulate a successful execution
				0,
				// "response" is the string "Hello" - could be any object.
				"Hello");
		}
	}
}
