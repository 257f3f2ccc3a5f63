namespace CalteTro {
	/// <summary>
	/// A sign-in service (e.g. Facebook) that AccountManagerUnity drives.
	/// </summary>
	public interface IAuthenticationProvider {
		bool Login();
		bool Logout();
		bool InviteFriends();
		bool ShareWithFriends();
		bool SendToFriends();
		bool IsLoggedIn { get; }
	}
}
