/*
 * A test double for IMessageBus. All Send overloads, SendLocal and Reply end in one recorder that
 * appends to SentMessages under a lock. Reply and SendLocal record an empty recipient list, and
 * Forward records only the envelope's body. Publish appends to PublishedMessages, also under a
 * lock, because background services send from their own threads. Subscribing does nothing, and
 * Send returns no callback, so nothing can wait for a reply through this bus.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleServiceBus.Bus;
using SimpleServiceBus.Bus.MessageManagement.Callbacks;
using SimpleServiceBus.Bus.Pipeline;
using SimpleServiceBus.Bus.Pipeline.PipelineComponents;
using SimpleServiceBus.Endpoint;

namespace SimpleServiceBus.Tests.Stubs
{
    /// <summary>
    /// Bus that only records what is sent and published; ReceiveMessage hands a message to the
    /// endpoint's handlers.
    /// </summary>
    public class TestBus : EndpointServiceBase, IMessageBus
    {
        public TestBus()
        {
            SentMessages = new List<SentMessage>();
            PublishedMessages = new PublishedMessageList();
        }

        public List<SentMessage> SentMessages { get; private set; }

        public PublishedMessageList PublishedMessages { get; private set; }

        public SentMessage LastPublished
        {
            // Locks the list because LastOrDefault reads it through the list's indexer and count,
            // not through the copying enumerator.
            get { lock (PublishedMessages) return PublishedMessages.LastOrDefault(); }
        }

        public void ReceiveMessage(object message)
        {
            // A one-component pipeline over this bus's endpoint. Disposing it clears it as the
            // current receive pipeline.
            using (var pipeline = new MessagePipeline())
            {
                pipeline.Initialize(new MessageEnvelope { Body = message }, Endpoint, PipelineDirection.Receive,
                                    new MessageHandlerDispatcherComponent());
                pipeline.ProcessMessage();
            }
        }

        public void Publish(object message)
        {
            lock (PublishedMessages)
                PublishedMessages.Add(new SentMessage { Message = message });
        }

        public void Subscribe<T>()
        {
        }

        public void Unsubscribe<T>()
        {
        }

        public void SendLocal(object message)
        {
            Send(message);
        }

        public ICallback Send(object message)
        {
            // An empty recipient array, not null, distinguishes a plain send from a publish.
            return Send(message, new string[0]);
        }

        public ICallback Send(object message, params string[] destinations)
        {
            lock (SentMessages)
                SentMessages.Add(new SentMessage { Message = message, Recipients = destinations });
            // No callback is returned, so a caller that chains WaitForResponse onto the result
            // gets a NullReferenceException.
            return null;
        }

        public void Reply(object message)
        {
            Send(message);
        }

        /// <summary>
        /// Records only the body. The envelope's headers are not kept.
        /// </summary>
        public void Forward(MessageEnvelope messageEnvelope, params string[] destinations)
        {
            Send(messageEnvelope.Body, destinations);
        }

        protected override void StartService()
        {
        }

        protected override void ShutDownService()
        {
        }
    }

    /// <summary>
    /// Background services publish from their timer threads, so a foreach walks a copy taken
    /// under the list's lock.
    /// </summary>
    public class PublishedMessageList : List<SentMessage>
    {
        /// <summary>
        /// Hides List's enumerator instead of overriding it. Only a foreach over a variable typed
        /// as PublishedMessageList gets the copy. Code that uses the list as a
        /// List&lt;SentMessage&gt; or an IEnumerable uses the base enumerator.
        /// </summary>
        public new List<SentMessage>.Enumerator GetEnumerator()
        {
            lock (this)
                return new List<SentMessage>(this).GetEnumerator();
        }
    }

    public class SentMessage
    {
        public object Message { get; set; }
        /// <summary>
        /// Stays null for published messages, and is the destinations array as given for sends.
        /// </summary>
        public string[] Recipients { get; set; }
    }
}
