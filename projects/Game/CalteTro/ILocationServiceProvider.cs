namespace CalteTro {
	/// <summary>
	/// The phone's location service, as LocationManagerUnity uses it.
	/// </summary>
	public interface ILocationServiceProvider {
		string LastLocation { get; }
		string LastCoordinates { get; }
		bool IsLocationUpdated { get; }
		void UpdatedLocation(string mode);
		string GetLocationFromLatLon(double latitude, double longitude);
	}
}
