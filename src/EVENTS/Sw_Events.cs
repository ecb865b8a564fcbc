/*
 * Carries game events as GameEvent objects, each holding an event kind, a target string and an
 * optional dfControl, and dispatches them through the lazily created CEvents instance. Listeners
 * subscribe per event class with AddListener. They are stored as untyped wrappers in one multicast
 * delegate per class, and they run when Raise is called with an instance of exactly that class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EVENTS
{
		public class GameEvent
		{
				private GameEventType _gameEvent;
				private string _target;
				private dfControl _control;
		
				public GameEvent() 
				{
						// A parameterless event defaults to GameEventType.Close.
						_gameEvent = GameEventType.Close;
				}
				public GameEvent(GameEventType e) 
				{
						_gameEvent = e;
				}
		
				public GameEvent(GameEventType e, string target) { 
						_gameEvent = e;
						_target = target;
				}
 
				public GameEvent(GameEventType e, string target, dfControl controlSource) 
				{
						_gameEvent = e;
						_target = target;
						_control = controlSource;
				}

				public GameEventType gameEvent { get{return _gameEvent;} set{ _gameEvent = value;} }
				public string target { get{return _target;} set{ _target = value;} }
				public dfControl control { get{return _control;} set{ _control = value;} }
		}
 
		public class CEvents 
		{
 
				static CEvents instanceInternal;

		private delegate void EventDelegate (GameEvent e);
		public delegate void EventDelegate<T>(T e) where T : GameEvent;

		/// <summary>
		/// One combined delegate per event class; the key is removed when its last listener is
		/// removed.
		/// </summary>
		private Dictionary<Type, EventDelegate> delegates = new Dictionary<Type, EventDelegate> ();
		/// <summary>
		/// Maps each caller's typed delegate to the wrapper built for it, so RemoveListener can
		/// subtract that same wrapper instance from the combined delegate.
		/// </summary>
		private Dictionary<Delegate, EventDelegate> delegateLookup = new Dictionary<Delegate, EventDelegate> ();

		static CEvents ()
				{
				}
		
		public CEvents () { }

                
        public static CEvents instance 
		{
			get 
			{
			    if (instanceInternal == null) 
			    {
			       instanceInternal = new CEvents();
    			}
			    return instanceInternal;
			}
        }

		public void AddListener<T>(EventDelegate<T> del) where T : GameEvent
		{
			// Adding the same delegate twice is ignored, so a listener runs once per Raise.
			if (delegateLookup.ContainsKey(del))
			{
				return;
			}
			// Wraps the typed handler so all handlers share one signature; the cast to T holds
			// because Raise only calls the delegate stored under the event's own runtime type.
			EventDelegate internalDelegate = (e) => del((T)e);
        	delegateLookup[del] = internalDelegate;

        	EventDelegate tempDel;
        	if (delegates.TryGetValue(typeof(T), out tempDel))
        	{
            	delegates[typeof(T)] = tempDel += internalDelegate;
        	}
        	else
        	{
            	delegates[typeof(T)] = internalDelegate;
        	}
		}

		public void RemoveListener<T>(EventDelegate<T> del) where T : GameEvent
		{
			EventDelegate internalDelegate;
			if (delegateLookup.TryGetValue(del, out internalDelegate))
			{
				EventDelegate tempDel;
				if (delegates.TryGetValue(typeof(T), out tempDel))
				{
					tempDel -= internalDelegate;
					// Subtracting the last wrapper leaves null, and dropping the key then makes
					// Raise find nothing for this class.
					if (tempDel == null)
					{
						delegates.Remove(typeof(T));
					}
					else
					{
						delegates[typeof(T)] = tempDel;
					}
				}      

				delegateLookup.Remove(del);
			}
		}
 
		public void Raise(GameEvent e) 
		{
			EventDelegate del;
			// Lookup uses the exact runtime type, so a listener added for GameEvent is not called
			// when an instance of a subclass is raised.
			if (delegates.TryGetValue(e.GetType(), out del))
			{
				del(e);
			}
		}
 	}
}
