using System;
using System.Collections.Generic;
using UnityEngine;

namespace jalmebex
{
	/// <summary>
	/// Named game events: listeners register an Action under an event name, and a broadcast of
	/// that name calls each of them. Listeners are also kept by the object that owns the delegate,
	/// so an object can drop all of its registrations at once when it is destroyed.
	/// </summary>
	public class GameEventManager : MonoBehaviour
	{
		private static GameEventManager _instance;
		public static GameEventManager Instance { get { return _instance; } }

		private Dictionary<string, List<Action>> _listenersByEvent = new Dictionary<string, List<Action>>();
		private Dictionary<object, HashSet<string>> _eventsByListener = new Dictionary<object, HashSet<string>>();

		private void Awake()
		{
			_instance = this;
		}

		public void RegisterListener(string eventName, Action listener)
		{
			List<Action> listeners;
			if (!_listenersByEvent.TryGetValue(eventName, out listeners))
			{
				listeners = new List<Action>();
				_listenersByEvent.Add(eventName, listeners);
			}
			listeners.Add(listener);

			if (listener.Target != null)
			{
				HashSet<string> events;
				if (!_eventsByListener.TryGetValue(listener.Target, out events))
				{
					events = new HashSet<string>();
					_eventsByListener.Add(listener.Target, events);
				}
				events.Add(eventName);
			}
		}

		/// <summary>
		/// Registers only when an event name is given, so optional event fields can be left empty.
		/// </summary>
		public void TryRegisterListener(string eventName, Action listener)
		{
			if (!string.IsNullOrEmpty(eventName))
				RegisterListener(eventName, listener);
		}

		/// <summary>
		/// Removes every listener whose delegate belongs to the given object.
		/// </summary>
		public void UnregisterListenerObjectFromAllEvents(object listenerObject)
		{
			HashSet<string> events;
			if (!_eventsByListener.TryGetValue(listenerObject, out events))
				return;

			_eventsByListener.Remove(listenerObject);
			foreach (string eventName in events)
			{
				_listenersByEvent[eventName].RemoveAll(l => ReferenceEquals(l.Target, listenerObject));
			}
		}

		/// <summary>
		/// Calls the listeners registered for the event when the broadcast starts. One unregistered
		/// by an earlier listener in the same broadcast is skipped.
		/// </summary>
		public void BroadcastEvent(string eventName)
		{
			List<Action> listeners;
			if (!_listenersByEvent.TryGetValue(eventName, out listeners))
				return;

			foreach (Action listener in listeners.ToArray())
			{
				if (listeners.Contains(listener))
					listener();
			}
		}

		/// <summary>
		/// Broadcasts only when an event name is given.
		/// </summary>
		public void TryBroadcastEvent(string eventName)
		{
			if (!string.IsNullOrEmpty(eventName))
				BroadcastEvent(eventName);
		}
	}
}
