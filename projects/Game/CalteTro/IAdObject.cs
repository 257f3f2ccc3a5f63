namespace CalteTro {
	/// <summary>
	/// A scene object showing the ad server's media for its inventory (see AdManagerUnity).
	/// </summary>
	public interface IAdObject {
		string InventoryId { get; }
		void SetMedia(byte[] media, string assignmentId);
	}
}
