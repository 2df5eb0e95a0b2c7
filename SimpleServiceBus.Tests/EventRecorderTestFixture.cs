/*
 * Tests EventRecorder, which subscribes to the events of the object it is built around and logs
 * each raise in EventHistory with its arguments. It also answers GetInvocationsFor by event name
 * and unsubscribes when disposed. TestEventSource uses explicit add/remove accessors and
 * Is...Handled flags so the tests can see whether handlers are attached. DelegateEventSource uses
 * Action delegates that carry no EventArgs. A recorder can itself be recorded, because it raises
 * EventRecorded for each entry it logs.
 */
using System;
using NUnit.Framework;
using Is=NUnit.Framework.Is;

namespace SimpleServiceBus.Tests
{
    [TestFixture]
    public class EventRecorderTestFixture
    {
        #region Basic

        [Test]
        public void Recorder_Will_Bind_To_Events_Then_Unbind_From_Events_When_Disposed()
        {
            // Arrange
            var eventSource = new TestEventSource();

            // Assert
            Assert.IsFalse(eventSource.IsSimpleEventHandled);
            // Before any recorder exists, neither backing delegate has a handler.
            Assert.IsFalse(eventSource.IsEventWithCustomArgsHandled);
            
            // Act
            using(new EventRecorder(eventSource))
            {
                // The recorder's constructor has attached a handler to each event of the source.
                Assert.IsTrue(eventSource.IsSimpleEventHandled);
                Assert.IsTrue(eventSource.IsEventWithCustomArgsHandled);               
            }

            // Assert
            Assert.IsFalse(eventSource.IsSimpleEventHandled);
            // Dispose at the end of the using block removed the handlers; each flag reads false
            // again only because the last -= leaves the backing field null.
            Assert.IsFalse(eventSource.IsEventWithCustomArgsHandled);
        }

        #endregion

        #region Aggregation

        [Test]
        public void Recorder_Will_Fire_Aggregation_Event()
        {
            // Arrange
            var eventSource = new TestEventSource();

            // Act
            using (var recorder = new EventRecorder(eventSource))
            {
                // The inner recorder watches the outer recorder's EventRecorded event, so each of
                // the five raises below adds one entry to each recorder.
                using (var aggregateRecorder = new EventRecorder(recorder))
                {
                    eventSource.FireSimpleEvent();
                    eventSource.FireSimpleEvent();
                    eventSource.FireEventWithCustomArgs("MyTestText");
                    eventSource.FireSimpleEvent();
                    eventSource.FireEventWithCustomArgs("NewTestText");

                    // Assert
                    Assert.That(aggregateRecorder.EventHistory.Length, Is.EqualTo(recorder.EventHistory.Length));
                    // Every entry in the aggregate recorder comes from EventRecorded, so its
                    // EventRecorded count equals the outer history's length.
                    Assert.That(aggregateRecorder.GetInvocationsFor("EventRecorded").Length,Is.EqualTo(recorder.EventHistory.Length));                   
                }            
            }
        }

        #endregion

        #region History

        [Test]
        public void Recorder_Will_Record_Events()
        {
            // Arrange
            var eventSource = new TestEventSource();

            // Act
            using(var recorder = new EventRecorder(eventSource))
            {
                eventSource.FireSimpleEvent();
                eventSource.FireSimpleEvent();
                eventSource.FireEventWithCustomArgs("MyTestText");
                eventSource.FireSimpleEvent();
                eventSource.FireEventWithCustomArgs("NewTestText");

                // Assert
                Assert.That(recorder.EventHistory.Length, Is.EqualTo(5));
                // History follows firing order: entries 0, 1 and 3 are SimpleEvent, while 2
                // ("MyTestText") and 4 ("NewTestText") carry TestEventArgs.
                Assert.That(((TestEventArgs)recorder.EventHistory[2].Args).LoveMe, Is.EqualTo("MyTestText"));
                Assert.That(((TestEventArgs)recorder.EventHistory[4].Args).LoveMe, Is.EqualTo("NewTestText"));
                // Three simple raises plus two custom ones make up the five entries checked above.
                Assert.That(recorder.GetInvocationsFor("SimpleEvent").Length, Is.EqualTo(3));
                Assert.That(recorder.GetInvocationsFor("EventWithCustomargs").Length, Is.EqualTo(2));
            }
        }

        [Test]
        public void Recorder_Will_Record_Events_Without_EventArgs_With_No_Args()
        {
            // Both events use Action delegates, so there is no EventArgs parameter for the
            // recorder to store.
            var eventSource = new DelegateEventSource();

            using (var recorder = new EventRecorder(eventSource))
            {
                eventSource.FireEvents("MyTestText");

                // FireEvents raises each event once, which gives two entries; the test expects
                // Args to be null because neither delegate passes EventArgs.
                Assert.That(recorder.EventHistory.Length, Is.EqualTo(2));
                Assert.That(recorder.EventHistory[0].Args, Is.Null);
                Assert.That(recorder.EventHistory[1].Args, Is.Null);
            }
        }

        #endregion
    }

    #region Source

    public class TestEventSource
    {
        /// <summary>
        /// Backing delegate for SimpleEvent; it is null exactly when no handler is attached, which
        /// is what IsSimpleEventHandled reports.
        /// </summary>
        private EventHandler simpleEvent;
        public bool IsSimpleEventHandled
        {
            get { return this.simpleEvent != null; }
        }
        /// <summary>
        /// Custom accessors send subscriptions through the field above so that the flag can observe
        /// them.
        /// </summary>
        public event EventHandler SimpleEvent
        {
            add { this.simpleEvent += value; }
            remove { this.simpleEvent -= value; }
        }

        public void FireSimpleEvent()
        {
            // The null check lets FireSimpleEvent be called with no subscribers without throwing.
            if (this.simpleEvent != null)
                this.simpleEvent(this, new EventArgs());                
        }

        /// <summary>
        /// Backing delegate for EventWithCustomArgs, playing the same role as simpleEvent for
        /// IsEventWithCustomArgsHandled.
        /// </summary>
        private EventHandler<TestEventArgs> eventWithCustomargs;
        public bool IsEventWithCustomArgsHandled
        {
            get { return this.eventWithCustomargs != null; }
        }
        public event EventHandler<TestEventArgs> EventWithCustomArgs
        {
            add { this.eventWithCustomargs += value; }
            remove { this.eventWithCustomargs -= value; }
        }

        public void FireEventWithCustomArgs(string testText)
        {
            // Each raise carries the given text in a new TestEventArgs, which the history tests
            // read back through LoveMe.
            if (this.eventWithCustomargs != null)
                this.eventWithCustomargs(this, new TestEventArgs{LoveMe=testText});
        }
    }

    public class DelegateEventSource
    {
        public event Action<string> OneArgument;
        public event Action<object, string> TextSecondArgument;

        /// <summary>
        /// Raises OneArgument with the text, then TextSecondArgument with this source as the first
        /// argument; the test calls it only while a recorder is subscribed to both.
        /// </summary>
        public void FireEvents(string text)
        {
            OneArgument(text);
            TextSecondArgument(this, text);
        }
    }

    public class TestEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the text passed to FireEventWithCustomArgs so the recorded Args can be checked
        /// against it.
        /// </summary>
        public string LoveMe { get; set; }
    }

    #endregion
}
