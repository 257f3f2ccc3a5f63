/*
 * Exposes native iOS functions, linked into the player and reached through P/Invoke, as the same
 * location and device-info providers used on Android. Each member calls one native function,
 * converts any returned C string pointer to a managed string, logs it and falls back to an empty
 * string or false if the call throws. Instance creates a persistent GameObject on first read;
 * Awake only logs, so nothing here registers the component with any manager.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using CalteTro;

public class BelbeTiaIOS : MonoBehaviour, ILocationServiceProvider, IDeviceInfoProvider
{
	/// <summary>
	/// __Internal binds these to functions statically linked into the app rather than to a separate
	/// library; the IntPtr returns point to native strings.
	/// </summary>
	[DllImport ("__Internal")]
	public static extern System.IntPtr getDeviceInfo();
	[DllImport ("__Internal")]
	public static extern void updateLocation();
	[DllImport ("__Internal")]
	public static extern System.IntPtr getLastLocation();
	[DllImport ("__Internal")]
	public static extern System.IntPtr getLastCoordinates();
	[DllImport ("__Internal")]
	public static extern bool isLocationUpdated();
	[DllImport ("__Internal")]
	public static extern System.IntPtr getLocationFromLatLon(double latitude, double longitude);
	
	protected string LocationData = string.Empty;
	
	#region singleton

	private static BelbeTiaIOS _instance = null;
	public static BelbeTiaIOS Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject singleton = new GameObject();
				_instance = singleton.AddComponent<BelbeTiaIOS>();
				singleton.name = "(singleton) " + typeof(BelbeTiaIOS).ToString();
				DontDestroyOnLoad(singleton);
			}
			
			return _instance;
		}
	}
	
	#endregion
	
	private void Awake()
	{
		Debug.Log ("iOSCalteTro:Awake");
	}

	public string GetDeviceInfo()
	{
		Debug.Log ("iOSCalteTro:GetDeviceInfo");
		try
		{
			// PtrToStringAuto copies the native string into a managed one; a zero pointer gives
			// null rather than empty, so the empty fallback below applies only to exceptions.
			string info = Marshal.PtrToStringAuto(getDeviceInfo());
			Debug.Log("iOSCalteTro:GetDeviceInfo:"+info);
			return info;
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
			Debug.Log ("iOSCalteTro:GetLastLocation");
			try
			{
				string lastLocation = Marshal.PtrToStringAuto(getLastLocation());
				Debug.Log("iOSCalteTro:GetLastLocation:"+lastLocation);
				return lastLocation;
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
			Debug.Log ("iOSCalteTro:getLastCoordinates");
			try
			{
				string coordinates = Marshal.PtrToStringAuto(getLastCoordinates());
				Debug.Log("iOSCalteTro:getLastCoordinates:"+coordinates);
				
				return coordinates;
			}
			catch (System.Exception ex)
			{
				Debug.LogError (ex.Message);
			}
			
			return string.Empty;
		}
	}

	public string GetLocationFromLatLon(double latitude, double longitude)
	{
		Debug.Log ("iOSCalteTro:getLocationFromLatLon");
		try
		{
			string location = Marshal.PtrToStringAuto(getLocationFromLatLon(latitude, longitude));
			Debug.Log("iOSCalteTro:getLocationFromLatLon:"+location);
			
			return location;
		}
		catch (System.Exception ex)
		{
			Debug.LogError (ex.Message);
		}
		
		return string.Empty;
	}

	/// <summary>
	/// mode is not passed to the native updateLocation, which takes no arguments; results are only
	/// visible through IsLocationUpdated and the Last getters.
	/// </summary>
	public void UpdatedLocation(string mode)
	{
		Debug.Log ("iOSCalteTro:GetCurrentLocation");
		try
		{
			updateLocation();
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
			Debug.Log ("iOSCalteTro:IsLocationUpdated");
			try
			{
				// Native failures that do not raise a managed exception come back as whatever bool
				// the native side returns; false here is the fallback only for a thrown call.
				bool updated = isLocationUpdated();
				Debug.Log("iOSCalteTro:isLocationUpdated:"+updated);
				return updated;
			}
			catch (System.Exception ex)
			{
				Debug.LogError (ex.Message);
			}
			
			return false;
		}
	}
}
