/*
 * Keeps one persistent component in front of an AccountServerManager. Awake builds that manager
 * from the inspector fields, and Update drains its queued GET, POST and coin responses into
 * GameEvents about every four seconds. Game code reaches the component through the lazy Instance
 * property. GameEvents such as Login or Share are routed through OnGameEvent to the registered
 * authentication providers. Outgoing account, device, activity, property and coin data are built
 * as string dictionaries, checked for required keys by ValidateData, flattened to "k=v;k=v" text
 * by MapToString and passed to the server manager.
 */
using UnityEngine;
using System.Collections.Generic;
using BelbeTia;
using BelbeTia.AccountServer;
using CalteTro.EventSystem;

namespace CalteTro {
	/// <summary>
	/// Wrapper for ZalneNia web services API.
	/// </summary>
	public class AccountManagerUnity : MonoBehaviour {
		
		#region singleton

		/// <summary>
		/// Set in OnApplicationQuit so that Instance returns null instead of creating a new object
		/// while Unity shuts down.
		/// </summary>
		protected static bool _applicationIsQuitting = false;

		/// <summary>
		/// Keys that ValidateData requires before the matching Send method posts. An empty array
		/// lets any dictionary pass, including an empty one.
		/// </summary>
		public static string[] AccountMandatoryKeys = new string[]{"account_id"};
		/// <summary>
		/// GetDeviceInfo writes exactly these six keys into its string, in this order.
		/// </summary>
		public static string[] DeviceMandatoryKeys = new string[]{"vendor_id" , "name" , "model" , "platform" , "sw_version" , "hw_version"};
		public static string[] PropertyMandatoryKeys = new string[]{};
		public static string[] CoinsMandatoryKeys = new string[]{};
		/// <summary>
		/// SendActivityData(string, string) fills both of these keys itself, so that path passes
		/// validation.
		/// </summary>
		public static string[] ActivityMandatoryKeys = new string[]{"type", "description"};

		public static string DateFormat = "yyyy-MM-dd hh:mm:ss";

		/// <summary>
		/// The protected constructor blocks construction with new from outside the class hierarchy.
		/// Instances come from the scene or from AddComponent in Instance.
		/// </summary>
		protected AccountManagerUnity() {}
		
		/// <summary>
		/// Unity lifecycle method
		/// </summary>
		private void Awake ()	
		{
			Debug.Log ("AccountManagerUnity awake " + this.ServerURL);

			// Delete this instance if there is another one	
			GameObject singleton = GameObject.Find ("(singleton) " + typeof (AccountManagerUnity).ToString());
			// A second copy finds the object named after the singleton and destroys its own whole
			// GameObject. Only the surviving copy builds a server manager.
			if (singleton != null && singleton != this.gameObject) {
				Destroy (this.gameObject);
			} else { // otherwise initialize
				// The server manager is built only here, from the inspector strings, the storage
				// path and the device's unique identifier. RefreshAccountManager is the only
				// member that checks this field for null; the others assume Awake reached this
				// branch.
				_accountServerManager = new AccountServerManager(this.ServerURL , this.URLPath , this.UserName , this.Password , Utilities.StoragePath , SystemInfo.deviceUniqueIdentifier , AppId);
				_timeSinceLastRefresh = 0;
				
				// Refreshes once right away instead of waiting for the first interval to pass.
				this.RefreshAccountManager();
			}
		}
		
		void Start() {
			// Subscribes OnGameEvent to GameEvents. OnApplicationQuit and OnDestroy both remove
			// it.
			Events.instance.AddListener<GameEvent>(this.OnGameEvent);
		}

		/// <summary>
		/// Unity lifecycle method
		/// </summary>
		void Update ()
		{
			_timeSinceLastRefresh += Time.deltaTime;
			// The counter resets to zero rather than subtracting the interval, so any overshoot is
			// dropped. For example, a frame that ends at 4.02 s starts the next wait from 0, not
			// from 0.02.
			if (_timeSinceLastRefresh > RefreshInterval) {
				_timeSinceLastRefresh = 0.0f;
				this.RefreshAccountManager ();
			}
		}
		
		/// <summary>
		/// Unity lifecycle method, called when the game is closed
		/// </summary>
		public virtual void OnApplicationQuit()
		{
			// release reference on exit
			_instance = null;
			// The flag is set before SaveSession runs. Any Instance lookup made during saving or
			// later shutdown therefore returns null instead of spawning a new singleton object.
			_applicationIsQuitting = true;

			this.SaveSession();

			Events.instance.RemoveListener<GameEvent>(this.OnGameEvent);
		}

