/*
 * Keeps an in-memory map from message type to a subscription holding subscriber addresses, guarded
 * by one ReaderWriterLock. Each subscribe or unsubscribe call is mirrored into an optional
 * repository before the map changes. Publish collects the addresses of every subscription whose
 * Matches accepts the message and hands them to the bus in a single Send. StartService fills in a
 * missing repository and bus from the endpoint, then replays the stored subscriptions into the
 * map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleServiceBus.Endpoint;
using System.Threading;
using SimpleServiceBus.Utilities;
using SimpleServiceBus.Utilities.ObjectBuilder;

namespace SimpleServiceBus.Bus.Subscriptions {
  public class DefaultSubscriptionManager : EndpointServiceBase, ISubscriptionManager {
    private readonly ReaderWriterLock _rwLock = new ReaderWriterLock();
    /// <summary>
    /// Holds one entry per message type; entries are never removed here, and unsubscribing only
    /// takes addresses out of them.
    /// </summary>
    private readonly Dictionary<Type, MessageTypeSubscription> _subscriptions;
    private ISubscriptionRepository _repository;
    private IMessageBus _messageBus;

    public DefaultSubscriptionManager() {
      _subscriptions = new Dictionary<Type, MessageTypeSubscription>();
    }

    public DefaultSubscriptionManager(IMessageBus bus, ISubscriptionRepository repository)
      : this() {
      MessageBus = bus;
      Repository = repository;
    }

    public ISubscriptionRepository Repository {
      get { return _repository; }
      private set { _repository = value; }
    }

    public IMessageBus MessageBus {
      get { return _messageBus; }
      private set { _messageBus = value; }
    }

    public void Publish(object message) {
      IList<string> subscribers = GetSubscribersForMessage(message);
      // A null or empty subscriber list skips the send entirely rather than calling Send with no
      // destinations.
      if (subscribers != null && subscribers.Count > 0)
        MessageBus.Send(message, subscribers.ToArray());
    }

    public IList<string> GetSubscribersForMessage(object message) {
      // Only Body is set; the envelope lets the same Matches check used for envelopes be applied
      // to a bare message.
      MessageEnvelope env = new MessageEnvelope {
        Body = message
      };
      return GetSubscribersForMessage(env);
    }

    public virtual void SubscribeToAll(string subscriberAddress) {
      // Stores the address under typeof(object); whether that entry matches a given message is
      // decided by the subscription's Matches.
      SubscribeToMessage(typeof(object), subscriberAddress);
    }

    public virtual void SubscribeToMessage(Type messageType, string subscriberAddress) {
      // The repository is written before the in-memory map and outside the lock, so a lock timeout
      // below leaves the repository already updated.
      if (Repository != null)
        Repository.AddSubscription(messageType, subscriberAddress);

      MessageTypeSubscription subscription;
      using (ReaderLock rl = new ReaderLock(_rwLock, TimeSpan.FromSeconds(10))) {
        _subscriptions.TryGetValue(messageType, out subscription);
        if (subscription == null)
          subscription = new MessageTypeSubscription(messageType);
        // The lookup ran under the read lock; mutating the subscription and the map needs the
        // writer lock. The upgrade lets another writer in first, so a subscription it stored for
        // this type meanwhile is the one kept.
        _rwLock.UpgradeToWriterLock(TimeSpan.FromSeconds(10));
        MessageTypeSubscription stored;
        if (_subscriptions.TryGetValue(messageType, out stored))
          subscription = stored;
        subscription.AddSubscribers(subscriberAddress);
        _subscriptions[messageType] = subscription;
      }
    }

    public virtual void UnsubscribeFromAll(string subscriberAddress) {
      if (Repository != null)
        Repository.RemoveAllSubscriptionsForSubscriber(subscriberAddress);

      using (WriterLock wl = new WriterLock(_rwLock, TimeSpan.FromSeconds(10)))
        foreach (MessageTypeSubscription mts in _subscriptions.Values)
          mts.RemoveSubscribers(subscriberAddress);
    }

    public virtual void UnsubscribeFromMessage(Type messageType, string subscriberAddress) {
      if (Repository != null)
        Repository.RemoveSubscription(messageType, subscriberAddress);

      MessageTypeSubscription subscription;
      using (ReaderLock rl = new ReaderLock(_rwLock, TimeSpan.FromSeconds(10))) {
        _subscriptions.TryGetValue(messageType, out subscription);
        // An unknown type needs no upgrade; a subscription left with no addresses stays in the
        // map.
        if (subscription != null) {
          _rwLock.UpgradeToWriterLock(TimeSpan.FromSeconds(10));
          subscription.RemoveSubscribers(subscriberAddress);
        }
      }
    }

    protected virtual IList<string> GetSubscribersForMessage(MessageEnvelope messageEnvelope) {
      List<string> subscribers = new List<string>();
      using (ReaderLock rl = new ReaderLock(_rwLock, TimeSpan.FromSeconds(10))) {
        // Addresses are not de-duplicated, so an address held by two matching subscriptions
        // appears twice in the result.
        foreach (ISubscription subscription in _subscriptions.Values)
          if (subscription.Matches(messageEnvelope))
            if (subscription.Subscribers != null)
              subscribers.AddRange(subscription.Subscribers);
      }
      return subscribers;
    }

    protected override void StartService() {
      // Dependencies passed to the constructor win; otherwise they come from the endpoint's local
      // services and its bus.
      if (Repository == null)
        Repository = Endpoint.LocalServices.GetService<ISubscriptionRepository>();

      if (MessageBus == null)
        MessageBus = Endpoint.MessageBus;

      if (Repository != null) {
        IList<StoredSubscription> storedSubscriptions = Repository.GetAllSubscriptions();
        // Replay goes through SubscribeToMessage, so each stored subscription is also passed back
        // to Repository.AddSubscription.
        foreach (StoredSubscription storedSubscription in storedSubscriptions) {
          SubscribeToMessage(storedSubscription.MessageType, storedSubscription.Subscriber);
        }
      }
    }

    protected override void ShutDownService() {
      
    }
  }
}
