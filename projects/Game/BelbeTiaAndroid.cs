/*
 * Bridges Unity to Java-side device-info and location objects through Unity's JNI wrappers and
 * offers them as location and device-info providers. Awake fetches the current activity, obtains
 * each Java singleton, hands it that activity as context, then registers this component with the
 * location and account managers under the key "Android". Every later member makes one Java call,
 * logs it and falls back to an empty string or false when the Java object is missing or the call
 * throws. The first read of Instance creates a persistent GameObject, and since AddComponent runs
 * Awake at once, setup and registration happen during that read.
 */
using UnityEngine;
using CalteTro;

public class BelbeTiaAndroid : MonoBehaviour, ILocationServiceProvider, IDeviceInfoProvider
{
	protected string LocationData = string.Empty;

	#region singleton

	private static BelbeTiaAndroid _instance = null;
	public static BelbeTiaAndroid Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject singleton = new GameObject();
				_instance = singleton.AddComponent<BelbeTiaAndroid>();
				singleton.name = "(singleton) " + typeof(BelbeTiaAndroid).ToString();
				DontDestroyOnLoad(singleton);
			}

			return _instance;
		}
	}

	#endregion

	private void Awake()
	{
		Debug.Log ("AndroidCalteTro:Awake");
		// All setup shares one try block, so a failure at any step skips the rest, including both
		// registrations; the provider then stays unregistered and every Java field after the
		// failing step stays null.
		try
		{
			//find the activity
			activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

			Debug.Log("AndroidCalteTro:activityContext");
			//find the context
			context = activityClass.GetStatic<AndroidJavaObject>("currentActivity");

			//find deviceInfo
			deviceClass = new AndroidJavaClass("com.taltelor.belbetia.DeviceInfo");
			if (deviceClass != null)
			{
				Debug.Log("AndroidCalteTro:deviceInfo");
				deviceInfo = deviceClass.CallStatic<AndroidJavaObject> ("instance");
				// The activity fetched above is passed in here, so context must be read before
				// either Java object is set up.
				deviceInfo.Call("setContext", context);
			}

			locationClass=new AndroidJavaClass("com.taltelor.belbetia.LocationService");
			if (locationClass != null)
			{
				Debug.Log("AndroidCalteTro:locationService");
				locationService = locationClass.CallStatic<AndroidJavaObject> ("instance");
				locationService.Call("setContext", context);
			}

			// Registration comes last, so the managers only see this provider once both Java
			// objects were obtained without an exception.
			LocationManagerUnity.Instance.AddLocationServiceProvider("Android", this);
			AccountManagerUnity.Instance.AddDeviceInfoProvider("Android", this);
		}
		catch (System.Exception ex)
		{
			Debug.LogError (ex.Message);
		}
	}

	public string GetDeviceInfo()
	{
		Debug.Log ("AndroidCalteTro:GetDeviceInfo");
		try
		{
			if (deviceInfo != null)
			{
				Debug.Log("AndroidCalteTro:GetDeviceInfo");
				
				string info = deviceInfo.Call<string>("getDeviceInfo");
				Debug.Log("AndroidCalteTro:GetDeviceInfo:"+info);
				return info;
			}
		}
		catch (System.Exception ex)
		{
			Debug.LogError (ex.Message);
		}
		
		return string.Empty;
	}

	public string LastLocation
	{
		get
		{
			Debug.Log ("AndroidCalteTro:GetLastLocation");
			try
			{
				if (locationService != null)
				{
					string lastLocation = locationService.Call<string>("getLastLocation");
					Debug.Log("AndroidCalteTro:GetLastLocation:"+lastLocation);
					return lastLocation;
				}
			}
			catch (System.Exception ex)
			{
				Debug.LogError (ex.Message);
			}
			
			return string.Empty;
		}
	}
	
	public string LastCoordinates
	{
		get
		{
			Debug.Log ("AndroidCalteTro:getLastCoordinates");
			try
			{
				if (locationService != null)
				{
					string coordinates = locationService.Call<string>("getLastCoordinates");
					Debug.Log("AndroidCalteTro:getLastCoordinates:"+coordinates);
					
					return coordinates;
				}
			}
			catch (System.Exception ex)
			{
				Debug.LogError (ex.Message);
			}
			
			return string.Empty;
		}
	}
	
	/// <summary>
	/// Queues the Java updateLocation call on the Android UI thread through runOnUiThread and
	/// returns without waiting for it; the outcome is seen only later through IsLocationUpdated and
	/// the Last getters. An empty mode is passed through as is.
	/// </summary>
	public void UpdatedLocation(string mode = "")
	{
		Debug.Log ("AndroidCalteTro:GetCurrentLocation");
		try
		{
			// Awake sets context before locationService, so a non-null locationService means
			// context is usable here.
			if (locationService != null)
			{
				context.Call("runOnUiThread", new AndroidJavaRunnable(() => {
					locationService.Call("updateLocation", mode);
				}));
			}
		}
		catch (System.Exception ex)
		{
			Debug.LogError (ex.Message);
		}
	}

	public bool IsLocationUpdated
	{
		get
		{
			Debug.Log ("AndroidCalteTro:IsLocationUpdated");
			try
			{
				if (locationService != null)
				{
					bool isLocationUpdated = locationService.Call<bool>("isLocationUpdated");
					Debug.Log("AndroidCalteTro:isLocationUpdated:"+isLocationUpdated);
					return isLocationUpdated;
				}
			}
			catch (System.Exception ex)
			{
				Debug.LogError (ex.Message);
			}
			
			return false;
		}
	}

	public string GetLocationFromLatLon(double latitude, double longitude)
	{
		Debug.Log ("AndroidCalteTro:getLocationFromLatLon");
		try
		{
			if (locationService != null)
			{
				// A missing service and a thrown exception both give an empty string, so callers
				// cannot tell them apart.
				string location = locationService.Call<string>("getLocationFromLatLon", latitude, longitude);
				Debug.Log("AndroidCalteTro:getLocationFromLatLon:"+location);
				
				return location;
			}
		}
		catch (System.Exception ex)
		{
			Debug.LogError (ex.Message);
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Set only in Awake; each stays null if Awake threw before reaching it, which is why the
	/// members check deviceInfo or locationService first.
	/// </summary>
	private AndroidJavaObject locationService;
	private AndroidJavaClass activityClass;
	private AndroidJavaClass deviceClass;
	private AndroidJavaClass locationClass;
	private AndroidJavaObject deviceInfo;
	private AndroidJavaObject context;
}