		/// <summary>
		/// Unity lifecycle method, called when the game object is destroyed
		/// </summary>
		public void OnDestroy()
		{
			// Removing the listener here as well covers objects destroyed without an application
			// quit, such as duplicate copies removed in Awake.
			Events.instance.RemoveListener<GameEvent>(this.OnGameEvent);
		}
		
		/// <summary>
		/// Static singleton property
		/// </summary>
		protected static AccountManagerUnity _instance;
		/// <summary>
		/// Reuses the cached component if there is one. Otherwise it finds or creates the named
		/// GameObject, prefers any AccountManagerUnity already loaded, and adds a component only
		/// when none exists. AddComponent runs Awake at once, so a component added here builds its
		/// server manager from the empty default strings.
		/// </summary>
		public static AccountManagerUnity Instance {
			get {
				// After quit this returns null, so callers that run during shutdown must check for
				// null.
				if (_applicationIsQuitting) {
					Debug.LogWarning("[Singleton] Instance 'AccountManagerUnity'" +
					                 " already destroyed on application quit." +
					                 " Won't create again - returning null.");
					return null;
				}

				if (_instance == null) {
					// Search for existing instance.
					var singletonObject =  "(singleton) " + typeof(AccountManagerUnity).ToString();
					var gameObject = GameObject.Find(singletonObject);
					if (gameObject == null) {
						gameObject = new GameObject();
						gameObject.name = singletonObject;
					}
					// The named object marks the singleton for later copies; FindObjectOfType can
					// return a component on another object, so that object is kept across scene
					// loads as well.
					DontDestroyOnLoad(gameObject);
					_instance = (AccountManagerUnity) FindObjectOfType(typeof(AccountManagerUnity));
					
					// Add new instance if needed.
					if (_instance == null) {
						_instance = gameObject.AddComponent<AccountManagerUnity>();
					}
					DontDestroyOnLoad(_instance.gameObject);
				}

				return _instance;
			}
		}
		#endregion

		/// <summary>
		/// These inspector settings are passed to the AccountServerManager constructor in Awake.
		/// AppId is also copied into the activity and account payloads built below.
		/// </summary>
		public string ServerURL = "";
		public string URLPath = "";
		public string UserName = "";
		public string Password = "";
		public string AppId = "";

		const float RefreshInterval = 4.0f;
		protected float _timeSinceLastRefresh;
		/// <summary>
		/// Coins changed on this client and not yet confirmed. Coins adds this delta to the server
		/// value, the Coins setter stores the difference, SendCoinsChange sends it as coins_change,
		/// and each coin response subtracts its CoinsChange.
		/// </summary>
		int _coinsLocalChange;

		/// <summary>
		/// Each provider dictionary is keyed by name, and the matching _current string names the
		/// default provider. Add methods and login handling set that name without checking it
		/// against the dictionary, so lookups test ContainsKey first.
		/// </summary>
		protected Dictionary<string, IAuthenticationProvider> _authenticationProviders = new Dictionary<string, IAuthenticationProvider>(); 
		protected string _currentAuthenticationProvider = "";
		protected Dictionary<string, IDeviceInfoProvider> _deviceInfoProviders = new Dictionary<string, IDeviceInfoProvider>(); 
		protected string _currentDeviceInfoProvider = "";
		protected Dictionary<string, INotificationProvider> _notificationProviders = new Dictionary<string, INotificationProvider>();
		protected string _currentNotificationProvider = "";

		protected AccountServerManager _accountServerManager;
		
		/// <summary>
		/// Gets the device identifier.
		/// </summary>
		public string DeviceId {
			get {
				return _accountServerManager.DeviceId;
			}
		}
		
		/// <summary>
		/// Gets the account identifier.
		/// </summary>
		public string AccountId {
			get {
				return _accountServerManager.AccountId;
			}
		}
		
		/// <summary>
		/// Example: with a server value of 100, setting Coins = 130 stores a delta of 30, and Coins
		/// reads 130. The delta is added to whatever the server value is at read time, so a later
		/// server change shifts Coins by the same amount.
		/// </summary>
		public int Coins {
			get {
				return this._accountServerManager.Coins + _coinsLocalChange;
			}
			set {
				_coinsLocalChange = value - this._accountServerManager.Coins;
			}
		}

		public Texture2D UserProfilePicture { get; internal set; }

		public bool HasUserProfilePicture {
			get {
				// A texture with zero width or height counts as no picture.
				return UserProfilePicture != null && UserProfilePicture.width > 0 && UserProfilePicture.height > 0;
			}
		}

