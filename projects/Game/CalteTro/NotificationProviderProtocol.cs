namespace CalteTro {
	/// <summary>
	/// Push protocol a notification provider registers with.
	/// </summary>
	public enum NotificationProviderProtocol {
		C2Dm
	}
}
