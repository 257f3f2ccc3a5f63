/*
 * Keeps a device's account identity and user data in a local registry cache and copies changes to
 * a REST account server through asynchronous delegate calls. AccountId, DeviceId and all local
 * data live in RegistryManager sections named by GetPropertyKey, so the identity properties read
 * or write the registry on every access. Request methods build a URL and a hand-made JSON body,
 * start the web call with BeginInvoke and, except for SetCloudData, queue a response record in one
 * of four pending lists. The caller then polls the matching Process method, which ends the
 * completed calls, parses their replies and returns the finished records, leaving unfinished ones
 * queued for the next poll. GetLocalData, SetLocalData and most request starters serialize on one
 * shared lock; RegisterForNotifications and the Process methods take none.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using BelbeTia.Utils;
using SimpleJSON;

namespace BelbeTia.AccountServer
{
	public partial class AccountServerManager {

        #region Member accessors
        /// <summary>
        /// Each pending list holds requests that have been started but not yet collected. An entry
        /// leaves its list only when its Process method finds it completed.
        /// </summary>
        private List<NotificationRegistryResponse> NotificationRegistryPendingList { get; set; }
        private List<AccountDataResponseGET> AccountDataGetPendingList { get; set; }
        private List<AccountDataResponsePOST> AccountDataPostPendingList { get; set; }
        private List<AccountDataResponseCoins> AccountDataCoinsPendingList { get; set; }
        /// <summary>
        /// Base path put in front of every request URL. The constructor fills it from URLPath,
        /// while serverURL goes only to the web client and the registry.
        /// </summary>
        public string AccountServerURL { get; set; }
        /// <summary>
        /// Has no backing field: every get reads the account_id entry of the "accounts" registry
        /// section, and every set writes it there.
        /// </summary>
        public string AccountId
        {
            get { return ReadAccountId(); }
            set
            {
                WriteAccountId(value);
            }
        }
        /// <summary>
        /// Like AccountId, this is stored only in the registry, as device_id in the "devices"
        /// section.
        /// </summary>
        public string DeviceId
        {
            get { return ReadDeviceId(); }
            set
            {
                WriteDeviceId(value);
            }
        }
        /// <summary>
        /// Inside this class it changes only in ProcessCoinsResponses, and only when a reply
        /// carries data.value.
        /// </summary>
        public Int32 Coins { get; set; }
        #endregion

        /// <summary>
        /// Persistent store behind all local data and both identifiers. It is created in the
        /// constructor before the first property access.
        /// </summary>
        RegistryManager _registry = null;
        WebServiceClient webServiceClient = null;
        /// <summary>
        /// Guards the registry wrappers and the code that starts requests and queues their records.
        /// </summary>
        readonly object _lock = new object();
        string appId = null;

        /// <summary>
        /// The device id must be settled before the account id, because the account id falls back
        /// to it. Example: with an empty cache and deviceId "d1", both ids are stored as "d1", so
        /// IsLoggedIn starts false.
        /// </summary>
        public AccountServerManager(string serverURL, string URLPath, string userName, string password, string persistentDataPath, string deviceId, string appId)
        {

            webServiceClient = new WebServiceClient(serverURL, userName, password);
            NotificationRegistryPendingList = new List<NotificationRegistryResponse>();
            AccountDataGetPendingList = new List<AccountDataResponseGET>();
            AccountDataPostPendingList = new List<AccountDataResponsePOST>();
            AccountDataCoinsPendingList = new List<AccountDataResponseCoins>();

            AccountServerURL = URLPath;
            this.appId = appId;
            // The registry keeps its cache under the accountCache folder of persistentDataPath.
            _registry = new RegistryManager(serverURL, userName, password, persistentDataPath + "/accountCache/");
            
            // Determine if there is any deviceId / accountId from persistent data
            DeviceId = ReadDeviceId();
            // A stored device id wins over the deviceId argument. The argument is used only on the
            // first run or after the stored value has been cleared.
            if (String.IsNullOrEmpty(DeviceId))
            {
                // No device id found. Use whatever has passed from the calling routines.
                DeviceId = deviceId;
                WriteDeviceId(DeviceId);
            }
            AccountId = ReadAccountId();
            // A missing account id is replaced by the device id. IsLoggedIn relies on this: equal
            // ids mean no separate account is linked.
            if (String.IsNullOrEmpty(AccountId))
            {
                // The account Id is not currently mapped. In this case, use the device Id as the account id
                AccountId = DeviceId;
                WriteAccountId(AccountId);
            }
        }

        /// <summary>
        /// Logged in means that an account id different from the device id is stored. Example:
        /// device "d1" with account "a7" gives true, and device "d1" with account "d1" gives false.
        /// </summary>
        public Boolean IsLoggedIn
        {
            get { return ((DeviceId != AccountId) && !String.IsNullOrEmpty(AccountId) && !String.IsNullOrEmpty(DeviceId)); }
        }

		
		#region Account Registration

		
		#region Logout
		/// <summary>
		/// Writes the device id back as the account id, which makes IsLoggedIn false. Other cached
		/// sections are left in place; ResetLocalData is the call that clears them.
		/// </summary>
		public void ResetAccountId()
		{
			AccountId = DeviceId;
		}
		#endregion


		#region LoginToAccount
		/// <summary>
		/// Sets the account identifier used for subsequent requests.
		/// </summary>
		/// <param name="accountId">Account identifier.</param>
		public void SetAccountId(string accountId)
		{
			// A null or empty id is ignored, so the current account stays linked.
			if (!string.IsNullOrEmpty(accountId))
			{
				AccountId = accountId;
			}
		}
		#endregion


		#endregion


		#region Notifications

		/// <summary>
		/// Sends the registration as a JSON object with seven string fields. Each value is escaped
		/// first, so quotes or control characters in a token cannot break the body.
		/// </summary>
		public void RegisterForNotifications(string tokenId, string serverId, string protocol, string game, string topics)
        {
            AsyncMethodCallerNotificationRegistry requestDelegate = new AsyncMethodCallerNotificationRegistry(webServiceClient.PostData);
            string RESTURL = AccountServerURL + "/notification-registry";
            string content = "{\"server_id\":\"" + JsonEscape(serverId) + "\",";
            content += "\"device_id\":\"" + JsonEscape(DeviceId) + "\",";
            content += "\"account_id\":\"" + JsonEscape(AccountId) + "\",";
            content += "\"token_id\":\"" + JsonEscape(tokenId) + "\",";
            content += "\"protocol\":\"" + JsonEscape(protocol) + "\",";
            content += "\"game\":\"" + JsonEscape(game) + "\",";
            content += "\"topics\":\"" + JsonEscape(topics) + "\"";
            content += "}";

            // There is no completion callback. Completion is found by polling in
            // ProcessNotificationResponses; the manager itself is passed as the async state.
            IAsyncResult cookie = requestDelegate.BeginInvoke(RESTURL, content, null, this);

            // The record keeps the request arguments because ProcessNotificationResponses returns
            // the record itself, not the parsed reply.
            NotificationRegistryResponse response = new NotificationRegistryResponse();
            response.result = cookie;
            response.requestDelegate = requestDelegate;
            response.ServerId = serverId; 
            response.TokenId = tokenId; 
            response.Protocol = protocol; 
            response.Game = game; 
            response.Topics = topics;
            NotificationRegistryPendingList.Add(response);
        }
		#endregion

		#region "Process WebServiceCall results"
		/// <summary>
		/// Collects finished registrations. A completed entry is returned only when its reply is
		/// non-empty and parses to a JSON node. Entries that are still running stay queued for the
		/// next call.
		/// </summary>
		public List<NotificationRegistryResponse> ProcessNotificationResponses()
        {
			List<NotificationRegistryResponse> registryResults = new List<NotificationRegistryResponse>();
            List<NotificationRegistryResponse> doneList = new List<NotificationRegistryResponse>();
            foreach (NotificationRegistryResponse asyncResult in NotificationRegistryPendingList)
            {
                // Only completed calls are ended, so EndInvoke never blocks the polling thread.
                if (asyncResult.result.IsCompleted)
                {
                    try
                    {
                        // An InvalidOperationException from EndInvoke drops the entry below; any
                        // other exception thrown by the web call reaches the caller, and the entry
                        // stays in the list.
                        string value = asyncResult.requestDelegate.EndInvoke(asyncResult.result);
                        if (!string.IsNullOrEmpty(value))
                        {
                            // Turns JSON nulls into empty strings before parsing; the letters
                            // "null" inside a string value are left as they are.
                            value = JsonNullsToEmpty(value);
                            JSONNode jsonResponse = JSON.Parse(value);
                            // A reply that parses is returned as a success. A reply that does not
                            // parse is still removed from the queue but not returned.
                            if (jsonResponse != null)
                            {
                                registryResults.Add(asyncResult); // Store response for processing
                            }
                            doneList.Add(asyncResult);
                        }
                    }
                    catch (InvalidOperationException)
                    {   // Should not reach here but to safeguard the app
                        doneList.Add(asyncResult);
                    }
                }
            }

            // Remove the responses whose processing was completed in 'doneList'
            NotificationRegistryPendingList.RemoveAll((x) => doneList.Contains(x));
			// The returned list is new on each call, so the caller may keep it while further
			// polling goes on.
			return registryResults;
        }

		/// <summary>
		/// Collects finished GET requests and stores the decoded data in each record's Value. A
		/// completed entry is removed whether or not its body is empty; only non-empty bodies are
		/// returned.
		/// </summary>
		public List<AccountDataResponseGET> ProcessGetResponses()
        {
			List<AccountDataResponseGET> getDataResults = new List<AccountDataResponseGET>();
            List<AccountDataResponseGET> doneList = new List<AccountDataResponseGET>();
            foreach (AccountDataResponseGET asyncResult in AccountDataGetPendingList)
            {
                if (asyncResult.result.IsCompleted)
                {
                    try
                    {
                        string value = asyncResult.requestDelegate.EndInvoke(asyncResult.result);
                        if (!string.IsNullOrEmpty(value))
                        {
                            value = JsonNullsToEmpty(value);
                            // user_properties replies are read as name/value rows; other models
                            // are read as plain fields. The record's Key narrows the result, and a
                            // null Key from the key-less GetCloudData counts as no filter.
                            asyncResult.Value = ParseJsonResponseValues(value, (asyncResult.Model == UserPropertyType.user_properties), asyncResult.Key);

                            getDataResults.Add(asyncResult); // Store response for processing
                        }
                        doneList.Add(asyncResult);
                    }
                    catch (InvalidOperationException)
                    {   // Should not reach here but to safeguard the app
                        doneList.Add(asyncResult);
                    }
                }
            }

            // Remove the responses whose processing was completed in 'doneList'
            AccountDataGetPendingList.RemoveAll((x) => doneList.Contains(x));
			return getDataResults;
        }

		/// <summary>
		/// Collects finished POST requests, which SearchData queues. Every completed entry leaves
		/// the queue; only those with a non-empty body are returned.
		/// </summary>
		public List<AccountDataResponsePOST> ProcessPostResponses()
        {
    		List<AccountDataResponsePOST> postDataResults = new List<AccountDataResponsePOST>();
            List<AccountDataResponsePOST> doneList = new List<AccountDataResponsePOST>();
            foreach (AccountDataResponsePOST asyncResult in AccountDataPostPendingList)
            {
                if (asyncResult.result.IsCompleted)
                {
                    try
                    {
                        string value = asyncResult.requestDelegate.EndInvoke(asyncResult.result);
                        if (!string.IsNullOrEmpty(value))
                        {
                            // The body is not parsed here: Value holds the reply text with JSON
                            // nulls turned into empty strings.
                            asyncResult.Value = JsonNullsToEmpty(value);
                            postDataResults.Add(asyncResult); // Store response for processing
                        }
                    }
					catch (InvalidOperationException)
                    {   // Should not reach here but to safeguard the app
                        doneList.Add(asyncResult);
                    }
                    doneList.Add(asyncResult);
                }
            }

            // Remove the responses whose processing was completed in 'doneList'
            AccountDataPostPendingList.RemoveAll((x) => doneList.Contains(x));

			return postDataResults;
        }

        /// <summary>
        /// Collects finished coin updates and copies the server's balance into Coins. Every
        /// completed entry leaves the queue, and only non-empty replies are returned.
        /// </summary>
        public List<AccountDataResponseCoins> ProcessCoinsResponses()
        {
            List<AccountDataResponseCoins> coinsDataResults = new List<AccountDataResponseCoins>();
            List<AccountDataResponseCoins> doneList = new List<AccountDataResponseCoins>();
            foreach (AccountDataResponseCoins asyncResult in AccountDataCoinsPendingList)
            {
                if (asyncResult.result.IsCompleted)
                {
                    try
                    {
                        string value = asyncResult.requestDelegate.EndInvoke(asyncResult.result);
                        if (!string.IsNullOrEmpty(value))
                        {
                            JSONNode response = JSON.Parse(value);

                            // When data.value is missing, the record reports 0 but the manager's
                            // Coins keeps its last known balance. Example:
                            // {"data":{"value":120},"coins_change":-5} gives Coins 120 and
                            // CoinsChange -5.
                            if (response["data"]["value"] == null)
                            {
                                asyncResult.Coins = 0;
                            }
                            else
                            {
                                asyncResult.Coins = response["data"]["value"].AsInt;
                                Coins = asyncResult.Coins;
                            }
                            // Read from the top level of the reply, not from data. Here JSON nulls
                            // are not rewritten before parsing, unlike the other Process methods.
                            asyncResult.CoinsChange = response["coins_change"].AsInt;

                            coinsDataResults.Add(asyncResult); // Store response for processing
                        }
                    }
                    catch (InvalidOperationException)
                    {   // Should not reach here but to safeguard the app
                        doneList.Add(asyncResult);
                    }
                    doneList.Add(asyncResult);
                }
            }

            // Remove the responses whose processing was completed in 'doneList'
            AccountDataCoinsPendingList.RemoveAll((x) => doneList.Contains(x));

            return coinsDataResults;
        }
		#endregion

        #region "AD Operations local data processing"

        /// <summary>
        /// Maps a model to both its registry section and its URL path segment. user_coins is nested
        /// under properties, so coin requests go to ".../properties/coins". An unknown value gives
        /// "", which leaves the URL ending in "/".
        /// </summary>
        public static string GetPropertyKey(UserPropertyType model)
        {
            switch(model)
            {
                case UserPropertyType.user_accounts:
                    return "accounts";
                case UserPropertyType.user_devices:
                    return "devices";
                case UserPropertyType.user_activities:
                    return "activities";
                case UserPropertyType.user_properties:
                    return "properties";
                case UserPropertyType.user_coins:
                    return "properties/coins";
                default:
                    return "";
            }
        }
        
        #region "Get local data"
        /// <summary>
        /// Locked wrapper, so reads do not interleave with writes made through SetLocalData.
        /// </summary>
        public string GetLocalData(UserPropertyType model, string key)
        {
            lock (_lock)
            {
                return ReadLocalData(model, key);
            }
        }
        /// <summary>
        /// Returns the whole section as one "k1=v1;k2=v2" string, built by ReadLocalData.
        /// </summary>
        public string GetLocalData(UserPropertyType model)
        {
            lock (_lock)
            {
                return ReadLocalData(model);
            }
        }

        #endregion

        #region "Set local data"
        /// <summary>
        /// Writes only to the local registry; nothing is sent to the server.
        /// </summary>
        public void SetLocalData(UserPropertyType model, string key, string value)
        {
            lock (_lock)
            {
                WriteLocalData(model, key, value);
            }
        }
        /// <summary>
        /// Takes a "k1=v1;k2=v2" string; items without '=' are skipped by WriteLocalData.
        /// </summary>
        public void SetLocalData(UserPropertyType model, string keyValues)
        {
            lock (_lock)
            {
                WriteLocalData(model, keyValues);
            }
        }

		/// <summary>
		/// Searches the data.
		/// </summary>
		/// <returns><c>true</c>, if data was searched, <c>false</c> otherwise.</returns>
		/// <param name="accountIds">Account identifiers.</param>
		/// <param name="properties">Properties.</param>
        public bool SearchData(string[] accountIds, string[] properties)
        {
			// Always returns true once the request has started. The result arrives later through
			// ProcessPostResponses.
			lock (_lock)
            {
				AsyncMethodCallerAccountDataPOST requestDelegate = new AsyncMethodCallerAccountDataPOST(webServiceClient.PostData);
				UserPropertyType model = UserPropertyType.user_properties;
				
				// Builds {"account_ids":[...],"properties":[...]} with SimpleJSON, so the values
				// are escaped by the library. A null array makes the foreach throw
				// NullReferenceException.
				JSONClass requestBody = new JSONClass();
				
				foreach (string id in accountIds) {
					requestBody["account_ids"].Add(id);
				}
				foreach (string prop in properties) {
					requestBody["properties"].Add(prop);
				}
				
				string pBody = requestBody.ToString();
				
				// Posts to ".../properties" because the model is fixed to user_properties.
				IAsyncResult cookie = requestDelegate.BeginInvoke(AccountServerURL + "/" + GetPropertyKey(model), pBody, null, null);
			
				AccountDataResponsePOST response = new AccountDataResponsePOST();
				response.result = cookie;
				response.requestDelegate = requestDelegate;
				response.Model = model;
				AccountDataPostPendingList.Add(response);
			}
			return true;
        }
		#endregion

        #region "Get cloud data"

        /// <summary>
        /// For user_properties only the named key is fetched; for other models the key is ignored
        /// in the query and only stored, so it can filter the reply later. Query values are URL
        /// encoded.
        /// </summary>
        public bool GetCloudData(UserPropertyType model, string key)
        {
            lock (_lock)
            {
                AsyncMethodCallerAccountDataGET requestDelegate = new AsyncMethodCallerAccountDataGET(webServiceClient.GetData);
                string url = "";
                if (model == UserPropertyType.user_properties)
                {
                    url = AccountServerURL + "/" + GetPropertyKey(model) + "?account_id=" + Uri.EscapeDataString(AccountId) + "&name=" + Uri.EscapeDataString(key);
                }
                else
                {
                    url = AccountServerURL + "/" + GetPropertyKey(model) + "?account_id=" + Uri.EscapeDataString(AccountId) + "&device_id=" + Uri.EscapeDataString(DeviceId);
                }
                // No callback and no state object: the call is found later only through its queued
                // record.
                IAsyncResult cookie = requestDelegate.BeginInvoke(url, null, null);

                AccountDataResponseGET response = new AccountDataResponseGET();
                response.result = cookie;
                response.requestDelegate = requestDelegate;
                response.Model = model;
                response.Key = key;
                AccountDataGetPendingList.Add(response);
            }
            return true;
        }

		/// <summary>
		/// Delegates to the registry. Local writes in this class do not call it themselves.
		/// </summary>
		public void SaveSession()
		{
			_registry.SaveSession();
		}

        #endregion

        #region "Set cloud data"

        /// <summary>
        /// Writes the local copy before the post starts, so GetLocalData shows the new value at
        /// once, whatever the server later does.
        /// </summary>
        public bool SetCloudData(UserPropertyType model, string key, string value)
        {
            SetLocalData(model, key, value);

            lock (_lock)
            {
                AsyncMethodCallerAccountDataPOST requestDelegate = new AsyncMethodCallerAccountDataPOST(webServiceClient.PostData);
                // The IAsyncResult is not kept and no record is queued, so no Process method ever
                // returns a reply for this request.
                IAsyncResult cookie = requestDelegate.BeginInvoke(AccountServerURL + "/" + GetPropertyKey(model), FormatKeyValue(model, key, value), null, null);
            }
            return true;
        }

		/// <summary>
		/// Stores the pairs in the local "properties/coins" section, then posts them as a single
		/// JSON object. The reply is queued for ProcessCoinsResponses.
		/// </summary>
		public bool UpdateCoins(string keyValues)
		{
			SetLocalData(UserPropertyType.user_coins, keyValues);
			
            lock (_lock)
            {
				AsyncMethodCallerAccountDataPOST requestDelegate = new AsyncMethodCallerAccountDataPOST(webServiceClient.PostData);
				string url = AccountServerURL + "/" + GetPropertyKey(UserPropertyType.user_coins);
				// For user_coins, FormatKeyValues adds account_id, device_id and app_id unless the
				// pairs already contain account_id.
				IAsyncResult cookie = requestDelegate.BeginInvoke(url, FormatKeyValues(UserPropertyType.user_coins, keyValues), null, null);

				AccountDataResponseCoins response = new AccountDataResponseCoins();
				response.result = cookie;
				response.requestDelegate = requestDelegate;
                AccountDataCoinsPendingList.Add(response);
            }
            return true;
		}

        /// <summary>
        /// Always sends both the account_id and the device_id in the query. Key stays null, so
        /// ProcessGetResponses returns every row or field.
        /// </summary>
        public bool GetCloudData(UserPropertyType model)
        {
            lock (_lock)
            {
                AsyncMethodCallerAccountDataGET requestDelegate = new AsyncMethodCallerAccountDataGET(webServiceClient.GetData);
                IAsyncResult cookie = requestDelegate.BeginInvoke(AccountServerURL + "/" + GetPropertyKey(model) + "?account_id=" + Uri.EscapeDataString(AccountId) + "&device_id=" + Uri.EscapeDataString(DeviceId), null, null);

                AccountDataResponseGET response = new AccountDataResponseGET();
                response.result = cookie;
                response.requestDelegate = requestDelegate;
                response.Model = model;
                AccountDataGetPendingList.Add(response);
            }
            return true;
        }


        #endregion

        /// <summary>
        /// Turns a "k1=v1;k2=v2" string into a JSON body. Each item is split at its first '=';
        /// items without one are skipped.
        /// </summary>
        private string FormatKeyValues(UserPropertyType model, string keyValues)
        {
            // A null keyValues throws NullReferenceException at Split.
            string response = "";
            // For properties the output is an array of {app_id, account_id, name, value} objects.
            if (model == UserPropertyType.user_properties)
            {
                response = "[";
                string[] keyValueList = keyValues.Split(new Char[] { ';' });
                int count = 0;
                for (int i = 0; i < keyValueList.Length; i++)
                {
                    // Splits only at the first '=', so "k=a=b" gives the name k and the value
                    // "a=b". Example for user_properties: "lvl=3;bad" gives [{"app_id" :
                    // "<appId>","account_id" : "<AccountId>","name" : "lvl","value" : "3"}].
                    string[] keyValue = keyValueList[i].Split(new Char[] { '=' }, 2);
                    if (keyValue.Length == 2)
                    {
                        if (count != 0)
                        {
                            response = response + ",";
                        }
                        response = response + "{";
                        response = response + "\"app_id\" : \"" + JsonEscape(appId) + "\",";
                        response = response + "\"account_id\" : \"" + JsonEscape(AccountId) + "\",";
                        response = response + "\"name\" : \"" + JsonEscape(keyValue[0]) + "\",";
                        response = response + "\"value\" : \"" + JsonEscape(keyValue[1]) + "\"";
                        response = response + "}";
                        count++;
                    }
                }
                response = response + "]";
                return response;
            }
            else
            {
                string jsonHead = "[{";
                // Coins are sent as one object; every other model is wrapped in a one-element
                // array.
                if (model == UserPropertyType.user_coins)
                {
                    jsonHead = "{";
                }

                string[] keyValueList = keyValues.Split(new Char[] { ';' });
                int count = 0;
                bool hasAccountId = false;
                for (int i = 0; i < keyValueList.Length; i++)
                {
                    string[] keyValue = keyValueList[i].Split(new Char[] { '=' }, 2);
                    if (keyValue.Length == 2)
                    {
                        if (count != 0)
                        {
                            jsonHead = jsonHead + ",";
                        }
                        jsonHead = jsonHead + "\"" + JsonEscape(keyValue[0]) + "\" : \"" + JsonEscape(keyValue[1]) + "\"";
                        // Only an exact, case-sensitive "account_id" key counts.
                        hasAccountId = hasAccountId || keyValue[0] == "account_id";
                        count++;
                    }
                }
                // A caller-supplied account_id key overrides the current one.
                if (!hasAccountId)
                {
                    // The comma is left out when no pair was valid.
                    jsonHead = jsonHead + (count != 0 ? "," : "") + "\"account_id\" : \"" + JsonEscape(AccountId) + "\"";
					
                    // Reached only outside the user_properties branch, so device_id is added for
                    // every model except user_accounts. Example for user_devices, "os=ios": [{"os"
                    // : "ios","account_id" : "<AccountId>","device_id" : "<DeviceId>","app_id" :
                    // "<appId>"}].
                    if ((model != UserPropertyType.user_properties) && (model != UserPropertyType.user_accounts))
                    {
                        jsonHead = jsonHead + ",\"device_id\" : \"" + JsonEscape(DeviceId) + "\"";
                    }
                }
                // The leading comma is always valid: either a pair was written or account_id was
                // appended, so at least one member comes before app_id.
                jsonHead = jsonHead + ",\"app_id\" : \"" + JsonEscape(appId) + "\"";

                if(model == UserPropertyType.user_coins)
                {
                    jsonHead += "}";
                }
                else
                {
                    jsonHead += "}]";
                }

                return jsonHead;
            }
        }

        /// <summary>
        /// Builds the body for a single key/value post. Unlike FormatKeyValues, every case here is
        /// an array, including user_coins.
        /// </summary>
        private string FormatKeyValue(UserPropertyType model, string key, string value)
        {
            string response = "";
            switch (model)
            {
                case UserPropertyType.user_properties:
                case UserPropertyType.user_coins:
                    // Properties and coins are sent as a name/value row, not as a field named
                    // after the key.
                    response = "[{";
                    response = response + "\"name\" : \"" + JsonEscape(key) + "\"";
                    response = response + ",\"value\" : \"" + JsonEscape(value) + "\"";
                    response = response + ",\"account_id\" : \"" + JsonEscape(AccountId) + "\"";
                    response = response + ",\"app_id\" : \"" + JsonEscape(appId) + "\"";
                    response = response + "}]";
                    break;
                // Accounts send the key as a field name and leave out device_id.
                case UserPropertyType.user_accounts:
                    response = "[{";
                    response = response + "\"" + JsonEscape(key) + "\" : \"" + JsonEscape(value) + "\"";
                    response = response + ",\"account_id\" : \"" + JsonEscape(AccountId) + "\"";
                    response = response + ",\"app_id\" : \"" + JsonEscape(appId) + "\"";
                    response = response + "}]";
                    break;
                case UserPropertyType.user_activities:
                case UserPropertyType.user_devices:
                default:
                    // Any other model carries both ids. Example: key "os", value "ios" gives
                    // [{"os" : "ios","account_id" : ...,"device_id" : ...,"app_id" : ...}].
                    response = "[{";
                    response = response + "\"" + JsonEscape(key) + "\" : \"" + JsonEscape(value) + "\"";
                    response = response + ",\"account_id\" : \"" + JsonEscape(AccountId) + "\"";
                    response = response + ",\"device_id\" : \"" + JsonEscape(DeviceId) + "\"";
                    response = response + ",\"app_id\" : \"" + JsonEscape(appId) + "\"";
                    response = response + "}]";
                    break;
            }
            return response;
        }

        /// <summary>
        /// Escapes text for use inside a JSON string literal. A null string gives "", so a null id
        /// becomes an empty JSON string instead of an exception.
        /// </summary>
        private static string JsonEscape(string text)
        {
            if (text == null)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes each JSON null as an empty string; string literals are copied unchanged.
        /// </summary>
        private static string JsonNullsToEmpty(string json)
        {
            // The alternation consumes whole string literals, escapes included, before "null" can
            // match. Example: {"a":null,"b":"null"} becomes {"a":"","b":"null"}.
            return Regex.Replace(json, @"""(?:[^""\\]|\\.)*""|null", m => m.Value == "null" ? "\"\"" : m.Value);
        }

        /// <summary>
        /// Same order as the single-pair SetCloudData: the local registry is updated first, then
        /// the post starts and its reply is not queued.
        /// </summary>
        public bool SetCloudData(UserPropertyType model, string keyValues)
        {
            SetLocalData(model, keyValues);

            lock (_lock)
            {
                AsyncMethodCallerAccountDataPOST requestDelegate = new AsyncMethodCallerAccountDataPOST(webServiceClient.PostData);
                IAsyncResult cookie = requestDelegate.BeginInvoke(AccountServerURL + "/" + GetPropertyKey(model), FormatKeyValues(model, keyValues), null, null);
            }
            return true;
        }

        /// <summary>
        /// Reads one value from the first entry under data. With a key, a field of that name is
        /// preferred, then a name/value row whose name matches. With an empty key, the entry's
        /// value field is used. Parse errors and misses both give "".
        /// </summary>
        protected string ParseJsonResponseValue(string jsonResponse, string key)
        {
            try
            {
                JSONClass jsonObject = JSON.Parse(jsonResponse).AsObject;
                if (jsonObject["data"] != null)
                {
                    // Only the first entry is inspected; later entries are never checked.
                    JSONNode attributes = jsonObject["data"].AsObject[0];
                    if (key != "")
                    {
                        if (attributes[key] != null)
                        { 
                            return attributes[key].Value; 
                        }
                        else if ((attributes["name"] != null) && 
                                 (attributes["value"] != null) &&
                                 (attributes["name"] == key))
                        {
                            return attributes["value"].Value;
                        }
                    }
                    else
                    {
                        if ((attributes["name"] != null) &&
                            (attributes["value"] != null))
                        {
                            return attributes["value"].Value;
                        }
                    }
                }
            }
            catch (Exception ) { }
            return "";
        }

        /// <summary>
        /// Decodes the data array of a reply. In name/value mode the rows become "n1=v1;n2=v2", or
        /// the value for the row whose name equals key is returned. Otherwise every field becomes
        /// "k=v", or the value of the field named key is returned.
        /// </summary>
        protected string ParseJsonResponseValues(string jsonResponse, bool keyValue, string key)
        {
            try
            {
                JSONClass jsonObject = JSON.Parse(jsonResponse).AsObject;
                if (jsonObject["data"] != null)
                {
                    JSONArray attributesArray = jsonObject["data"].AsArray;

                    string response = "";
                    int count = 0;
                    // An element that is not a JSON object fails the cast. That exception is
                    // caught below and the method returns "".
                    foreach(JSONClass attributes in attributesArray)
                    {
                        if (keyValue)
                        {
                            bool foundKey = false;
                            foreach (KeyValuePair<string, JSONNode> row in attributes)
                            {
                                // Relies on "name" coming before "value" inside each row. Example:
                                // [{"name":"lvl","value":"3"},{"name":"xp","value":"10"}] gives
                                // "lvl=3;xp=10".
                                if (String.IsNullOrEmpty(key))
                                {
                                    if (row.Key == "name")
                                    {
                                        if (count != 0)
                                        {
                                            response = response + ";";
                                        }
                                        response = response + row.Value.Value;
                                        response = response + "=";
                                    }
                                    else if (row.Key == "value")
                                    {
                                        response = response + row.Value.Value;
                                        count++;
                                    }
                                }
                                else if (row.Key == "name")
                                {
                                    // foundKey is reset for each row, so a name match in one row
                                    // cannot select the value of another row.
                                    if (row.Value.Value == key)
                                    {
                                        foundKey = true;
                                    }
                                }
                                else if ((row.Key == "value") && (foundKey))
                                {
                                    return row.Value.Value;
                                }
                            }
                        }
                        else
                        {
                            // With a key, count stays 0 and nothing is appended before the match,
                            // so the returned text is the bare value. With no match the result is
                            // "".
                            foreach (KeyValuePair<string, JSONNode> row in attributes)
                            {
                                if (count != 0)
                                {
                                    response = response + ";";
                                }
                                if (!String.IsNullOrEmpty(key))
                                {
                                    if (key == row.Key)
                                    {
                                        response = response + row.Value.Value;
                                        return response;
                                    }
                                }
                                else
                                {
                                    response = response + row.Key;
                                    response = response + "=";
                                    response = response + row.Value.Value;
                                    count++;
                                }
                            }
                        }
                    }
                    return response;
                }
            }
            catch (Exception ){}
            // Any parse or shape error makes the result "", the same as a reply without data.
            return "";
        }
        #endregion

        #region "Operation affecting data processing"

        /// <summary>
        /// Reads the registry directly under the lock, not through the AccountId property. Only an
        /// exact "" is written back; a null read is returned as null.
        /// </summary>
        public string GetAccountId()
        {
            lock (_lock)
            {
                string accountId = ReadAccountId();
                if (accountId == "")
                {
                    accountId = "";
                    WriteAccountId(accountId);
                }
                return accountId;
            }
        }
        #endregion
	
        #region "Local registry operations"

        // "LocalData" local registry
        protected void WriteLocalData(UserPropertyType model, string key, string value)
        {
            // Each model's data goes into its own registry section, named by GetPropertyKey.
            _registry.SetLocalProperty(GetPropertyKey(model), key, value);
        }
        /// <summary>
        /// Parses "k1=v1;k2=v2" and writes all pairs in one SetLocalProperties call.
        /// </summary>
        protected void WriteLocalData(UserPropertyType model, string keyValues)
        {
            Dictionary<string, string> propertyList = new Dictionary<string, string>();
            string section = GetPropertyKey(model);
            foreach (string item in keyValues.Split(new Char[] { ';' }))
            {
                string[] array = item.Split(new Char[] { '=' }, 2);
                if (array.Length == 2)
                {
                    // A later duplicate key wins. Example: "a=1;a=2" stores a=2.
                    propertyList[array[0]] = array[1];
                }
            }
            _registry.SetLocalProperties(section, propertyList);
        }

        protected string ReadLocalData(UserPropertyType model, string key)
        {
            return _registry.GetLocalProperty(GetPropertyKey(model), key);
        }
        /// <summary>
        /// Joins the section's entries as "k=v" items separated by ';', in the order the dictionary
        /// enumerates them. An empty section gives "".
        /// </summary>
        protected string ReadLocalData(UserPropertyType model)
        {
            string section = GetPropertyKey(model);
            Dictionary<string, string> values = _registry.GetLocalProperties(section, null);
            string response = "";
            bool first = true;
            foreach (var item in values)
            {
                if (!first)
                    response = response + ";";
                response = response + item.Key + "=" + item.Value;
                first = false;
            }
            return response;
        }


        #endregion

        /// <summary>
        /// Deletes the accounts and properties sections but keeps devices, so the device id
        /// survives. It then relinks the account to the device, and IsLoggedIn turns false.
        /// </summary>
        public bool ResetLocalData()
        {
            // The device id is read once, before any section is touched.
            string deviceId = DeviceId;
            // Delete all local registry values before storing the actual deviceId as accountId again
            string accountsSection = GetPropertyKey(UserPropertyType.user_accounts);
            _registry.DeleteLocalSection(accountsSection);
            string propertiesSection = GetPropertyKey(UserPropertyType.user_properties);
            _registry.DeleteLocalSection(propertiesSection);

            string devicesSection = GetPropertyKey(UserPropertyType.user_devices);
            // An account_id entry is also kept in the devices section; AccountId itself reads only
            // the accounts section.
            _registry.SetLocalProperty(devicesSection, "account_id", deviceId);
            // The setter recreates the accounts section with account_id equal to the device id.
            AccountId = deviceId;
            return true;
        }

        /// <summary>
        /// This pair of helpers defines where the ids are stored: accounts/account_id and
        /// devices/device_id.
        /// </summary>
        protected string ReadAccountId()
        {
            return ReadLocalData(UserPropertyType.user_accounts, "account_id");
        }
        
        protected string ReadDeviceId()
        {
            return ReadLocalData(UserPropertyType.user_devices, "device_id");
        }
        protected void WriteAccountId(string id)
        {
            WriteLocalData(UserPropertyType.user_accounts, "account_id", id);
        }
        protected void WriteDeviceId(string id)
        {
            WriteLocalData(UserPropertyType.user_devices, "device_id", id);
        }
        /// <summary>
        /// Each value names both a registry section and a server path through GetPropertyKey.
        /// </summary>
        public enum UserPropertyType
        {
            user_accounts,
            user_devices,
            user_activities,
            user_properties,
            user_coins
        }
    }
}
