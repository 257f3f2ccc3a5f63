/*
 * Wraps a RegistryManager built on the storage path as a persistent singleton, so any script can
 * read and write string values grouped by section, such as "asset_<id>" or "fixture_<id>". Values
 * are saved through SaveSession, which also runs when the application quits.
 */
using UnityEngine;
using BelbeTia.Utils;

namespace CalteTro {
	/// <summary>
	/// The game's local registry (sections of string key/values) kept under Utilities.StoragePath.
	/// </summary>
	public class RegistryManagerUnity : MonoBehaviour {

		#region singleton

		protected static bool _applicationIsQuitting = false;

		protected RegistryManagerUnity() {}

		private void Awake ()
		{
			// Delete this instance if there is another one
			GameObject singleton = GameObject.Find ("(singleton) " + typeof (RegistryManagerUnity).ToString());
			// Only a copy on an object other than the named singleton object is destroyed. The
			// kept one creates the registry, so GetLocalProperty and SetLocalProperty need Awake
			// to have run.
			if (singleton != null && singleton != this.gameObject) {
				Destroy (this.gameObject);
			} else {
				_registryManager = new RegistryManager(null, null, null, Utilities.StoragePath);
			}
		}

		public virtual void OnApplicationQuit()
		{
			_instance = null;
			_applicationIsQuitting = true;

			this.SaveSession();
		}

		protected static RegistryManagerUnity _instance;
		public static RegistryManagerUnity Instance {
			get {
				// After OnApplicationQuit this getter returns null and will not recreate the
				// manager.
				if (_applicationIsQuitting) {
					Debug.LogWarning("[Singleton] Instance 'RegistryManagerUnity'" +
					                 " already destroyed on application quit." +
					                 " Won't create again - returning null.");
					return null;
				}

				if (_instance == null) {
					var singletonObject =  "(singleton) " + typeof(RegistryManagerUnity).ToString();
					var gameObject = GameObject.Find(singletonObject);
					if (gameObject == null) {
						gameObject = new GameObject();
						gameObject.name = singletonObject;
					}
					DontDestroyOnLoad(gameObject);
					// A manager already placed in a scene is reused if found. Otherwise one is
					// added to the named object, and its Awake then builds the registry.
					_instance = (RegistryManagerUnity) FindObjectOfType(typeof(RegistryManagerUnity));

					if (_instance == null) {
						_instance = gameObject.AddComponent<RegistryManagerUnity>();
					}
				}

				return _instance;
			}
		}
		#endregion

		protected RegistryManager _registryManager;

		/// <summary>
		/// The value, or null when the section or key is missing.
		/// </summary>
		public string GetLocalProperty(string section, string key) {
			return _registryManager.GetLocalProperty(section, key);
		}

		public void SetLocalProperty(string section, string key, string value) {
			_registryManager.SetLocalProperty(section, key, value);
		}

		public void SaveSession() {
			_registryManager.SaveSession();
		}
	}
}
