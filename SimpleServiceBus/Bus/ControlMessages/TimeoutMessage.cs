/*
 * Carries a timeout request for a saga: an expiry time, the saga's id and an opaque state object,
 * or, through the two-argument constructor, a request flagged ClearTimeout with no expiry.
 * HasNotExpired compares the expiry against local time.
 */
using System;
using SimpleServiceBus.Bus.Saga;

namespace SimpleServiceBus.Bus.ControlMessages
{
  [Serializable]
  [Recoverable]
  public class TimeoutMessage : ISagaMessage
  {
    private DateTime expires;
    private Guid sagaId;
    private Object state;
    private bool clearTimeout;

    /// <summary>
    /// Leaves every field at its default so the public setters can fill the message in afterwards.
    /// </summary>
    public TimeoutMessage()
    {
    }

    /// <summary>
    /// The saga must not be null because its Id is read immediately.
    /// </summary>
    public TimeoutMessage(DateTime expiration, ISagaEntity saga, object state)
    {
      this.expires = expiration;
      this.sagaId = saga.Id;
      this.state = state;
    }

    /// <summary>
    /// The relative form adds expireIn to DateTime.Now, so a five-minute span built at 10:00 local
    /// time expires at 10:05 local time.
    /// </summary>
    public TimeoutMessage(TimeSpan expireIn, ISagaEntity saga, object state)
      : this(DateTime.Now + expireIn, saga, state)
    {
    }

    /// <summary>
    /// Expires stays at DateTime.MinValue here, so HasNotExpired returns false for such a message.
    /// </summary>
    public TimeoutMessage(ISagaEntity saga, bool clear)
    {
      this.sagaId = saga.Id;
      this.clearTimeout = clear;
    }

    public DateTime Expires
    {
      get { return expires; }
      set { expires = value; }
    }

    public Guid SagaId
    {
      get { return sagaId; }
      set { sagaId = value; }
    }

    public object State
    {
      get { return state; }
      set { state = value; }
    }

    public bool ClearTimeout
    {
      get { return clearTimeout; }
      set { clearTimeout = value; }
    }

    public bool HasNotExpired()
    {
      return DateTime.Now < expires;
    }

  }
}
