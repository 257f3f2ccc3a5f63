using UnityEngine;
using System.Collections.Generic;
using BelbeTia;
using BelbeTia.AnalyticsServer;
using UnityEngine.UI;

namespace CalteTro {
	/// <summary>
	/// Wrapper for ZalneNia web services API Server API.
	/// </summary>
	public class AnalyticsManagerUnity : MonoBehaviour {	

		#region singleton

		private static bool applicationIsQuitting = false;


		protected AnalyticsManagerUnity() {
			this.ViewabilityExtra = new List<string>();
		}
		
		/// <summary>
		/// Unity lifecycle method
		/// </summary>
		private void Awake ()	
		{
			Debug.Log ("AnalyticsServerUnity awake  " + this.serverURL);

			// Delete this instance if there is another one	
			GameObject singleton = GameObject.Find ("(singleton) " + typeof (AnalyticsManagerUnity).ToString());
			if (singleton != null && singleton != this.gameObject) {
				Destroy (this.gameObject);
			} else { // otherwise initialize
				// Only the first surviving instance builds the server manager; a destroyed
				// duplicate leaves it null.
				if (this.analyticsServerManager == null) {
					this.analyticsServerManager = new AnalyticsServerManager (this.serverURL, this.urlPath, this.userName, this.password, this.appId);
				}
			}
		}
		
		void Start() {
		}
		
		/// <summary>
		/// Unity lifecycle method
		/// </summary>
		void Update ()
		{
			// Ids are copied every frame so that the ad measurements carry the current account
			// after login or logout.
			this.analyticsServerManager.AccountId = AccountManagerUnity.Instance.AccountId;
			this.analyticsServerManager.DeviceId = AccountManagerUnity.Instance.DeviceId;
			this.analyticsServerManager.ViewabilityExtra = this.ViewabilityExtra;
			// Exposure time builds up from the frame delta, so measurement stops while Update is
			// not running.
			this.analyticsServerManager.MeasureAdsExposure ( Time.deltaTime );
		}
		
		/// <summary>
		/// Unity lifecycle method, called when the game is closed
		/// </summary>
		public virtual void OnApplicationQuit()
		{
			// release reference on exit
			_instance = null;
			applicationIsQuitting = true;
		}
		
		/// <summary>
		/// Unity lifecycle method, called when the game object is destroyed
		/// </summary>
		public void OnDestroy()
		{
		}

		private AnalyticsServerManager analyticsServerManager;

		/// <summary>
		/// Static singleton property
		/// </summary>
		private static AnalyticsManagerUnity _instance;
		public static AnalyticsManagerUnity Instance {
			get {
				if (applicationIsQuitting) {
					Debug.LogWarning("[Singleton] Instance 'AnalyticsManagerUnity'" +
					                 " already destroyed on application quit." +
					                 " Won't create again - returning null.");
					return null;
				}

				if (_instance == null) {
					// Search for existing instance.
					var singletonObject =  "(singleton) " + typeof(AnalyticsManagerUnity).ToString();
					var gameObject = GameObject.Find(singletonObject);
					if (gameObject == null) {
						gameObject = new GameObject();
						gameObject.name = singletonObject;
					}
					DontDestroyOnLoad(gameObject);
					_instance = (AnalyticsManagerUnity) FindObjectOfType(typeof(AnalyticsManagerUnity));
					
					// Add new instance if needed.
					if (_instance == null) {
						_instance = gameObject.AddComponent<AnalyticsManagerUnity>();
					}
				}
				return _instance;
			}
		}
		#endregion

		public string serverURL = "";
		public string userName = "";
		public string password = "";
		public string urlPath = "";
		public string appId = "";

		public List<string> ViewabilityExtra {
			get;
			set;
		}

		/// <summary>
		/// Registers the ad object.
		/// </summary>
		/// <param name="adObject">Ad object.</param>
		public void RegisterAdObject (IAdObject adObject)
		{		
			// The ad object must also implement IMeasuredAd, otherwise the cast throws
			// InvalidCastException.
			this.analyticsServerManager.RegisterMeasuredAd((IMeasuredAd)adObject);
		}		
		
		/// <summary>
		/// Unregisters the ad object.
		/// </summary>
		/// <param name="adObject">Ad object.</param>
		public void UnregisterAdObject (IAdObject adObject)
		{
			this.analyticsServerManager.UnRegisterMeasuredAd((IMeasuredAd)adObject);
		}
	}
}
