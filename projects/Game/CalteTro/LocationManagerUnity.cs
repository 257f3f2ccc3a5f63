using UnityEngine;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace CalteTro {
	/// <summary>
	/// Keeps the phone's location provider and posts located activities through AccountManagerUnity.
	/// </summary>
	public class LocationManagerUnity : MonoBehaviour {

		#region singleton

		protected static bool _applicationIsQuitting = false;

		protected LocationManagerUnity() {}

		private void Awake ()
		{
			// Delete this instance if there is another one
			GameObject singleton = GameObject.Find ("(singleton) " + typeof (LocationManagerUnity).ToString());
			if (singleton != null && singleton != this.gameObject) {
				Destroy (this.gameObject);
			}
		}

		public virtual void OnApplicationQuit()
		{
			_instance = null;
			_applicationIsQuitting = true;
		}

		protected static LocationManagerUnity _instance;
		public static LocationManagerUnity Instance {
			get {
				if (_applicationIsQuitting) {
					Debug.LogWarning("[Singleton] Instance 'LocationManagerUnity'" +
					                 " already destroyed on application quit." +
					                 " Won't create again - returning null.");
					return null;
				}

				if (_instance == null) {
					var singletonObject =  "(singleton) " + typeof(LocationManagerUnity).ToString();
					var gameObject = GameObject.Find(singletonObject);
					if (gameObject == null) {
						gameObject = new GameObject();
						gameObject.name = singletonObject;
					}
					DontDestroyOnLoad(gameObject);
					_instance = (LocationManagerUnity) FindObjectOfType(typeof(LocationManagerUnity));

					if (_instance == null) {
						_instance = gameObject.AddComponent<LocationManagerUnity>();
					}
				}

				return _instance;
			}
		}
		#endregion

		protected Dictionary<string, ILocationServiceProvider> _locationServiceProviders = new Dictionary<string, ILocationServiceProvider>();
		protected string _currentLocationServiceProvider = "";

		/// <summary>
		/// Keeps the provider as the current one and asks it for a location.
		/// </summary>
		public void AddLocationServiceProvider(string providerName, ILocationServiceProvider provider)
		{
			Debug.Log ("AddLocationServiceProvider: providerName=" + providerName);
			_currentLocationServiceProvider = providerName;
			_locationServiceProviders [providerName] = provider;
			provider.UpdatedLocation ("");
		}

		/// <summary>
		/// The current provider's last coordinates, "" without a provider.
		/// </summary>
		public string GetLastCoordinates() {
			if (_locationServiceProviders.ContainsKey (_currentLocationServiceProvider)) {
				return _locationServiceProviders [_currentLocationServiceProvider].LastCoordinates;
			}
			return "";
		}

		/// <summary>
		/// Posts an activity of the given type with the data, the description and the coordinates
		/// (the account server manager adds the account, device and app ids).
		/// </summary>
		public void SubmitLocation(string type, Dictionary<string, string> data, string description = "") {
			var activity = new Dictionary<string, string> (data);
			activity ["type"] = type;
			activity ["description"] = description;
			activity ["location"] = GetLastCoordinates ();

			var pairs = new List<string> ();
			foreach (var pair in activity) {
				pairs.Add (pair.Key + "=" + pair.Value);
			}
			AccountManagerUnity.Instance.SetActivityData (string.Join (";", pairs.ToArray ()));
		}

		/// <summary>
		/// Posts the device's network (IPv4) address as an activity.
		/// </summary>
		public void SubmitIPAddress() {
			string address = "";
			try {
				foreach (IPAddress ip in Dns.GetHostAddresses (Dns.GetHostName ())) {
					if (ip.AddressFamily == AddressFamily.InterNetwork) {
						address = ip.ToString ();
						break;
					}
				}
			} catch (System.Exception ex) {
				Debug.LogError (ex.Message);
			}
			SubmitLocation ("IPAddress", new Dictionary<string, string> { {"action" , "ip_address"} , {"ip_address" , address} });
		}
	}
}
