using System;
using System.Collections.Generic;

namespace CalteTro.EventSystem {
	/// <summary>
	/// Event hub: Raise calls at once, in the order added, the listeners of the event's type.
	/// Listeners added during a Raise wait for the next one; removed ones are not called again.
	/// </summary>
	public class Events {
		public delegate void EventDelegate<T>(T e) where T : GameEvent;

		class Listener {
			public Delegate Handler;
			public Action<GameEvent> Call;
			public bool Removed;
		}

		static Events _instance;
		public static Events instance {
			get {
				if (_instance == null) {
					_instance = new Events();
				}
				return _instance;
			}
		}

		readonly Dictionary<Type, List<Listener>> _listeners = new Dictionary<Type, List<Listener>>();

		public void AddListener<T>(EventDelegate<T> del) where T : GameEvent {
			List<Listener> list;
			if (!_listeners.TryGetValue(typeof(T), out list)) {
				list = new List<Listener>();
				_listeners[typeof(T)] = list;
			}
			if (list.Exists(l => l.Handler.Equals(del))) {
				return;
			}
			list.Add(new Listener { Handler = del, Call = e => del((T)e) });
		}

		public void RemoveListener<T>(EventDelegate<T> del) where T : GameEvent {
			List<Listener> list;
			if (_listeners.TryGetValue(typeof(T), out list)) {
				int index = list.FindIndex(l => l.Handler.Equals(del));
				if (index >= 0) {
					list[index].Removed = true;
					list.RemoveAt(index);
				}
			}
		}

		public void Raise(GameEvent e) {
			List<Listener> list;
			if (_listeners.TryGetValue(e.GetType(), out list)) {
				foreach (Listener listener in list.ToArray()) {
					if (!listener.Removed) {
						listener.Call(e);
					}
				}
			}
		}
	}
}
