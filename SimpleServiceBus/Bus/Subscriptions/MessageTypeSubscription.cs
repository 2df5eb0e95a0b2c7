/*
 * Subscription for one message type that keeps a case-insensitive set of subscriber addresses.
 * Matching is delegated to a MessageTypePredicate, and every read or change of the set goes
 * through a reader-writer lock with a ten-second timeout. The lock is left out of serialization
 * and recreated after deserialization.
 */
namespace SimpleServiceBus.Bus.Subscriptions
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.Serialization;
  using System.Threading;
  using MessageManagement;
  using Utilities;

  [Serializable]
  public class MessageTypeSubscription : ISubscription
  {
    private readonly MessageTypePredicate _predicate;
    /// <summary>
    /// Used as a set: only keys matter and values are always null; the comparer makes addresses
    /// differing only in letter case count as one subscriber.
    /// </summary>
    private readonly Dictionary<string, string> _subscribers;
    
    /// <summary>
    /// Excluded from serialization and rebuilt in OnDeserialized, because field initializers do not
    /// run on deserialization and the lock would otherwise be null.
    /// </summary>
    [NonSerialized]
    private ReaderWriterLock _rwLock = new ReaderWriterLock();

    public MessageTypeSubscription(Type messageType, params string[] subscribers)
    {
      _predicate = new MessageTypePredicate {MessageType = messageType};
      _subscribers = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
      AddSubscribers(subscribers);
    }

    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
      _rwLock = new ReaderWriterLock();
    }

    public bool Matches(MessageEnvelope messageEnvelope)
    {
      return _predicate.Matches(messageEnvelope);
    }

    public Type MessageType
    {
      get { return _predicate.MessageType; }
    }

    public string[] Subscribers
    {
      get
      {
        // If the reader lock is not obtained within ten seconds, the acquire call throws and no
        // list is returned.
        using (new ReaderLock(_rwLock, TimeSpan.FromSeconds(10)))
        {
            // Returns a snapshot array, so callers can enumerate it while the set keeps changing.
            return _subscribers.Keys.ToArray();
        }
      }
    }

    public void AddSubscribers(params string[] subscribers)
    {            
      // Null or empty input returns before taking the lock.
      if (subscribers == null || subscribers.Length < 1)
        return;

      using (new WriterLock(_rwLock, TimeSpan.FromSeconds(10)))
      {
        // The ContainsKey check skips duplicates, including case variants and repeats within the
        // same call, instead of letting Dictionary.Add throw.
        foreach (string subscriber in subscribers)
          if (!_subscribers.ContainsKey(subscriber)) _subscribers.Add(subscriber, null);

      }
    }

    public void RemoveSubscribers(params string[] subscribers)
    {
      if (subscribers == null || subscribers.Length < 1)
        return;

      using (new WriterLock(_rwLock, TimeSpan.FromSeconds(10)))
      {
        // Removing an address that is not present does nothing.
        foreach (string subscriber in subscribers)
          _subscribers.Remove(subscriber);
      }

    }
  }
}
