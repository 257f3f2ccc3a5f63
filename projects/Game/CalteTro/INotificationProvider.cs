namespace CalteTro {
	/// <summary>
	/// Push registration details and local notifications, as AccountManagerUnity uses them.
	/// </summary>
	public interface INotificationProvider {
		string ServerId { get; }
		string TokenId { get; }
		string Context { get; }
		NotificationProviderProtocol Protocol { get; }
		void ShowLocalNotification(string title, string message);
		int ScheduleLocalNotification(string title, string message, int msec);
		void CancelScheduledLocalNotification(int notificationId);
		void CancelAllScheduledLocalNotifications();
	}
}