		/// <summary>
		/// Refreshes the account manager instance by updating local data (including data retrieved from server).
		/// </summary>
		public void RefreshAccountManager() {
			Debug.Log("AccountManagerUnity RefreshAccount");
			// Returns quietly when Awake did not build a manager, as on a duplicate copy that
			// Awake destroyed.
			if (_accountServerManager == null) {
				return;
			}
			
			List<AccountServerManager.AccountDataResponseGET> responsesGET = _accountServerManager.ProcessGetResponses();
			foreach (var responseGET in responsesGET) {
				// Each GET response becomes a GetData event whose parameter reads Model.Key=Value.
				// For example, model m, key k and value v give "m.k=v".
				var eventParameter = string.Format ("{0}.{1}={2}" , responseGET.Model , responseGET.Key , responseGET.Value);
				Events.instance.Raise (new GameEvent("GetData" , eventParameter));
			}
			List<AccountServerManager.AccountDataResponsePOST> responsesPOST = _accountServerManager.ProcessPostResponses();
			foreach (var responsePOST in responsesPOST) {
				var eventParameter = string.Format ("{0}.{1}={2}" , responsePOST.Model , responsePOST.Key , responsePOST.Value);
				// POST responses use the same Model.Key=Value parameter, but under the event name
				// SearchData.
				Events.instance.Raise (new GameEvent("SearchData" , eventParameter));
			}
			List<AccountServerManager.AccountDataResponseCoins> responsesCoins = _accountServerManager.ProcessCoinsResponses();
			foreach (var responseCoins in responsesCoins) {
				// Subtracting the confirmed change removes it from the local delta: a delta of 30
				// and a response of 30 leave 0. One parameterless UpdateCoins event is raised per
				// response.
				this._coinsLocalChange -= responseCoins.CoinsChange;
				Events.instance.Raise (new GameEvent("UpdateCoins"));
			}
		}

		#region API

		/// <summary>
		/// These internal wrappers pass straight through to the server manager, so each one needs
		/// Awake to have built it.
		/// </summary>
		internal void RegisterForNotifications(string tokenId, string serverId, string protocol, string game, string topic) {
			_accountServerManager.RegisterForNotifications(tokenId, serverId, protocol, game, topic);
		}

		internal void SearchData(string[] accountIds, string[] parameters) {
			this._accountServerManager.SearchData (accountIds , parameters);	
		}

		/// <summary>
		/// The Set...Data methods differ only in the UserPropertyType table given to SetCloudData.
		/// Callers in this class pass MapToString output.
		/// </summary>
		internal bool SetPropertyData(string keyValues) {
			return _accountServerManager.SetCloudData (AccountServerManager.UserPropertyType.user_properties, keyValues);
		}

		internal bool SetCoins(string keyValues) {
			return _accountServerManager.UpdateCoins(keyValues);
		}

		internal bool ResetLocalData() {
			return _accountServerManager.ResetLocalData ();
		}

		internal bool SetAccountData(string keyValues) {
			return _accountServerManager.SetCloudData (AccountServerManager.UserPropertyType.user_accounts, keyValues);
		}

		internal bool SetDeviceData(string keyValues) {
			return _accountServerManager.SetCloudData (AccountServerManager.UserPropertyType.user_devices, keyValues);
		}

		internal bool SetActivityData(string keyValues) {
			return _accountServerManager.SetCloudData (AccountServerManager.UserPropertyType.user_activities, keyValues);
		}
		#endregion // API

		#region providers
		/// <summary>
		/// Adding a provider also makes it current, so the last one added becomes the default for
		/// calls that give no name. Re-adding a name replaces the old provider.
		/// </summary>
		public void AddNotificationProvider(string providerName, INotificationProvider provider)
		{
			Debug.Log ("AddNotificationProvider: providerName=" + providerName);
			_currentNotificationProvider = providerName;
			_notificationProviders [providerName] = provider;
		}
		
		/// <summary>
		/// Removing does not clear _currentNotificationProvider. Default-provider calls then find
		/// no match and do nothing, and ScheduleLocalNotification returns -1.
		/// </summary>
		public void RemoveNotificationProvider(string providerName)
		{
			Debug.Log ("RemoveNotificationProvider: providerName=" + providerName);
			_notificationProviders.Remove (providerName);
		}

		public void AddAuthenticationProvider(string providerName, IAuthenticationProvider provider)
		{
			Debug.Log ("AddAuthenticationProvider: providerName=" + providerName);
			_currentAuthenticationProvider = providerName;
			_authenticationProviders [providerName] = provider;
		}

		/// <summary>
		/// Removing leaves _currentAuthenticationProvider set, so IsLoggedIn reads false because
		/// its ContainsKey check fails.
		/// </summary>
		public void RemoveAuthenticationProvider(string providerName)
		{
			Debug.Log ("RemoveAuthenticationProvider: providerName=" + providerName);
			_authenticationProviders.Remove (providerName);
		}

