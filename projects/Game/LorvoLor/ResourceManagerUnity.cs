/*
 * Checks each asset with the lookup client. When the registry's stored version or folder does not
 * match, it downloads and unpacks the asset through the file client and records the new version
 * and unpack path under "asset_<id>". Progress and results are broadcast as game events carrying
 * the asset id, or "app,asset,progress,total" for progress. Load reads images from the recorded
 * folder and falls back to the built-in Resources copy. CheckForUpdates starts the process, and
 * Update must run each frame to collect answers and advance downloads.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using CalteTro;
using CalteTro.EventSystem;
using GalmeVan.Server;

namespace LorvoLor {
	/// <summary>
	/// Unity-side wrapper of the asset lookup and download clients: keeps each asset's newest
	/// version unpacked under the storage path and loads images from it.
	/// </summary>
	public class ResourceManagerUnity : MonoBehaviour {

		#region singleton
		protected static bool _applicationIsQuitting = false;

		protected ResourceManagerUnity() {}

		private void Awake() {
			Debug.Log("ResourceManagerUnity awake " + this.ServerURL);

			GameObject singleton = GameObject.Find("(singleton) " + typeof(ResourceManagerUnity).ToString());
			if (singleton != null && singleton != this.gameObject) {
				Destroy(this.gameObject);
			} else {
				_resourceServerManager = new ResourceServerManager(this.ServerURL, this.URLPath, this.UserName, this.Password, Utilities.StoragePath);
				// Downloaded files are kept in a subfolder of the storage path, apart from the
				// lookup client's storage.
				_fileServerManager = new FileServerManager(this.ServerURL, this.FileURLPath, this.UserName, this.Password, Utilities.StoragePath + "/resourceCache");
				_fileServerManager.FileUpdated += OnFileUpdated;
			}
		}

		public virtual void OnApplicationQuit() {
			_instance = null;
			_applicationIsQuitting = true;
		}

		protected static ResourceManagerUnity _instance;
		public static ResourceManagerUnity Instance {
			get {
				if (_applicationIsQuitting) {
					Debug.LogWarning("[Singleton] Instance 'ResourceManagerUnity' already destroyed on application quit. Won't create again - returning null.");
					return null;
				}
				if (_instance == null) {
					var singletonObject = "(singleton) " + typeof(ResourceManagerUnity).ToString();
					var gameObject = GameObject.Find(singletonObject);
					if (gameObject == null) {
						gameObject = new GameObject();
						gameObject.name = singletonObject;
					}
					DontDestroyOnLoad(gameObject);
					_instance = (ResourceManagerUnity) FindObjectOfType(typeof(ResourceManagerUnity));
					if (_instance == null) {
						_instance = gameObject.AddComponent<ResourceManagerUnity>();
					}
				}
				return _instance;
			}
		}
		#endregion

		public string ServerURL = "";
		public string URLPath = "";
		public string FileURLPath = "";
		public string UserName = "";
		public string Password = "";
		public string AppId = "";

		protected ResourceServerManager _resourceServerManager;
		protected FileServerManager _fileServerManager;
		// asset id -> last progress event raised for its download
		private Dictionary<string, string> _downloads = new Dictionary<string, string>();

		/// <summary>
		/// Null or empty ids are ignored. The answer arrives later through ProcessResponses in
		/// Update.
		/// </summary>
		public void CheckForUpdates(string assetId) {
			if (!string.IsNullOrEmpty(assetId)) {
				_resourceServerManager.Lookup(AppId, assetId);
			}
		}

		void Update() {
			foreach (var info in _resourceServerManager.ProcessResponses()) {
				string section = "asset_" + info.AssetId;
				string path = RegistryManagerUnity.Instance.GetLocalProperty(section, "path");
				// A download starts when the version differs, no path is stored, or the stored
				// folder no longer exists, so a deleted cache is fetched again.
				if (RegistryManagerUnity.Instance.GetLocalProperty(section, "version") != info.Version || string.IsNullOrEmpty(path) || !Directory.Exists(path)) {
					// A null entry marks the download as having no stage yet, so its first
					// progress report raises the stage's "Started" event.
					_downloads[info.AssetId] = null;
					if (!_fileServerManager.Download(info)) {
						_downloads.Remove(info.AssetId);
						Debug.LogError("Asset " + info.AssetId + " has an unknown type");
					}
				} else {
					// An asset that is already current is announced at once, just as a finished
					// download would be.
					Events.instance.Raise(new GameEvent("AssetReady", info.AssetId));
				}
			}
			_fileServerManager.Update();
		}

		private void OnFileUpdated(FileServerManager.FileInfo info) {
			switch (info.State) {
			case FileServerManager.FileState.Download:
				RaiseProgress(info, "Download");
				break;
			case FileServerManager.FileState.Unpack:
				RaiseProgress(info, "Unpack");
				break;
			case FileServerManager.FileState.Completed:
				_downloads.Remove(info.AssetId);
				// Version and path are stored before the events are raised, so a listener that
				// calls Load already sees the new folder.
				RegistryManagerUnity.Instance.SetLocalProperty("asset_" + info.AssetId, "version", info.Version);
				RegistryManagerUnity.Instance.SetLocalProperty("asset_" + info.AssetId, "path", info.UnpackPath);
				Events.instance.Raise(new GameEvent("AssetReady", info.AssetId));
				Events.instance.Raise(new GameEvent("DynamicResourceChanged", info.AssetId));
				Events.instance.Raise(new GameEvent("DynamicResourceUpdate", info.AssetId));
				break;
			case FileServerManager.FileState.Corrupted:
				_downloads.Remove(info.AssetId);
				Events.instance.Raise(new GameEvent("AssetCorrupted", info.AssetId));
				break;
			}
		}

		/// <summary>
		/// Raises stage + Started on the stage's first report, Completed once the progress reaches
		/// its maximum (once), else Progress, with "app_name,asset_name,progress,total".
		/// </summary>
		private void RaiseProgress(FileServerManager.FileInfo info, string stage) {
			string last = _downloads.ContainsKey(info.AssetId) ? _downloads[info.AssetId] : null;
			// Trace: the first Download report gives "DownloadStarted", 40/100 gives
			// "DownloadProgress", and 100/100 gives "DownloadCompleted". A following Unpack report
			// gives "UnpackStarted", because the last name does not start with "Unpack".
			string name = last == null || !last.StartsWith(stage) ? stage + "Started"
				: info.Progress >= info.ProgressMax ? stage + "Completed" : stage + "Progress";
			// A repeated report at full progress raises nothing, so "DownloadCompleted" is raised
			// once even if 100/100 is reported twice.
			if (name == last && name.EndsWith("Completed")) {
				return;
			}
			_downloads[info.AssetId] = name;
			Events.instance.Raise(new GameEvent(name, info.AppName + "," + info.AssetName + "," + info.Progress + "," + info.ProgressMax));
		}

		/// <summary>
		/// The image folder/name.extension of the ready asset, else Resources folder/defaultName.
		/// </summary>
		public T Load<T>(string assetId, string folder, string name, string defaultName, string extension = "png") where T : Object {
			string path = RegistryManagerUnity.Instance.GetLocalProperty("asset_" + assetId, "path");
			if (!string.IsNullOrEmpty(path)) {
				string file = Path.Combine(Path.Combine(path, folder), name + "." + extension);
				if (File.Exists(file)) {
					Texture2D texture = new Texture2D(2, 2);
					texture.LoadImage(File.ReadAllBytes(file));
					if (typeof(T) == typeof(Sprite)) {
						// The sprite spans the whole texture with its pivot at the centre.
						return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) as T;
					}
					return texture as T;
				}
			}
			// Resources.Load takes a path without extension, relative to a Resources folder.
			return Resources.Load<T>(folder + "/" + defaultName);
		}
	}
}
