using System;
using System.Linq;
using System.Xml.Serialization;
using SimpleServiceBus.Bus.MessageManagement.Serialization;
using SimpleServiceBus.Messages.ControlMessages;

namespace SimpleServiceBus.Bus {
  [Serializable]
  public class MessageEnvelope : IHeadersProvider {
    // * standard header keys
    public const string CorrelationID_HeaderKey = "SSB_CorrelationID";
    public const string MessageID_HeaderKey = "SSB_MessageID";
    public const string Recoverable_HeaderKey = "SSB_Recoverable";
    public const string ReturnAddress_HeaderKey = "SSB_ReturnAddress";
    public const string TimeToBeReceived_HeaderKey = "SSB_TimeToBeReceived";

    public MessageEnvelope() {
      Headers = new Headers();
      // Without this, a missing header reads as default(TimeSpan), which is zero. MaxValue makes a
      // new envelope never expire until a caller sets a value.
      TimeToBeReceived = TimeSpan.MaxValue;
    }

    /// <summary>
    /// A unique identifier for the message instance.
    /// </summary>
    public virtual string MessageID {
      get { return GetHeader<string>(MessageID_HeaderKey); }
      set { Headers[MessageID_HeaderKey] = value; }
    }

    /// <summary>
    /// An identifier used to support basic request/response messaging.
    /// </summary>
    public string CorrelationID {
      get { return GetHeader<string>(CorrelationID_HeaderKey); }
      set { Headers[CorrelationID_HeaderKey] = value; }
    }

    /// <summary>
    /// The address where a response message should be sent to in request/response
    /// scenarios.
    /// </summary>
    public string ReturnAddress {
      get { return GetHeader<string>(ReturnAddress_HeaderKey); }
      set { Headers[ReturnAddress_HeaderKey] = value; }
    }

    /// <summary>
    /// TRUE if the destination transport is Durable, causing the transport to create a message
    /// to be durable.  FALSE if no guarantees are made, for example with "fire and forget" messages.
    /// </summary>
    public bool Recoverable {
      get { return GetHeader<bool>(Recoverable_HeaderKey); }
      set { Headers[Recoverable_HeaderKey] = value; }
    }

    /// <summary>
    /// The amount of time the message is valid for.  Specifying TimeSpan.MaxValue means the 
    /// message will never be discarded due to expiration.
    /// </summary>
    public TimeSpan TimeToBeReceived {
      get { return GetHeader<TimeSpan>(TimeToBeReceived_HeaderKey); }
      set { Headers[TimeToBeReceived_HeaderKey] = value; }
    }

    /// <summary>
    /// The real message body.
    /// </summary>
    [XmlIgnore]
    public object Body { get; set; }

    /// <summary>
    /// The serialized version of the body.
    /// </summary>
    [XmlIgnore]
    public byte[] Payload { get; set; }

    /// <summary>
    /// The headers associated with the message.
    /// </summary>
    [XmlIgnore]
    public Headers Headers { get; set; }

    /// <summary>
    /// Checks to see if the current message is a message for bus initialization.
    /// </summary>
    public virtual bool IsInitializationMessageFor(IMessageBus bus) {
      // ReturnAddress must be set before calling. The match is on a substring: any return address
      // that contains this endpoint's return address passes.
      if (!ReturnAddress.Contains(bus.Endpoint.Metadata.ReturnAddress)) {
        return false;
      }

      // An initialization message never carries a correlation ID and must have a CompletionMessage
      // body.
      if (CorrelationID != null) {
        return false;
      }

      if (!(Body is CompletionMessage)) {
        return false;
      }

      return true;
    }

    /// <summary>
    /// A missing key yields default(T): null for the string headers, false for Recoverable. A
    /// stored value of another type makes the cast throw.
    /// </summary>
    public T GetHeader<T>(string headerKey) {
      if (Headers.ContainsKey(headerKey)) {
        return (T)Headers[headerKey];
      } else return default(T);
    }
  }
}
