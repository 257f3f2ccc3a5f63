/*
 * Keeps one persistent ad server client and the scene ad objects that registered with it. A
 * "PollAdServer" game event sends one assignment request per distinct inventory id, tagged with
 * Tags and the current account id. Each frame, Update collects finished responses and passes the
 * media and assignment id to every registered object with that inventory. Clear empties both the
 * object list and the client's assignments, and SaveSession persists the client's session, which
 * also happens on quit.
 */
using UnityEngine;
using System.Collections.Generic;
using BelbeTia.AdServer;
using CalteTro.EventSystem;

namespace CalteTro {
	/// <summary>
	/// Wrapper for the ad server: fetches, on "PollAdServer", the media of each registered ad
	/// object's inventory and hands it to the ad object once downloaded.
	/// </summary>
	public class AdManagerUnity : MonoBehaviour {

		#region singleton

		protected static bool _applicationIsQuitting = false;

		/// <summary>
		/// Tags is created here, before Awake runs. The property has no public setter, so callers
		/// change the list's contents rather than replacing it.
		/// </summary>
		protected AdManagerUnity() {
			this.Tags = new List<string>();
		}

		private void Awake ()
		{
			Debug.Log ("AdManagerUnity awake " + this.ServerURL);

			// Delete this instance if there is another one
			GameObject singleton = GameObject.Find ("(singleton) " + typeof (AdManagerUnity).ToString());
			// The instance made by Instance lives on the object with this name, so only a copy on
			// some other object is destroyed; that copy never builds a client or adds a listener.
			if (singleton != null && singleton != this.gameObject) {
				Destroy (this.gameObject);
			} else {
				_adServerManager = new AdServerManager(this.ServerURL, this.URLPath, this.UserName, this.Password, Utilities.StoragePath, this.AppId);
				Events.instance.AddListener<GameEvent>(this.OnGameEvent);
			}
		}

		void Update ()
		{
			foreach (string inventoryId in _adServerManager.processResponses()) {
				byte[] media = _adServerManager.GetMediaForInventory(inventoryId);
				// An inventory without media is skipped, and its objects keep their current
				// texture.
				if (media == null) {
					continue;
				}
				string assignmentId = _adServerManager.GetAssignmentForInventory(inventoryId);
				// Iterating a copy lets objects register or unregister during SetMedia without
				// breaking the loop.
				foreach (IAdObject adObject in _adObjects.ToArray()) {
					if (adObject.InventoryId == inventoryId) {
						adObject.SetMedia(media, assignmentId);
					}
				}
			}
		}

		public virtual void OnApplicationQuit()
		{
			// From here on, Instance returns null instead of building a new manager during
			// shutdown, which is why AdObject.OnDestroy checks for null.
			_instance = null;
			_applicationIsQuitting = true;

			this.SaveSession();
		}

		public void OnDestroy()
		{
			Events.instance.RemoveListener<GameEvent>(this.OnGameEvent);
		}

		protected static AdManagerUnity _instance;
		public static AdManagerUnity Instance {
			get {
				if (_applicationIsQuitting) {
					Debug.LogWarning("[Singleton] Instance 'AdManagerUnity'" +
					                 " already destroyed on application quit." +
					                 " Won't create again - returning null.");
					return null;
				}

				if (_instance == null) {
					var singletonObject =  "(singleton) " + typeof(AdManagerUnity).ToString();
					var gameObject = GameObject.Find(singletonObject);
					if (gameObject == null) {
						gameObject = new GameObject();
						gameObject.name = singletonObject;
					}
					DontDestroyOnLoad(gameObject);
					_instance = (AdManagerUnity) FindObjectOfType(typeof(AdManagerUnity));

					if (_instance == null) {
						_instance = gameObject.AddComponent<AdManagerUnity>();
					}
				}

				return _instance;
			}
		}
		#endregion

		public string ServerURL = "";
		public string URLPath = "";
		public string UserName = "";
		public string Password = "";
		public string AppId = "";

		/// <summary>
		/// Tags sent with each assignment request (competition, fixture, team).
		/// </summary>
		public List<string> Tags { get; private set; }

		protected AdServerManager _adServerManager;
		protected List<IAdObject> _adObjects = new List<IAdObject>();

		public void RegisterAdObject(IAdObject adObject) {
			_adObjects.Add(adObject);
		}

		public void UnregisterAdObject(IAdObject adObject) {
			_adObjects.Remove(adObject);
		}

		/// <summary>
		/// Forgets the ad objects and the loaded assignments (called on each scene load).
		/// </summary>
		public void Clear() {
			_adObjects.Clear();
			_adServerManager.Clear();
		}

		public void SaveSession() {
			_adServerManager.SaveSession();
		}

		protected void OnGameEvent(GameEvent e) {
			if (e.EventName == "PollAdServer") {
				_adServerManager.UserId = AccountManagerUnity.Instance.AccountId;
				var requested = new List<string>();
				foreach (IAdObject adObject in _adObjects) {
					// requested holds the inventory ids already asked for in this poll, so objects
					// sharing an inventory cause a single request. For example, objects on A, A
					// and B give two GetAssignment calls, and Update later hands A's media to both
					// A objects.
					if (!requested.Contains(adObject.InventoryId)) {
						requested.Add(adObject.InventoryId);
						_adServerManager.GetAssignment(adObject.InventoryId, this.Tags);
					}
				}
			}
		}
	}
}
