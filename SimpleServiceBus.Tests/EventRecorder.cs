using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace SimpleServiceBus.Tests
{
	/// <summary>
	/// This helper class allows automatic recording of events that are raised by an event source via reflection
	/// </summary>
	/// <remarks>As a side note, so you know, this class has no formal relation to the eventide tidal bore.</remarks>
	public class EventRecorder : IDisposable
	{
		/// <summary>Holds references to event handler delegates so they won’t be garbage-collected before they are used and removed.</summary>
		private Dictionary<string, EventRef> _handlers;
		
		/// <summary>Holds the recorded invocations.</summary>
		private readonly List<EventInvocation> _eventHistory = new List<EventInvocation>();

		/// <summary>Gets a list of EventInvocations that have been "recorded"</summary>
		public EventInvocation[] EventHistory
		{
			get { return _eventHistory.ToArray(); }
		}

		/// <summary>Creates a new EventRecorder listening to all events of the specified event source object.</summary>
		public EventRecorder(object eventSource)
		{
			if (eventSource == null)
				throw new ArgumentNullException("eventSource");

			EventSource = eventSource;
			BindToEventSource();
		}

		/// <summary>Disconnects the event recorder from its event source.</summary>
		public void Dispose()
		{
			UnBindFromEventSource();
		}

		/// <summary>Gets the source object this EventRecorder is listening to.</summary>
		public object EventSource { get; private set; }

		#region Events & Methods
		/// <summary>Is raised when an event was recorded.</summary>
		public event EventHandler<EventRecorderEventArgs> EventRecorded;

		/// <summary>
		/// Get a count of all recorded events.
		/// </summary>
		public int EventCount
		{
			get { return EventHistory.Length; }
		}

		/// <summary>
		/// Get a count of recorded events for a specified event.
		/// </summary>
		public int EventCountFor(string eventName)
		{
			return GetInvocationsFor(eventName).Length;
		}

		/// <summary>
		/// Clear all of the recorded events.
		/// </summary>
		public void ClearEventHistory()
		{
			_eventHistory.Clear();
		}

		/// <summary>
		/// Gets the invocations for a specified event.
		/// </summary>
		public EventInvocation[] GetInvocationsFor(string eventName)
		{
			List<EventInvocation> list = new List<EventInvocation>();

			// Names are compared ignoring case, and a recorded invocation without an EventInfo has
			// an empty name that matches only an empty query.
			foreach (EventInvocation invocation in EventHistory)
				if (invocation.EventName.Equals(eventName, StringComparison.OrdinalIgnoreCase))
					list.Add(invocation);

			return list.ToArray();
		}

		/// <summary>
		/// Returns true if the event was raised by the event source.
		/// </summary>
		public bool HasInvocation(string eventName)
		{
			return GetInvocationsFor(eventName).Length > 0;
		}
		#endregion

		#region Pseudo-event handler
		/// <summary>The pseudo event handler that is being wired up to the real event.</summary>
		protected void RecordEvent(EventArgs args, string eventName)
		{
			// The event is looked up again by name on each call, and a name that is not found is
			// dropped without being recorded.
			EventInfo eventInfo = EventSource.GetType().GetEvent(eventName);
			
			// ASSERT: In case of NullReferenceException, event eventName is not present on event source
			if (eventInfo != null)
			{
				EventInvocation inv = new EventInvocation
				{
					Args = args,
					Event = eventInfo
				};

				// record it
				_eventHistory.Add(inv);

				// raise it to any interested parties
				OnEventRecorded(inv);
			}
		}
		#endregion

		#region Event Binding Methods
		/// <summary>
		/// Glue-code connecting the RecordEvent handlers to the actual events on the EventSource.
		/// </summary>
		protected void BindToEventSource()
		{
			_handlers = new Dictionary<string, EventRef>();
			
			// Only public events come back from GetEvents, so non-public events are never
			// recorded.
			foreach (EventInfo eventInfo in EventSource.GetType().GetEvents())
				BindToEvent(eventInfo);
		}

		/// <summary>
		/// Remove handlers from source
		/// </summary>
		protected void UnBindFromEventSource()
		{
			if (EventSource == null)
				return;

			foreach (EventInfo eventInfo in EventSource.GetType().GetEvents())
				UnBindFromEvent(eventInfo);

			// Clearing the source makes a second Dispose a no-op.
			EventSource = null;
		}

		/// <summary>
		/// Bind
		/// </summary>
		protected void BindToEvent(EventInfo evt)
		{
			// Get the EventInfo for the event we're plugging in.
			Type eventHandlerType = evt.EventHandlerType;

			// ASSERT: In case of NullReferenceException, event has no handler
			if (eventHandlerType == null)
				throw new ArgumentException("No handler could be identified for "+evt.Name);

			// Get array of parameter types from event handler's ("pseudo event handling") delegate, because we’ll create a method with these parameter types.
			Type[] prms = GetDelegateParameterTypes(eventHandlerType);
				
			// The name of the dynamic method - this is for diagnostic purposes only.
			string methodName = String.Format("EventSource_{0}", evt.Name);

			// The emitted method - "this" is EventRecorder?
			DynamicMethod handler = new DynamicMethod(methodName, typeof(void), prms, typeof(EventRecorder));

			// The method to emit calls to
			MethodInfo recordMthd = typeof(EventRecorder).GetMethod("RecordEvent", BindingFlags.NonPublic | BindingFlags.Instance);

			// Generate the actual code!
			ILGenerator gen = handler.GetILGenerator();

			// put the first method argument (the EventRecorder instance) on the stack
			gen.Emit(OpCodes.Ldarg_0);

			// put the second method argument (the event arguments) on the stack, or null when the
			// delegate has no EventArgs there
			if (prms.Length > 2 && typeof(EventArgs).IsAssignableFrom(prms[2]))
				gen.Emit(OpCodes.Ldarg_2);
			else
				gen.Emit(OpCodes.Ldnull);

			// put string (event name) on the stack
			gen.Emit(OpCodes.Ldstr, evt.Name);
			
			// call the recording method with the arguments that have been on the stack
			gen.Emit(OpCodes.Call, recordMthd);
			
			// return
			gen.Emit(OpCodes.Ret);

			// Create a delegate instance with the specified event handler type
			Delegate handlerDlgt = handler.CreateDelegate(eventHandlerType, this);
			
			// plug it into the event
			evt.AddEventHandler(EventSource, handlerDlgt);
			
			// store it with the event name, so it can be unbound when done
			_handlers.Add(evt.Name, new EventRef(handlerDlgt));
		}

		/// <summary>
		/// Cleanly remove DynamicMethod from event handler
		/// </summary>
		protected void UnBindFromEvent(EventInfo evt)
		{
			if (EventSource == null)
				return;

			if (!_handlers.ContainsKey(evt.Name))
				return;

			EventRef eventRef = _handlers[evt.Name];
			
			if (eventRef != null)
			{
				// Remove binding from event
				evt.RemoveEventHandler(EventSource, eventRef.Handler);
			}
		}

		private static Type[] GetDelegateParameterTypes(Type d)
		{
			// Only types that derive directly from MulticastDelegate are accepted, and every C#
			// delegate type does.
			if (d.BaseType != typeof(MulticastDelegate))
				throw new ApplicationException(d.Name+" is not a delegate.");

			MethodInfo invoke = d.GetMethod("Invoke");

			if (invoke == null)
				throw new ApplicationException(d.Name+" is not a delegate.");

			ParameterInfo[] parameters = invoke.GetParameters();
			// Slot 0 is reserved for the bound EventRecorder. For EventHandler(object, EventArgs)
			// the result is {EventRecorder, object, EventArgs}.
			Type[] typeParameters = new Type[parameters.Length + 1];

			for (int i = 0; i < parameters.Length; i++)
			{
				typeParameters[i + 1] = parameters[i].ParameterType;
			}

			typeParameters[0] = typeof(EventRecorder);
			return typeParameters;
		}
		#endregion

		/// <summary>Raises the EventRecorded event.</summary>
		protected void OnEventRecorded(EventInvocation evt)
		{
			// Copying the field to a local first means a handler removed on another thread between
			// the null check and the call cannot cause a null call.
			EventHandler<EventRecorderEventArgs> handlers = EventRecorded;

			if (handlers != null)
				handlers(this, new EventRecorderEventArgs
				               	{
				               		Event = evt
				               	});
		}


		#region Private Helper Classes



		private class EventRef
		{
			public readonly Delegate Handler;

			public EventRef(Delegate handler)
			{
				Handler = handler;
			}
		}

		#endregion
	}

	/// <summary>Represents an EventInvocaiton</summary>
	public class EventInvocation
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EventInvocation"/> class.
		/// </summary>
		public EventInvocation()
		{
			Timestamp = DateTime.Now;
		}

		/// <summary>Gets or sets the event.</summary>
		public EventInfo Event { get; set; }

		/// <summary>Gets or sets the args.</summary>
		public EventArgs Args { get; set; }

		/// <summary>Gets or sets the timestamp.</summary>
		public DateTime Timestamp { get; set; }

		/// <summary>
		/// Gets the name of the recorded event, or an empty string if there is none.
		/// </summary>
		public string EventName
		{
			get { return Event != null ? Event.Name : string.Empty; }
		}
	}

	/// <summary>EventArgs for the EventRecorder.EventRecorded event.</summary>
	public class EventRecorderEventArgs : EventArgs
	{
		/// <summary>Gets or sets the event.</summary>
		public EventInvocation Event { get; set; }
	}
}
