/*
 * In-memory transport for tests: envelopes queued through the public Receive, or sent to its own
 * return address "Test", are dequeued by GetNextMessage when the base transport's receive path
 * runs. Worker threads start only when StartWorkerThreads is set, so Start(false) leaves queued
 * messages in place for inspection. _queueLock guards ToReceive between the test thread and
 * workers, NextMessage is signalled after each receive that found work, and every Send is recorded
 * in SentMessages.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SimpleServiceBus.Bus;
using SimpleServiceBus.Bus.Transport;
using SimpleServiceBus.Endpoint;

namespace SimpleServiceBus.Tests.Stubs
{
    public class TestTransport : BaseTransport
    {
        
        private readonly object _queueLock = new object();

        /// <summary>
        /// Gets a value indicating whether we should actuall spawn pull threads
        /// </summary>
        /// <value><c>true</c> if [start worker threads]; otherwise, <c>false</c>.</value>
        public bool StartWorkerThreads { get; set; }
        /// <summary>
        /// AutoResetEvent releases a single waiter per Set, then resets itself.
        /// </summary>
        public AutoResetEvent NextMessage = new AutoResetEvent(false);

        public Queue<MessageEnvelope> ToReceive = new Queue<MessageEnvelope>();

        public List<SentMessage> SentMessages { get; set; }

        private EndpointServiceManager _serviceManager;

        public override string ReturnAddress
        {
            get
            {
                return "Test";
            }
        }

        /// <summary>
        /// Precedence: a replacement from ReplaceServiceManager, then the endpoint's LocalServices,
        /// then the base value.
        /// </summary>
        public override EndpointServiceManager ServiceManager
        {
            get
            {
                if (_serviceManager != null) return _serviceManager;

                if (Endpoint != null) return Endpoint.LocalServices;
                return base.ServiceManager;
            }
        }

        public int LivingWorkerThreads
        {
            get
            {
                return _workerThreads.Count;
            }
        }

        public void ReplaceServiceManager(EndpointServiceManager serviceManager)
        {
            _serviceManager = serviceManager;
        }

        /// <summary>
        /// Test method to simulate receiving a message
        /// </summary>
        /// <param name="message">The message.</param>
        public void Receive(MessageEnvelope message)
        {
            
            lock (_queueLock)
            {
                ToReceive.Enqueue(message);
            }
        }

        public void Start(bool startWorkerThreads)
        {
            StartWorkerThreads = startWorkerThreads;
            Start();
        }

        protected override void StartService()
        {
            if (StartWorkerThreads) base.StartService();
        }

        /// <summary>
        /// Returns early on an empty queue, so base.Receive is skipped and NextMessage stays
        /// unsignalled. The lock is released before base.Receive, so GetNextMessage re-checks and
        /// returns null if the queue has since emptied.
        /// </summary>
        protected override void Receive()
        {
            lock (_queueLock)
            {
                if (ToReceive.Count < 1) return;
            }
            base.Receive();
            NextMessage.Set();
        }

        protected override MessageEnvelope GetNextMessage()
        {
            lock (_queueLock)
            {
                if (ToReceive.Count > 0) return ToReceive.Dequeue();
            }

            return null;
        }

        public override int GetNumberOfPendingMessages()
        {
            lock(_queueLock)
            {
                return ToReceive.Count;
            }
        }

        public override void Send(MessageEnvelope m, params string[] destination)
        {
            // A missing or empty MessageID gets a fresh GUID string before the message is
            // recorded.
            if (string.IsNullOrEmpty(m.MessageID))
                m.MessageID = Guid.NewGuid().ToString();

            if (SentMessages == null)
                SentMessages = new List<SentMessage>();

            // Recipients holds the caller's destination array itself, not a copy.
            SentMessages.Add(new SentMessage { Message = m, Recipients = destination });

            //No actual process sends, so if its to us, pretend well actually received it
            foreach (string address in destination)
            {
                if (address == ReturnAddress)
                {
                    Receive(m);
                    return;
                }
            }

        }

        public class SentMessage
        {
            public MessageEnvelope Message { get; set; }
            public string[] Recipients { get;set; }
        }
    }
}
