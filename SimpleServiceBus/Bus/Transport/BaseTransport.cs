/*
 * Runs a pool of worker threads built around Receive. Receive raises StartedMessageProcessing,
 * takes the next message from the subclass's GetNextMessage, raises MessageReceived only when a
 * message came back, and then raises FinishedMessageProcessing. Subclasses supply sending,
 * fetching and the pending count, while the addresses come from the endpoint metadata. Every
 * change to the shared thread list happens under a lock on the list itself. The thread count can
 * be set before start, where it is only stored, or while running, where threads are started or
 * stopped to reach it.
 */
using System;
using System.Collections.Generic;
using SimpleServiceBus.Endpoint;
using SimpleServiceBus.Utilities;
using SimpleServiceBus.Utilities.ObjectBuilder;
using SimpleServiceBus.Bus.MessageManagement.Serialization;

namespace SimpleServiceBus.Bus.Transport {
  public abstract class BaseTransport : EndpointServiceBase, ITransport {
    
    #region protected members

    protected readonly IList<WorkerThread> _workerThreads = new List<WorkerThread>();
    /// <summary>
    /// Target worker count, default 1; StartService starts this many threads, and the setter stores
    /// a new value even while stopped.
    /// </summary>
    private int _numberOfWorkerThreads = 1;

    #endregion

    #region public events

    public event EventHandler StartedMessageProcessing;
    public event EventHandler FinishedMessageProcessing;
    public event EventHandler<MessageReceivedEventArgs> MessageReceived;
    #endregion

    #region abstract methods

    public abstract void Send(MessageEnvelope m, params string[] destination);

    public abstract int GetNumberOfPendingMessages();

    protected abstract MessageEnvelope GetNextMessage();

    #endregion

    #region ITransport Members

    public IObjectBuilder ObjectBuilder { get; set; }
    public IMessageSerializer MessageSerializer { get; set; }
    public int MaxRetries { get; set; }

    public virtual string ErrorAddress {
      get { return this.Endpoint.Metadata.PoisonMessageAddress; }
    }

    public virtual string ReturnAddress {
      get { return this.Endpoint.Metadata.ReturnAddress; }
    }


    #endregion

    #region BackgroundService Overrides

    protected override void StartService() {
      for (int i = 0; i < _numberOfWorkerThreads; i++)
        AddWorkerThread().Start();
    }

    protected override void ShutDownService() {
      // Threads are only told to stop here; each one leaves the list through the Stopped handler
      // added in AddWorkerThread.
      lock (_workerThreads)
        for (int i = 0; i < _workerThreads.Count; i++)
          _workerThreads[i].Stop();
    }

    #endregion

    #region public functions

    public void ChangeNumberOfWorkerThreads(int targetNumberOfWorkerThreads) {
      lock (_workerThreads) {
        _numberOfWorkerThreads = targetNumberOfWorkerThreads;

        //if we're not running (but the target thread count is set already), don't do anything
        if (IsRunning == false)
          return;

        int currentNumberOfWorkerThreads = _workerThreads.Count;
        if (targetNumberOfWorkerThreads == currentNumberOfWorkerThreads)
          return;
        if (targetNumberOfWorkerThreads < currentNumberOfWorkerThreads) {
          // Stops the threads past the target; going from 5 to 2, for example, stops indexes 2, 3
          // and 4.
          for (int i = targetNumberOfWorkerThreads; i < currentNumberOfWorkerThreads; i++)
            _workerThreads[i].Stop();
          //stopping is handled by the individual worker threads each removing themself
          return;
        }
        if (targetNumberOfWorkerThreads > currentNumberOfWorkerThreads) {
          // Going from 2 to 4 adds and starts two threads, at positions 2 and 3.
          for (int i = currentNumberOfWorkerThreads; i < targetNumberOfWorkerThreads; i++)
            AddWorkerThread().Start();
          return;
        }
      }
    }

    /// <summary>
    /// Sends a message and returns it to the receiver (this service) after some 
    /// time has elapsed.
    /// </summary>
    public virtual void ReceiveMessageLater(MessageEnvelope m) {
      // The message is sent to this endpoint's own return address, so it comes back through
      // GetNextMessage after its trip through the transport.
      Send(m, ReturnAddress);
    }


    public virtual int NumberOfWorkerThreads {
      get {
        // While running, this is the live list size, which can differ from the stored target until
        // stopping threads have removed themselves.
        if (IsRunning) {
          lock (_workerThreads)
            return _workerThreads.Count;
        }
        return _numberOfWorkerThreads;
      }
      set {
        ChangeNumberOfWorkerThreads(value);
      }
    }

    public virtual MessageEnvelope CreateEmptyMessageEnvelope() {
      return new MessageEnvelope();
    }


    #endregion

    #region protected functions

    protected virtual void Receive() {
      OnStartedMessageProcessing();
      MessageEnvelope m = GetNextMessage();
      // A null from GetNextMessage raises no MessageReceived, but both processing events still
      // fire.
      if (m != null)
        OnTransportMessageReceived(new MessageReceivedEventArgs(m));
      OnFinishedMessageProcessing();
    }

    protected WorkerThread AddWorkerThread() {
      lock (_workerThreads) {
        WorkerThread wt = new WorkerThread(Receive);
        _workerThreads.Add(wt);
        // Registered on creation so a thread drops out of the list once it raises Stopped; the
        // handler takes the same lock.
        wt.Stopped += (sender, e) => {
          lock (_workerThreads)
            _workerThreads.Remove(sender as WorkerThread);
        };
        return wt;
      }
    }

    protected virtual void OnTransportMessageReceived(MessageReceivedEventArgs args) {
      if (MessageReceived != null)
        MessageReceived(this, args);
    }

    protected virtual void OnStartedMessageProcessing() {
      if (StartedMessageProcessing != null)
        StartedMessageProcessing(this, new EventArgs());
    }

    protected virtual void OnFinishedMessageProcessing() {
      if (FinishedMessageProcessing != null)
        FinishedMessageProcessing(this, new EventArgs());
    }
    #endregion
  }
}
