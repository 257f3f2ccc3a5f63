// Stands in for Stan's Assets plugins: SA_Singleton, Google Cloud Messaging registration and local
// notifications. Push is not rebuilt: registration gives a new token; notifications are printed
// when shown or, scheduled, when due (measured in game time).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>One component of type T, found in the scene or made on its own object, kept across scenes.</summary>
public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T _instance;

	public static T Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (T)FindObjectOfType(typeof(T)) ?? new GameObject(typeof(T).Name).AddComponent<T>();
				DontDestroyOnLoad(_instance.gameObject);
			}
			return _instance;
		}
	}
}

public class GP_GCM_RegistrationResult
{
	public GP_GCM_RegistrationResult(bool isSuccess) { this.isSuccess = isSuccess; }
	public bool isSuccess { get; private set; }
}

public class GoogleCloudMessageService : SA_Singleton<GoogleCloudMessageService>
{
	public static event Action<GP_GCM_RegistrationResult> ActionCMDRegistrationResult;

	bool _initialized;

	public string registrationId { get; private set; }

	public void InitPushNotifications() { _initialized = true; }

	/// <summary>Fails before InitPushNotifications. Handlers of destroyed objects (earlier sessions) are skipped.</summary>
	public void RgisterDevice()
	{
		if (_initialized) registrationId = Guid.NewGuid().ToString("N");
		Debug.Log("Push registration: " + (_initialized ? "token " + registrationId : "not initialised"));
		if (ActionCMDRegistrationResult == null) return;
		GP_GCM_RegistrationResult result = new GP_GCM_RegistrationResult(_initialized);
		foreach (Action<GP_GCM_RegistrationResult> handler in ActionCMDRegistrationResult.GetInvocationList())
			if (!(handler.Target is UnityEngine.Object) || (UnityEngine.Object)handler.Target != null) handler(result);
	}
}

public class UM_NotificationController : SA_Singleton<UM_NotificationController>
{
	readonly Dictionary<int, KeyValuePair<float, string>> _scheduled = new Dictionary<int, KeyValuePair<float, string>>();
	int _lastId;

	public void ShowNotificationPoup(string title, string message)
	{
		Debug.Log("Local notification: " + title + ": " + message);
	}

	/// <summary>Shown msec milliseconds of game time from now; returns its id.</summary>
	public int ScheduleLocalNotification(string title, string message, int msec)
	{
		_scheduled[++_lastId] = new KeyValuePair<float, string>(Time.time + msec / 1000f, title + ": " + message);
		return _lastId;
	}

	public void CancelLocalNotification(int id) { _scheduled.Remove(id); }

	public void CancelAllLocalNotifications() { _scheduled.Clear(); }

	void Update()
	{
		foreach (int id in new List<int>(_scheduled.Keys))
			if (_scheduled[id].Key <= Time.time)
			{
				Debug.Log("Local notification: " + _scheduled[id].Value);
				_scheduled.Remove(id);
			}
	}
}
