/*
 * Exercises DefaultSubscriptionManager through its public calls: subscribing one subscriber or
 * all, unsubscribing from one type or from all, and looking up subscribers for a message object.
 * Each test builds a manager over Rhino Mocks stubs, stubs the repository's GetAllSubscriptions,
 * then calls Start before subscribing, so anything loaded from the repository is in place first.
 * Lookups are made with message instances, not types, so a subscription to IEnumerable is matched
 * by any array. Two tests step outside that pattern: one races two threads without calling Start,
 * and one starts a manager with no bus or repository at all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using NUnit.Framework;
using Rhino.Mocks;
using SimpleServiceBus.Bus.Subscriptions;
using SimpleServiceBus.Endpoint;
using SimpleServiceBus.Tests.Stubs;

namespace SimpleServiceBus.Tests.Bus.Subscriptions
{
    [TestFixture]
    public class DefaultSubscriptionManagerTestFixture
    {
        
        /// <summary>
        /// The repository stub returns null from every call unless a test stubs GetAllSubscriptions
        /// before calling Start.
        /// </summary>
        private static DefaultSubscriptionManager CreateManager()
        {
            // GenerateStub gives objects whose methods do nothing and return defaults; the bus is
            // never stubbed, so these tests only check the manager's own bookkeeping.
            var bus = MockRepository.GenerateStub<SimpleServiceBus.Bus.IMessageBus>();
            var repo = MockRepository.GenerateStub<ISubscriptionRepository>();
            return new DefaultSubscriptionManager(bus, repo);
        }


        /// <summary>
        /// Two subscribers for string and one for int, so a string lookup should yield exactly s1
        /// and s2 and an int lookup only s3.
        /// </summary>
        private static IList<StoredSubscription> GetSampleSubscriptions()
        {
            var ret = new List<StoredSubscription>
                          {
                              new StoredSubscription {MessageType = typeof (string), Subscriber = "s1"},
                              new StoredSubscription {MessageType = typeof (string), Subscriber = "s2"},
                              new StoredSubscription {MessageType = typeof (int), Subscriber = "s3"}
                          };
            return ret;
        }

        [Test]
        public void Subscribe_To_All_Subscribes_To_All_Types()
        {
            DefaultSubscriptionManager manager = CreateManager();
            // An empty list lets Start load nothing, so the later assertions see only
            // subscriptions made inside the test.
            manager.Repository.Stub(action => action.GetAllSubscriptions()).Return(new List<StoredSubscription>());
            
            manager.Start();

            // One call, no message type given; the three lookups below each expect this subscriber
            // at index 0.
            manager.SubscribeToAll("helloThere");

            // SubscribeToAll has to match any message type; a string, an int and a TestBus all
            // resolve to the same subscriber.
            Assert.That(manager.GetSubscribersForMessage("tada")[0], Is.EqualTo("helloThere"));
            Assert.That(manager.GetSubscribersForMessage(3)[0], Is.EqualTo("helloThere"));
            Assert.That(manager.GetSubscribersForMessage(new TestBus())[0], Is.EqualTo("helloThere"));
        }

        [Test]
        public void Subscribe_To_Message_Called_Multiple_Times_Will_Aggregate_Subscribers()
        {
            
            DefaultSubscriptionManager manager = CreateManager();
            manager.Repository.Stub(action => action.GetAllSubscriptions()).Return(new List<StoredSubscription>());
            
            manager.Start();

            manager.SubscribeToMessage(typeof(IEnumerable), "s1");
            // Subscribing "s1" twice must not produce a duplicate entry; that is why four
            // subscribers are expected, not five.
            manager.SubscribeToMessage(typeof (IEnumerable), "s1");
            // Together with the folded s1 these make four distinct IEnumerable subscribers: s1,
            // s2, s3 and s4.
            manager.SubscribeToMessage(typeof (IEnumerable), "s2");
            manager.SubscribeToMessage(typeof (IEnumerable), "s3");
            manager.SubscribeToMessage(typeof (IEnumerable), "s4");
            // A string message gets no subscribers from this registration, so "s5" must not show
            // up for a string array.
            manager.SubscribeToMessage(typeof(String), "s5");

            // The string array is matched through the IEnumerable registration, which shows that
            // lookup honours assignable types.
            var subs = manager.GetSubscribersForMessage(new[] {"a"});

            // Four, not five: the duplicate s1 is folded, and s5 (subscribed to String) does not
            // match a string array.
            Assert.That(subs.Count, Is.EqualTo(4));
            Assert.That(subs.Contains("s1"));
            Assert.That(subs.Contains("s2"));
            Assert.That(subs.Contains("s3"));
            Assert.That(subs.Contains("s4"));
        }

        [Test]
        public void Subscribe_To_Message_Subscribes_To_Specific_Message()
        {
            DefaultSubscriptionManager manager = CreateManager();
            manager.Repository.Stub(action => action.GetAllSubscriptions()).Return(new List<StoredSubscription>());
            
            manager.Start();

            manager.SubscribeToMessage(typeof(IEnumerable), "s1");

            // An empty object array still counts as IEnumerable; the int 3 does not and gets no
            // subscribers at all.
            Assert.That(manager.GetSubscribersForMessage(new object[] { })[0], Is.EqualTo("s1"));
            // The lookup yields an empty list for an unmatched message, not null, since Count is
            // read directly.
            Assert.That(manager.GetSubscribersForMessage(3).Count, Is.EqualTo(0));
        }

        [Test]
        public void Subscribers_Added_At_Once_To_A_New_Message_Type_Are_All_Kept()
        {
            // A race shows up only on some interleavings, so the same setup is repeated 100 times
            // to give a lost subscriber a chance to appear.
            for (int round = 0; round < 100; round++)
            {
                DefaultSubscriptionManager manager = CreateManager();
                // A Barrier of two releases both threads together, so both SubscribeToMessage
                // calls hit a message type with no entry yet at about the same moment.
                var bothReady = new Barrier(2);
                var other = new Thread(() => { bothReady.SignalAndWait(); manager.SubscribeToMessage(typeof(string), "s2"); });
                other.Start();
                bothReady.SignalAndWait();
                manager.SubscribeToMessage(typeof(string), "s1");
                // Join makes sure the other thread's subscription has finished before the count is
                // read.
                other.Join();

                // Both s1 and s2 must survive; a count of 1 would mean one thread's new entry for
                // string replaced the other's.
                Assert.That(manager.GetSubscribersForMessage("hello").Count, Is.EqualTo(2));
            }
        }

        [Test]
        public void Unsubscribe_From_All_Removes_Subs_For_Subscriber_But_Not_Other_Subscribers()
        {
            DefaultSubscriptionManager manager = CreateManager();
            manager.Repository.Stub(action => action.GetAllSubscriptions()).Return(new List<StoredSubscription>());
            
            manager.Start();

            manager.SubscribeToMessage(typeof(IEnumerable), "s1");
            manager.SubscribeToMessage(typeof(IEnumerable), "s1");
            manager.SubscribeToMessage(typeof(IEnumerable), "s3");
            manager.SubscribeToMessage(typeof(IEnumerable), "s4");
            manager.SubscribeToMessage(typeof(int), "s1");

            // Three, not four, because the duplicate "s1" subscription was folded into one.
            Assert.That(manager.GetSubscribersForMessage(new string [0]).Count, Is.EqualTo(3));
            // The int 5 matches only the int subscription, held by s1.
            Assert.That(manager.GetSubscribersForMessage(5).Count, Is.EqualTo(1));

            // Takes a subscriber, not a type, and is checked against both the IEnumerable and the
            // int registrations below.
            manager.UnsubscribeFromAll("s1");

            IList<string> subs = manager.GetSubscribersForMessage(new string[0]);
            Assert.That(subs.Count, Is.EqualTo(2));
            Assert.That(subs.Contains("s3"));
            Assert.That(subs.Contains("s4"));
            // UnsubscribeFromAll also removes the int subscription held by "s1".
            Assert.That(manager.GetSubscribersForMessage(5).Count, Is.EqualTo(0));
        }

        [Test]
        public void Unsubscribe_From_Message_Removes_Specific_Sub_And_None_Others()
        {
            DefaultSubscriptionManager manager = CreateManager();
            manager.Repository.Stub(action => action.GetAllSubscriptions()).Return(new List<StoredSubscription>());
            
            manager.Start();

            manager.SubscribeToMessage(typeof(IEnumerable), "s1");
            manager.SubscribeToMessage(typeof(IEnumerable), "s1");
            manager.SubscribeToMessage(typeof(IEnumerable), "s3");
            manager.SubscribeToMessage(typeof(IEnumerable), "s4");
            manager.SubscribeToMessage(typeof(int), "s1");

            Assert.That(manager.GetSubscribersForMessage(new string[0]).Count, Is.EqualTo(3));
            Assert.That(manager.GetSubscribersForMessage(5).Count, Is.EqualTo(1));

            // Names both the type and the subscriber, so only that one pairing is removed.
            manager.UnsubscribeFromMessage(typeof(IEnumerable), "s1");

            IList<string> subs = manager.GetSubscribersForMessage(new string[0]);
            Assert.That(subs.Count, Is.EqualTo(2));
            Assert.That(subs.Contains("s3"));
            Assert.That(subs.Contains("s4"));
            // Removing "s1" from IEnumerable leaves its int subscription intact.
            Assert.That(manager.GetSubscribersForMessage(5).Count, Is.EqualTo(1));
            // Checking Contains as well as Count confirms the remaining int subscriber is still
            // s1.
            Assert.That(manager.GetSubscribersForMessage(5).Contains("s1"));
        }

        [Test]
        public void Will_Load_Subscriptions_From_Repository_When_Started()
        {
            DefaultSubscriptionManager manager = CreateManager();
            // The stub must be set before Start, since Start is what reads the repository.
            manager.Repository.Stub(action => action.GetAllSubscriptions()).Return(GetSampleSubscriptions());
            
            manager.Start();

            IList<string> subs = manager.GetSubscribersForMessage("hello");

            Assert.That(subs.Count, Is.EqualTo(2));
            // Subscribers come back in the order the repository returned them.
            Assert.That(subs[0], Is.EqualTo("s1"));
            Assert.That(subs[1], Is.EqualTo("s2"));

            // The int 1 matches only the s3 entry from the sample list; the two string entries are
            // not assignable from int.
            subs = manager.GetSubscribersForMessage(1);

            Assert.That(subs.Count, Is.EqualTo(1));
            Assert.That(subs[0], Is.EqualTo("s3"));
        }

        [Test]
        public void Will_Start_Without_Error_With_Missing_Repository()
        {
            // Built without a bus or repository; Start must cope with having no repository to load
            // subscriptions from.
            DefaultSubscriptionManager manager = new DefaultSubscriptionManager {Endpoint = MockRepository.GenerateStub<IMessagingEndpoint>()};
            // The stubbed endpoint's LocalServices would otherwise return null; a real
            // EndpointServiceManager over the same stub endpoint is handed back instead.
            manager.Endpoint.Stub(action => action.LocalServices).Return(new EndpointServiceManager(manager.Endpoint));
            
            // There are no assertions; the test passes as long as Start throws nothing.
            manager.Start();
        }

       
    }
}
