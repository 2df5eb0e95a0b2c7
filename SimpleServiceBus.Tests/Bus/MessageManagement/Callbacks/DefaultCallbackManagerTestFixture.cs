/*
 * Tests DefaultCallbackManager: Start and Stop toggle IsRunning, and a callback registered for a
 * message id fires only when Notify is given that id. Each test builds its own manager. The
 * delegate receives a CompletionResult as AsyncState, carrying the notified message and the state
 * passed at registration.
 */
using System;
using NUnit.Framework;
using Rhino.Mocks;
using SimpleServiceBus.Bus;
using SimpleServiceBus.Bus.MessageManagement.Callbacks;

namespace SimpleServiceBus.Tests.Bus.MessageManagement.Callbacks
{
    [TestFixture]
    public class DefaultCallbackManagerTestFixture
    {
        [Test]
        public void Can_Start_And_Stop()
        {
            var manager = new DefaultCallbackManager();

            manager.Start();

            Assert.IsTrue(manager.IsRunning);

            manager.Stop();

            Assert.IsFalse(manager.IsRunning);
        }

        [Test]
        public void Register_And_Notify()
        {
            var cbExec = false;

            var manager = new DefaultCallbackManager();

            manager.Start();

            var messageId = Guid.NewGuid().ToString();

            IAsyncResult ar;

            // Register(messageId) yields an ICallback, whose Register attaches the delegate plus a
            // state object that comes back as CompletionResult.State.
            ar = manager.Register(messageId).Register(ar2 =>
            {
                Assert.That(((CompletionResult)ar2.AsyncState).Message, Is.EqualTo("message"));
                Assert.That(((CompletionResult)ar2.AsyncState).State, Is.EqualTo("state"));

                cbExec = true;

            }, "state");

            Assert.IsFalse(cbExec);

            // Notifying an unrelated id must leave the callback unrun.
            manager.Notify(Guid.NewGuid().ToString(), "message");

            Assert.IsFalse(cbExec);

            manager.Notify(messageId, "message");

            // Checked straight after Notify, so the callback must have run before Notify returned.
            Assert.IsTrue(cbExec);
        }

        [Test]
        public void Reply_Notified_Before_Caller_Registers_Runs_Callback_On_Register()
        {
            var manager = new DefaultCallbackManager();
            var messageId = Guid.NewGuid().ToString();
            ICallback callback = manager.Register(messageId);

            // The reply arrives before any delegate is attached to the callback.
            manager.Notify(messageId, "message");

            object reply = null;
            // Attaching late should run the delegate at once with the stored reply.
            callback.Register(ar => reply = ((CompletionResult)ar.AsyncState).Message, null);

            Assert.That(reply, Is.EqualTo("message"));
        }
    }
}
