/*
 * Looks up asset metadata from the server by app and asset id in the background and turns
 * completed replies into AssetInfo objects. Lookup queues a request. ProcessResponses must then be
 * polled; it returns the assets whose lookups succeeded since the last call, which
 * FileServerManager.Download takes as input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using SimpleJSON;

using BelbeTia.Utils;
using System.IO;

namespace GalmeVan.Server
{
	public class ResourceServerManager
	{
		protected static string DefaultRepoInfoUrl = "http://downloads.datapacks.example/datapacks/info/";
		protected static string DefaultRepoDataUrl = "http://downloads.datapacks.example/datapacks/data/";
		
		private WebServiceClient _webServiceClient;
		
		public class ResourceServerResponse<T>
		{
			public IAsyncResult result { get; set; }
			public T requestDelegate { get; set; }
		}
		
		/// <summary>
		/// Each AssetInfo is also its own pending request, so the lookup result is written into the
		/// same object that was queued.
		/// </summary>
		public class AssetInfo : ResourceServerResponse<AsyncMethodCallerResource>
		{
			public string AppId { get; set; }
			public string AppName { get; internal set; }
			public string AssetId { get; internal set; }
			public string AssetName { get; internal set; }
			public string Version { get; set; }
			public string FileName { get; set; }
			public string Hash { get; set; }
			public long Size { get; set; }
			public FileType Type { get; set; }
			public string Description { get; set; }
		}
		
		public delegate string AsyncMethodCallerResource(string RESTURL, string content);
		public delegate Stream AsyncMethodCallerResourceAsStream(string RESTURL);
		
		public enum FileType
		{
			Unknown,
			Bundle,
			Config
		}
		
		private List<AssetInfo> _pendingList { get; set; }

		public string ServerPathUrl { get; internal set; }

		public ResourceServerManager (string serverUrl, string serverPathUrl, string userName, string password, string persistentDataPath)
		{
			_webServiceClient = new WebServiceClient(serverUrl, userName, password);
			_pendingList = new List<AssetInfo>();
			ServerPathUrl = serverPathUrl;
		}
		
		public bool Lookup (string appId, string assetId)
		{
			var reqeustDelegate = new AsyncMethodCallerResource(_webServiceClient.GetData);
			// With appId "7" and assetId "9" the path is ServerPathUrl +
			// "/lookup?app_id=7&asset_id=9"; the ids are appended as given.
			var uri = ServerPathUrl + "/lookup?app_id=" + appId + "&asset_id=" + assetId;
			var result = reqeustDelegate.BeginInvoke(uri, null, null, null);
			var info = new AssetInfo();
			info.result = result;
			info.requestDelegate = reqeustDelegate;
			info.AssetId = assetId;
			info.AppId = appId;
			_pendingList.Add(info);
			
			
			
			// Always returns true; the outcome is only known through ProcessResponses.
			return true;
		}
		
		/// <summary>
		/// Collects every completed lookup and removes it from the queue whatever the outcome,
		/// while unfinished ones wait for a later call. Only replies whose JSON has status 1 are
		/// returned; an empty body or any other status drops the lookup silently.
		/// </summary>
		public List<AssetInfo> ProcessResponses ()
		{
			var assetInfoCompletedList = new List<AssetInfo>();;
			List<AssetInfo> doneList = new List<AssetInfo>();

			foreach(var response in _pendingList)
			{
				if (response.result.IsCompleted)
				{
					try
					{
						IAsyncResult result = response.result;
						
						string data = response.requestDelegate.EndInvoke(result);
						
						if (data != null && data.Length > 0)
						{
							JSONNode responseJson = JSON.Parse(data);
							if (responseJson != null && responseJson["status"].AsInt == 1)
							{
								JSONClass resultData = responseJson["data"] as JSONClass;
								response.AppId 		= resultData["app_id"].Value;
								response.AppName 	= resultData["app_name"].Value;
								// The ids are overwritten with the values the server returned.
								response.AssetId 	= resultData["asset_id"].Value;
								response.AssetName 	= resultData["asset_name"].Value;
								response.Version 	= resultData["version"].Value;
								response.FileName 	= resultData["file_name"].Value;
								response.Hash 		= resultData["hash"].Value;
								response.Size 		= resultData["size"].AsLong;
								response.Type 		= GetType(resultData["type"].Value);
								response.Description= resultData["description"].Value;

								assetInfoCompletedList.Add(response);
							}
						}
					}
					catch(System.InvalidOperationException iox)
					{
					
					}
					finally
					{
						// Removal happens after the loop because the list cannot change while it
						// is being enumerated.
						doneList.Add(response);
					}
				}
			}

			foreach(var done in doneList)
			{
				_pendingList.Remove(done);
			}

			return assetInfoCompletedList;
		}
		
		/// <summary>
		/// Matches an enum name ignoring case, so "bundle" gives Bundle, while empty, null or
		/// unmatched text gives Unknown. Enum.Parse also accepts a numeric string, e.g. "2" gives
		/// Config.
		/// </summary>
		public static FileType GetType(string value)
		{
			try 
			{
				if (!string.IsNullOrEmpty(value))
				{
					return (FileType)Enum.Parse(typeof(FileType), value, true);
				}
			} catch (Exception )
			{

			}
			
			return FileType.Unknown;
		}



	}
}