		/// <summary>
		/// Follows the same rule as the other Add methods: the added provider becomes current.
		/// </summary>
		public void AddDeviceInfoProvider(string providerName, IDeviceInfoProvider provider)
		{
			Debug.Log ("AddDeviceInfoProvider: providerName=" + providerName);
			_currentDeviceInfoProvider = providerName;
			_deviceInfoProviders [providerName] = provider;
		}
		
		public void RemoveDeviceInfoProvider(string providerName)
		{
			Debug.Log ("RemoveDeviceInfoProvider: providerName=" + providerName);
			_deviceInfoProviders.Remove (providerName);
		}
		#endregion // providers
		
		#region event listeners
		/// <summary>
		/// Dispatches by exact, case-sensitive event name, ignores unknown names and discards the
		/// handlers' bool results. Only Login and DynamicResourceUpdate use the event parameter:
		/// Login as the provider name, DynamicResourceUpdate as the activity description.
		/// </summary>
		protected void OnGameEvent(GameEvent e) {
			
			switch(e.EventName) {
				
			case "Login": {
				HandleLoginRequest(e.EventParameter);
			} 
				break;

			case "Logout": {
				HandleLogoutRequest();
			} 
				break;

			case "Invite": {
				HandleInviteFriendsRequest();
			} 
				break;

			case "Share": {
				HandleShareWithFriendsRequest();
			} 
				break;

			case "Send": {
				HandleSendToFriendsRequest();
			} 
				break;

			case "DynamicResourceUpdate": {
				SendActivityData("Update", e.EventParameter);
			} 
				break;

			}
		}

		/// <summary>
		/// Also called from OnApplicationQuit before the listener is removed.
		/// </summary>
		public void SaveSession() {
			_accountServerManager.SaveSession();
		}

		#endregion // event listeners

		#region plugin API and events

		/// <summary>
		/// Handles the login request.
		/// </summary>
		/// <returns><c>true</c>, if login request was handled, <c>false</c> otherwise.</returns>
		/// <param name="provider">Provider.</param>
		protected bool HandleLoginRequest(string provider) {
			// login to third party authentication provider
			if (_authenticationProviders.ContainsKey (provider)) {
				// The provider becomes current before Login() is tried, so it stays current even
				// if that login fails. On success the activity description is the provider name.
				_currentAuthenticationProvider = provider; 
				if (_authenticationProviders[provider].Login())
				{
					// update analytics data about login
					SendActivityData("Login", provider);

					return true;
				}	
			}
			return false;
		}
		
