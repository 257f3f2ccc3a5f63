namespace CalteTro.EventSystem {
	/// <summary>
	/// A named event with an optional string parameter (string.Empty when none is given).
	/// </summary>
	public class GameEvent {
		public string EventName { get; private set; }
		public string EventParameter { get; private set; }

		public GameEvent(string name) : this(name, string.Empty) {
		}

		public GameEvent(string name, string parameter) {
			EventName = name;
			EventParameter = parameter;
		}
	}
}