		/// <summary>
		/// Handles the logout request.
		/// </summary>
		/// <returns><c>true</c>, if logout request was handled, <c>false</c> otherwise.</returns>
		protected bool HandleLogoutRequest() {
			// Returns true whether or not a logout happened, and sends a Logout activity only when
			// the provider reports success. _currentAuthenticationProvider is not cleared.
			if (IsLoggedIn)
			{
				// logout from third party authentication provider
				if (_authenticationProviders.ContainsKey(_currentAuthenticationProvider)) {
					if (_authenticationProviders [_currentAuthenticationProvider].Logout()) {
						
						// update analytics data about logout
						SendActivityData("Logout", _currentAuthenticationProvider);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Handles the invite friends request.
		/// </summary>
		/// <returns><c>true</c>, if invite friends was handled, <c>false</c> otherwise.</returns>
		protected bool HandleInviteFriendsRequest() {
			// Unlike Share and Send, this requires IsLoggedIn. Because && short-circuits,
			// InviteFriends() runs only when that check and the lookup both pass.
			if (IsLoggedIn && _authenticationProviders.ContainsKey(_currentAuthenticationProvider) && 	_authenticationProviders[_currentAuthenticationProvider].InviteFriends()) {
				SendActivityData ("Invite", _currentAuthenticationProvider);
				LocationManagerUnity.Instance.SubmitLocation ("Invite" , new Dictionary<string, string> { {"action" , "invite"}} );
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Handles the share with friends request.
		/// </summary>
		/// <returns><c>true</c>, if share with friends was handled, <c>false</c> otherwise.</returns>
		protected bool HandleShareWithFriendsRequest() {
			// There is no login check here: the current provider's ShareWithFriends is tried
			// whenever that provider is registered.
			if (_authenticationProviders.ContainsKey(_currentAuthenticationProvider) && 
			    _authenticationProviders[_currentAuthenticationProvider].ShareWithFriends()) {
				SendActivityData ("Share", _currentAuthenticationProvider);
				LocationManagerUnity.Instance.SubmitLocation ("Share" , new Dictionary<string, string> { {"action" , "share"}} );
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Handles the send to friends request.
		/// </summary>
		/// <returns><c>true</c>, if send to friends was handled, <c>false</c> otherwise.</returns>
		protected bool HandleSendToFriendsRequest() {
			if (_authenticationProviders.ContainsKey(_currentAuthenticationProvider) && _authenticationProviders[_currentAuthenticationProvider].SendToFriends()) {
				// Sends the activity as type Share with description Screenshot and submits the
				// same Share location as HandleShareWithFriendsRequest. Only the activity
				// description tells the two apart.
				SendActivityData ("Share", "Screenshot");
				LocationManagerUnity.Instance.SubmitLocation ("Share" , new Dictionary<string, string> { {"action" , "share"}} );
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Sends the device data.
		/// </summary>
		/// <returns><c>true</c>, if device data was sent, <c>false</c> otherwise.</returns>
		/// <param name="data">Data.</param>
		protected bool SendDeviceData(Dictionary<string, string> data)
		{
			// Validation runs before the ids are added, so the caller's dictionary must hold all
			// six device keys. account_id and device_id are then written into that same
			// dictionary, replacing any values it had. A true result means only that validation
			// passed.
			if (ValidateData (data, DeviceMandatoryKeys)) {
				data ["account_id"] = _accountServerManager.AccountId;
				data ["device_id"] = _accountServerManager.DeviceId;
				
				SetDeviceData (MapToString (data));
				return true;
			} 
			return false;
		}

		/// <summary>
		/// Sends the activity data.
		/// </summary>
		/// <returns><c>true</c>, if activity data was sent, <c>false</c> otherwise.</returns>
		/// <param name="type">Type.</param>
		/// <param name="description">Description.</param>
		public bool SendActivityData(string type, string description)
		{
			// The location value is the last coordinates reported by LocationManagerUnity.
			var data = new Dictionary<string, string> ();
			data ["type"] = type;
			data ["description"] = description;
			data ["location"] = LocationManagerUnity.Instance.GetLastCoordinates ();
			
			return this.SendActivityData (data);
		}

		/// <summary>
		/// Sends the activity data.
		/// </summary>
		/// <returns><c>true</c>, if activity data was sent, <c>false</c> otherwise.</returns>
		/// <param name="data">Data.</param>
		protected bool SendActivityData(Dictionary<string, string> data)
		{
			// account_id, device_id and app_id are written after validation and replace any caller
			// values. A true result reflects validation, not the outcome of SetActivityData.
			if (ValidateData (data, ActivityMandatoryKeys)) {
				data ["account_id"] = _accountServerManager.AccountId;
				data ["device_id"] = _accountServerManager.DeviceId;
				data ["app_id"] = this.AppId;
				
				SetActivityData (MapToString (data));
				return true;
			} 
			return false;
		}

		/// <summary>
		/// Sends the property data.
		/// </summary>
		/// <returns><c>true</c>, if property data was set, <c>false</c> otherwise.</returns>
		/// <param name="data">Data.</param>
		protected bool SendPropertyData(Dictionary<string, string> data)
		{
			// PropertyMandatoryKeys is empty, so this check fails only through an exception, for
			// example on a null dictionary. The loop then refuses the whole dictionary if any key
			// is empty; MapToDictionary("=x") produces such a key. Only account_id is added, not
			// device_id.
			if (ValidateData (data, PropertyMandatoryKeys)) {

				foreach (string key in data.Keys) {
					if (string.IsNullOrEmpty(key)) {
						return false;
					}
				}

				data ["account_id"] = _accountServerManager.AccountId;
				SetPropertyData (MapToString (data));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Login the specified provider and accountId.
		/// </summary>
		/// <param name="provider">Provider.</param>
		/// <param name="accountId">Account identifier.</param>
		public void Login(string provider, string accountId, string fullName, Dictionary<string, string> userProfile = null) {
			Debug.Log ("Login: provider=" + provider);
			
			// The account id goes to the server manager first. SendDeviceData and SendPropertyData
			// below read account_id back from the manager, not from this argument.
			_currentAuthenticationProvider = provider; 
			
			_accountServerManager.SetAccountId (accountId);
			// send account information (third party authentication)
			var dataAccount = new Dictionary<string, string> ();
			dataAccount ["device_id"] = _accountServerManager.DeviceId;
			dataAccount ["account_id"] = accountId;
			dataAccount ["provider"] = provider;
			dataAccount ["full_name"] = fullName;
			dataAccount ["app_id"] = AppId;
			
			// The payload always contains account_id, so SendAccountData's check passes.
			SendAccountData (dataAccount);
			LocationManagerUnity.Instance.SubmitLocation ("Login" , new Dictionary<string, string> { {"action" , "login"} , {"action_details" , "authenticated user"}} );
			LocationManagerUnity.Instance.SubmitIPAddress ();

			// send device data (if available)
			var deviceInfo = GetDeviceInfo();
			// GetDeviceInfo always returns a string beginning "vendor_id=", so this branch runs on
			// every call. MapToDictionary turns that string back into key/value pairs.
			if (!string.IsNullOrEmpty(deviceInfo)) {
				Debug.Log("DeviceInfo=" + deviceInfo);
				SendDeviceData(MapToDictionary(deviceInfo));
			}
			
			// send profile data (if available)
			if (userProfile != null) {
				// SendPropertyData adds account_id to the profile and refuses the whole profile if
				// any key is empty.
				SendPropertyData(userProfile);
			}
			
			Events.instance.Raise(new GameEvent("LoggedIn"));

		}

		/// <summary>
		/// Login the specified provider.
		/// </summary>
		/// <param name="provider">Provider.</param>
		public void Login(string provider) {
			Debug.Log ("Login (anonymous): provider=" + provider);
			
			// send account information (third party authentication)
			_currentAuthenticationProvider = provider; 
			
			// An anonymous login uses the device id as the account id, and "anonymous user" as the
			// full name.
			_accountServerManager.SetAccountId (this._accountServerManager.DeviceId);
			var dataAccount = new Dictionary<string, string> ();
			dataAccount ["device_id"] = _accountServerManager.DeviceId;
			dataAccount ["account_id"] = _accountServerManager.DeviceId;
			dataAccount ["provider"] = provider;
			dataAccount ["full_name"] = "anonymous user";
			dataAccount ["app_id"] = AppId;
			
			SendAccountData (dataAccount);
			LocationManagerUnity.Instance.SubmitLocation ("Login" , new Dictionary<string, string> { {"action" , "login"} , {"action_details" , "anonymous user"}} );
			LocationManagerUnity.Instance.SubmitIPAddress ();

			// send device data (if available)
			var deviceInfo = GetDeviceInfo();
			if (!string.IsNullOrEmpty(deviceInfo)) {
				SendDeviceData(MapToDictionary(deviceInfo));
			}
			
			Events.instance.Raise(new GameEvent("LoggedOut"));
		}

		/// <summary>
		/// login logout.
		/// </summary>
		public void Logout() {
			Debug.Log("Logout");

			// Nulling the field after Destroy makes HasUserProfilePicture read false.
			Destroy(this.UserProfilePicture);
			this.UserProfilePicture = null;

			// Local data is reset before the payload is built, so account_id below is whatever the
			// server manager reports after the reset. This path calls no provider's Logout and
			// leaves _currentAuthenticationProvider as it was.
			ResetLocalData ();
			
			var dataAccount = new Dictionary<string, string> ();
			
			dataAccount ["device_id"] = _accountServerManager.DeviceId;
			dataAccount ["account_id"] = _accountServerManager.AccountId;
			dataAccount ["provider"] = "n/a";
			dataAccount ["full_name"] = "anonymous user";
			dataAccount ["app_id"] = AppId;
			
			SendAccountData (dataAccount);
			LocationManagerUnity.Instance.SubmitLocation ("Logout" , new Dictionary<string, string> { {"action" , "logout"}} );
			LocationManagerUnity.Instance.SubmitIPAddress ();

			// send device data (if available)
			var deviceInfo = GetDeviceInfo();
			if (!string.IsNullOrEmpty(deviceInfo)) {
				SendDeviceData(MapToDictionary(deviceInfo));
			}

			Events.instance.Raise(new GameEvent("LoggedOut"));
		}

		/// <summary>
		/// Sends the account data.
		/// </summary>
		/// <returns><c>true</c>, if account data was set, <c>false</c> otherwise.</returns>
		/// <param name="data">Data.</param>
		protected bool SendAccountData(Dictionary<string, string> data)
		{
			// account_id is the only required key for account data.
			if (ValidateData (data, AccountMandatoryKeys)) {
				SetAccountData (MapToString (data));
				return true;
			} 
			return false;
		}

		/// <summary>
		/// Call this function to notify of profile picture change.
		/// The raw texture data is sent to the server as base64 and a copy of the picture is kept locally.
		/// </summary>
		/// <param name="profilePicture">Profile picture.</param>
		public void OnProfilePictureUpdated(Texture2D profilePicture) {
			// GetRawTextureData returns pixel bytes in the texture's own format, with no width,
			// height or format header, so the base64 text is raw pixels rather than an image file.
			var profilePictureAsBytes = profilePicture.GetRawTextureData();
			if (profilePictureAsBytes != null) {
				var profilePictureAsBase64 = System.Convert.ToBase64String(profilePictureAsBytes);
				
				var profilePictureAsText = "profile_picture=" + profilePictureAsBase64;
				// The round trip works because base64 contains no ';'. Its '=' padding comes after
				// the first '=', which is where MapToDictionary splits.
				SendPropertyData(MapToDictionary (profilePictureAsText));

				// The previous copy is destroyed, then an Instantiate copy is stored, so this
				// component holds its own texture separate from the caller's.
				Destroy(this.UserProfilePicture);
				this.UserProfilePicture = MonoBehaviour.Instantiate(profilePicture);
				
				Events.instance.Raise(new GameEvent("ProfilePictureUpdated"));
			}
		}

		/// <summary>
		/// Resets the virtual coins.
		/// </summary>
		public void ResetCoins() {
			// Zeroes both the server manager's coin value and the local delta, so Coins reads 0.
			this._accountServerManager.Coins = 0;
			this._coinsLocalChange = 0;
		}

		/// <summary>
		/// Sends the coin set.
		/// </summary>
		/// <returns><c>true</c>, if account data was set, <c>false</c> otherwise.</returns>
		public bool SendCoinsChange() {
			// The dictionary starts empty and CoinsMandatoryKeys is empty, so both checks pass.
			// The payload is account_id plus the current delta, for example
			// "account_id=abc;coins_change=30". The delta is not cleared here; only coin responses
			// in RefreshAccountManager reduce it.
			var data = new Dictionary<string, string> ();

			if (ValidateData (data, CoinsMandatoryKeys)) {	
				foreach (string key in data.Keys) {
					if (string.IsNullOrEmpty(key)) {
						return false;
					}
				}

				data.Add("account_id", this._accountServerManager.AccountId);
				data.Add("coins_change", this._coinsLocalChange.ToString());

				this.SetCoins (MapToString (data));
				return true;
			} 
			return false;
		}

		/// <summary>
		/// Checks only that keys are present; empty values pass. Any exception, such as from a null
		/// data or keys argument, is logged and reported as false. The Debug.Log calls print the
		/// collection objects, not their contents.
		/// </summary>
		protected static bool ValidateData(Dictionary<string, string> data, string[] keys)
		{
			try
			{
				Debug.Log(keys);
				Debug.Log(data.Keys);
				Debug.Log(data.Values);
				
				foreach (string key in keys)
				{
					if (!data.ContainsKey(key))
					{
						return false;
					}
				}
				
				return true;
			}
			catch (System.Exception e)
			{
				Debug.LogError(e.Message + "\n" + e.StackTrace);
				return false;
			}
		}
		
		/// <summary>
		/// Joins pairs as "k=v;k=v". Keys that contain ';' or '=', and values that contain ';', do
		/// not survive a round trip through MapToDictionary.
		/// </summary>
		protected static string MapToString(Dictionary<string, string> map)
		{
			// Pairs follow the dictionary's enumeration order: {type: Login, description: x} gives
			// "type=Login;description=x". An empty map gives an empty string.
			string result = "";
			
			int i = 0;
			foreach (string key in map.Keys)
			{
				if (i != 0)
				{
					result += ";";
				}
				result += key + "=" + map[key];
				i++;
			}
			
			return result;
		}
		
		public static Dictionary<string, string> MapToDictionary(string map)
		{
			var result = new Dictionary<string, string>();
			
			// Empty segments and segments without '=' are skipped, and a repeated key keeps its
			// last value. For example, "a=1;;b;a=2" yields only a = "2".
			foreach (string pair in map.Split(';'))
			{
				// A pair is split at its first '=' only; for example, "a=b=c" gives a = "b=c".
				var keyValue = pair.Split(new[] { '=' }, 2);
				if (keyValue.Length == 2)
				{
					result[keyValue[0]] = keyValue[1];
				}
			}
			
			return result;
		}

		/// <summary>
		/// platform is Android, iOS, or "Not Supported (name)" for anything else; running in the
		/// editor on Windows gives "Not Supported (WindowsEditor)".
		/// </summary>
		public string GetDeviceInfo(string providerName = "") {
			// vendor_id carries the device's unique identifier, and the providerName argument is not used.
			string deviceInfo =
				"vendor_id=" + SystemInfo.deviceUniqueIdentifier + 
				";name=" + SystemInfo.deviceName + 
				";model=" + SystemInfo.deviceModel + 
				";platform=" + ((Application.platform == RuntimePlatform.Android) ? "Android" : ((Application.platform == RuntimePlatform.IPhonePlayer) ? "iOS" : "Not Supported (" + Application.platform.ToString() + ")")) +
				";sw_version=" + SystemInfo.operatingSystem + 
				";hw_version=" + SystemInfo.processorType;
			return deviceInfo;
		}

		public bool IsLoggedIn {
			get {
				// True only when a current provider name is set, that provider is registered, and
				// the provider itself reports being logged in. The Login(...) overloads set the
				// name but register no provider.
				return !string.IsNullOrEmpty(_currentAuthenticationProvider) && _authenticationProviders.ContainsKey(_currentAuthenticationProvider) && _authenticationProviders[_currentAuthenticationProvider].IsLoggedIn;
			}
		}
		#endregion // plugin API and events

		#region notifications
		/// <summary>
		/// This public overload takes the token, server id and protocol from the provider, and
		/// passes the provider's Context as the game argument. The internal five-argument overload
		/// passes caller values straight through.
		/// </summary>
		public void RegisterForNotifications(string topic=null, string providerName = null) {
			if (string.IsNullOrEmpty(providerName)) {
				providerName = _currentNotificationProvider;
			}
			
			if (_notificationProviders.ContainsKey (providerName)) {
				var provider = _notificationProviders[providerName];
				// Only a null topic falls back to Context; an empty string is kept as given.
				if (topic == null) {
					topic = provider.Context;
				}
				Debug.Log ("deviceId=" + DeviceId);
				Debug.Log ("accountId=" + AccountId);
				Debug.Log ("_tokenId=" + provider.TokenId);
				Debug.Log ("_serverId=" + provider.ServerId);
				Debug.Log ("_protocol.ToString()=" + provider.Protocol.ToString());
				Debug.Log ("_game=" + provider.Context);
				Debug.Log ("topic=" + topic);
				_accountServerManager.RegisterForNotifications (provider.TokenId, provider.ServerId, provider.Protocol.ToString(), provider.Context, topic);
			}
		}

		/// <summary>
		/// Each notification helper resolves an empty name to the current notification provider,
		/// and does nothing when that name is not registered.
		/// </summary>
		public void CancelAllScheduledLocalNotifications(string providerName = "") {
			if (string.IsNullOrEmpty(providerName)) {
				providerName = _currentNotificationProvider;
			}
			
			if (_notificationProviders.ContainsKey (providerName)) {
				_notificationProviders [providerName].CancelAllScheduledLocalNotifications ();
			}
		}
		
		public void CancelScheduledLocalNotification(int notificationId, string providerName = "") {
			if (string.IsNullOrEmpty(providerName)) {
				providerName = _currentNotificationProvider;
			}
			
			if (_notificationProviders.ContainsKey (providerName)) {
				_notificationProviders [providerName].CancelScheduledLocalNotification (notificationId);
			}
		}
		
		/// <summary>
		/// Returns the provider's id, or -1 when no provider matches. msec is passed through
		/// unchanged.
		/// </summary>
		public int ScheduleLocalNotification(string title, string message, int msec, string providerName = "") {
			if (string.IsNullOrEmpty(providerName)) {
				providerName = _currentNotificationProvider;
			}

			if (_notificationProviders.ContainsKey (providerName)) {
				return _notificationProviders [providerName].ScheduleLocalNotification (title, message, msec);
			} else {
				return -1;
			}
		}
		
		public void ShowLocalNotification(string title, string message, string providerName = "") {
			if (string.IsNullOrEmpty(providerName)) {
				providerName = _currentNotificationProvider;
			}
			
			if (_notificationProviders.ContainsKey (providerName)) {
				_notificationProviders [providerName].ShowLocalNotification (title, message);
			}
		}

		/// <summary>
		/// Reads the text between the first '{' and the last '}', splits it on commas and keeps
		/// only tokens with exactly one '='. For example, "{title=Hi, subtitle=S, alert=Go}" gives
		/// title Hi, subtitle S and message Go.
		/// </summary>
		public static bool ParseNotification(string notification, out string title, out string subtitle, out string message) {
			title = "";
			subtitle = "";
			message = "";
			
			// Returns false, with all three outputs empty, when there is no '{' or the last '}'
			// comes before the first '{'.
			if (string.IsNullOrEmpty(notification) || notification.IndexOf('{') < 0 || notification.LastIndexOf('}') < notification.IndexOf('{')) {
				return false;
			}
			string body = notification.Substring(notification.IndexOf('{')+1,notification.LastIndexOf('}')-notification.IndexOf('{')-1);
			string[] tokens = body.Split(',');
			Dictionary<string, string> keyValues = new Dictionary<string, string>();
			foreach (var token in tokens) {
				// Only leading spaces are trimmed. A value that contains '=' splits into three
				// parts and is dropped, and a value that contains ',' is cut at the comma.
				string[] values = token.TrimStart(' ').Split('=');
				if (values.Length == 2) {
					keyValues[values[0]] = values[1];
				}
			}
			
			// All three keys must be present. Otherwise the outputs stay empty and false is
			// returned.
			if (keyValues.ContainsKey("title") && 
			    keyValues.ContainsKey("subtitle") && 
			    keyValues.ContainsKey("alert")) {
				title = keyValues["title"];
				subtitle = keyValues["subtitle"];
				message = keyValues["alert"];
				return true;
			}
			
			return false;
		}
		#endregion // notifications
	}
}
