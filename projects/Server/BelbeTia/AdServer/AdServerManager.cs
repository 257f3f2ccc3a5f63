/*
 * Requests ad assignments and their media from an ad server without blocking, then stores the
 * media files on disk so they can be looked up by inventory id. GetAssignment and GetMedia start
 * asynchronous web calls and queue their handles. processResponses must be polled by the caller:
 * it collects the finished calls, writes media into the cache folder, and fills the
 * inventory-to-assignment and inventory-to-media maps. A finished assignment either queues a media
 * download or points its inventory at an already cached file, as ShouldDownloadMedia decides.
 * MediaCache keeps the known media ids and their change times in a local property section through
 * its registry manager.
 */
using System;
using System.Runtime.Remoting.Messaging;
using SimpleJSON;
using System.IO;
using System.Collections.Generic;

namespace BelbeTia.AdServer
{
	/// <summary>
	/// Map from media id to its MediaInfo, loaded from one local property section and written back
	/// to it, with each value stored as the JSON that MediaInfo.ToJson produces.
	/// </summary>
	public class MediaCache : Dictionary<String, MediaInfo> {
		private static String sectionName = "adMediaCache";
		
		private Utils.RegistryManager registryManager;
		
		/// <summary>
		/// Every key in the section is read back through the MediaInfo JSON constructor, so a
		/// stored value that does not parse still gives an entry (with a null mediaId) and is not
		/// skipped.
		/// </summary>
		public MediaCache(String persistentDataPath ) {
			registryManager = new Utils.RegistryManager(null, null, null, persistentDataPath);
			
			String[] InitKeys = registryManager.GetLocalPropertyKeys ( sectionName );
			foreach ( String Key in InitKeys ) {
				base [Key] = new MediaInfo ( registryManager.GetLocalProperty ( sectionName, Key ) );
			}
		}
		
		/// <summary>
		/// Deletes the whole section before writing each current entry, so keys removed from the
		/// dictionary also disappear from storage; every call rewrites all entries, not only the
		/// changed one.
		/// </summary>
		public void Flush() {
			//session level		
			registryManager.DeleteLocalSection ( sectionName );
			foreach ( String Key in Keys ) {
				registryManager.SetLocalProperty ( sectionName, Key, base[Key].ToJson() );
			}
		}
		
		internal void SaveSession() {
			registryManager.SaveSession ();
		}
	}
	
	/// <summary>
	/// A media id plus the time the server reports it last changed; ShouldDownloadMedia compares
	/// these times to decide whether a cached file is stale.
	/// </summary>
	public class MediaInfo {
		public String mediaId;
		public DateTime lastUpdated;
		
		/// <summary>
		/// Reads the shape that ToJson writes. If the text does not parse, both fields keep their
		/// defaults (null id, DateTime.MinValue). A missing or unparseable lastChanged falls back
		/// to the current local time, which makes the entry newer than any earlier cached time.
		/// </summary>
		public MediaInfo( string json ) {
			JSONNode info = JSON.Parse ( json );
			
			if(info == null)
				return;
			
			this.mediaId = (string) info ["mediaId"];
			if ( info [ "lastChanged" ] == null ) {
				this.lastUpdated = DateTime.Now;
			}
			else {
				try {
					// Convert.ToDateTime parses with the current culture, the same culture ToJson
					// used to write the month name.
					this.lastUpdated = Convert.ToDateTime ( ( string ) info [ "lastChanged" ]);
				} catch ( FormatException ) {
					this.lastUpdated = DateTime.Now;
				}
			}
		}
		
		public MediaInfo( String mediaId, DateTime lastUpdated ) {
			this.mediaId = mediaId;
			this.lastUpdated = lastUpdated;
		}
		
		public String ToJson() {
			JSONClass MediaInfoJson = new JSONClass ();
			MediaInfoJson[ "mediaId" ] = mediaId;
			// Seconds precision only: any fraction of a second is dropped, so a time read back can
			// be up to a second earlier than the one written.
			MediaInfoJson[ "lastChanged" ] = lastUpdated.ToString ( "d MMM yyyy HH:mm:ss" );
			return MediaInfoJson.ToJSON( 1 );
		}
	}
	
	public class AdServerManager
	{
        public string UserId { get; set; }

		private BelbeTia.Utils.WebServiceClient webServiceClient;
        /// <summary>
        /// Pending requests; entries leave these lists only in processResponses, once their call
        /// has completed.
        /// </summary>
        private List<AssignmentResponse> assignmentResponseList;
        private List<MediaResponse> mediaResponseList;
        private string persistentDataPath;
        private string cachePath;
        private string urlPath = "";
        private string appId;

        /// <summary>
        /// Signatures matching WebServiceClient.PostData and GetDataAsStream, so those calls can
        /// run through delegate BeginInvoke and be finished with EndInvoke.
        /// </summary>
        public delegate string AsyncMethodCallerAssignment(string RESTURL, string content);
        public delegate Stream AsyncMethodCallerMedia(string RESTURL);

        /// <summary>
        /// Keeps the IAsyncResult together with the delegate that produced it, because EndInvoke
        /// must be called on that same delegate instance with that result.
        /// </summary>
        private class AdServerResponse<T> {
            public IAsyncResult result { get; set; }
			public T requestDelegate { get;  set; }
            public string inventoryId { get; set; }
        }

        private class AssignmentResponse : AdServerResponse<AsyncMethodCallerAssignment>{ }

        /// <summary>
        /// Also carries what processResponses needs once the file is written: the media entry for
        /// the cache and the assignment id to record for the inventory.
        /// </summary>
        private class MediaResponse : AdServerResponse<AsyncMethodCallerMedia>{ public MediaInfo MediaInfo { get; set; } internal string assignmentId; }
		
		/// <summary>
		/// Inventory id to the media id of the file currently served for it; the next map holds
		/// inventory id to the latest assignment id. processResponses and Clear are the only
		/// writers, and GetMediaForInventory can also remove entries.
		/// </summary>
		private Dictionary<String, String> inventoryToMediaMap;

        private Dictionary<String, String> inventoryToAssignmentMap;
		private MediaCache mediaCache;

		public AdServerManager( String serverURL, String urlPath, String userName, String password, String persistentDataPath, String appId)
		{
			webServiceClient=new BelbeTia.Utils.WebServiceClient(serverURL, userName, password);
			assignmentResponseList=new List<AssignmentResponse>();
			mediaResponseList = new List<MediaResponse>();
            this.persistentDataPath = persistentDataPath;
            this.urlPath = urlPath;
            this.appId = appId;

            // Ends in a slash so that a media id appended to it forms a file path inside the
            // folder.
            cachePath = persistentDataPath + "/adCache/";
            if(!Directory.Exists(cachePath))
            {
                Directory.CreateDirectory(cachePath);
            }

			inventoryToMediaMap = new Dictionary<string, string>();
			inventoryToAssignmentMap = new Dictionary<string, string> ();
			
			if ( mediaCache == null ) {
				mediaCache = new MediaCache ( cachePath );
			}
		}
		
		/** Gets an assignment for a specified inventoryId. 
		 * 
		 * This causes a request to be sent to the ad server.
		 * 
		 * Once processed the request later resolves into an assignment and its media.
		 * 
		 * Before checking if assignments have been resolved this instance needs
		 * to be polled using processResponses.
		 * 
		 * @param inventoryId
		 * @param tags
		 */
		public void GetAssignment(String inventoryId, List<String> tags){
            // Request body: app id, inventory id, tags as a JSON array (empty when tags is null)
            // and the current UserId, so UserId should be set before this call.
            JSONClass assignmentRequestData = new JSONClass();
            assignmentRequestData["app_id"] = appId;
			assignmentRequestData["inventoryId"]=inventoryId;
			assignmentRequestData["tags"] = new JSONArray();
			if(tags!=null)
				foreach(String tag in tags){
					// Index -1 appends to the array.
					assignmentRequestData["tags"][-1]=tag;
				}
			assignmentRequestData["userId"]=UserId;

			AsyncMethodCallerAssignment assignmentRequest = new AsyncMethodCallerAssignment(webServiceClient.PostData);
			// Runs PostData off the calling thread; the reply string is collected by EndInvoke in
			// processResponses.
			IAsyncResult RemoteAsyncResult = assignmentRequest.BeginInvoke(urlPath+"/assignments", assignmentRequestData.ToJSON(1), null, null);
			
			AssignmentResponse response = new AssignmentResponse();
			response.result=RemoteAsyncResult;
			response.requestDelegate=assignmentRequest;
			response.inventoryId = inventoryId;
			
			assignmentResponseList.Add(response);
		}
		
		/** Request a media object for a given inventoryId
		 */
		public void GetMedia(MediaInfo mediaInfo, string inventoryId, string assignmentId){
            AsyncMethodCallerMedia mediaRequest = new AsyncMethodCallerMedia(webServiceClient.GetDataAsStream);
            // Downloads the raw media for this id; processResponses copies the stream to cachePath
            // plus the media id once it sees the call completed.
            IAsyncResult RemoteAsyncResult = mediaRequest.BeginInvoke(urlPath + "/media/" + mediaInfo.mediaId + "?alt=data", null, null);
			
			MediaResponse response = new MediaResponse();
			response.result=RemoteAsyncResult;
			response.requestDelegate=mediaRequest;
			response.MediaInfo = mediaInfo;
			response.inventoryId = inventoryId;
            response.assignmentId = assignmentId;
			
			mediaResponseList.Add(response);
		}
		
		/** Clears loaded assignments.
		 * 
		 * 
		 * */
		public void Clear(){
			inventoryToAssignmentMap.Clear();
			inventoryToMediaMap.Clear();
		}
		
		/** Returns the assignment id for a given inventoryId
		 * 
		 * */
		public String GetAssignmentForInventory(String inventoryId){
			if (!inventoryToAssignmentMap.ContainsKey (inventoryId) || inventoryToAssignmentMap [inventoryId] == null){
				return null;
			}else{
				return inventoryToAssignmentMap [inventoryId];
			}
		}
		
		/** Processes any outstanding responses from ad servers.
		 * 
		 * */
		public List<String> processResponses()
		{
			List<String> responsesToReturn = new List<String>();
						
			// Finished entries are gathered and removed after the loop, because removing from a
			// List inside its foreach throws.
			List<MediaResponse> mediaResponseToRemove = new List<MediaResponse>();
			foreach(MediaResponse response in mediaResponseList)
			{
				if (response.result.IsCompleted)
				{
					try {
						// Copies the stream in 4096-byte chunks; File.Create overwrites any older
						// file for the same media id.
						using (Stream data = response.requestDelegate.EndInvoke(response.result))
						using (FileStream fileStream = File.Create (cachePath + response.MediaInfo.mediaId))
						{
							int numReadBytes;
							byte[] buffer = new byte[4096]; 

							while ((numReadBytes = data.Read(buffer, 0, buffer.Length)) != 0)
							{
					    		fileStream.Write(buffer, 0, numReadBytes);
							}
						}
					
						inventoryToMediaMap[response.inventoryId] = response.MediaInfo.mediaId;
						inventoryToAssignmentMap[response.inventoryId] = response.assignmentId;
						
						// The cache entry is recorded only after the file has been fully written,
						// and the section is rewritten immediately.
						mediaCache[response.MediaInfo.mediaId] = response.MediaInfo;
						mediaCache.Flush();
					
				        responsesToReturn.Add(response.inventoryId);
						mediaResponseToRemove.Add(response);
					} catch ( InvalidOperationException ) {
						//Probably no assignments for this request.
						mediaResponseToRemove.Add(response);
					}
				}
			}
			mediaResponseList.RemoveAll((x)=>mediaResponseToRemove.Contains(x));

			List<AssignmentResponse> assignmentResponseToRemove = new List<AssignmentResponse>();
			foreach(AssignmentResponse response in assignmentResponseList)
			{
				if (response.result.IsCompleted)
				{
					try {
						// IsCompleted is already true here, so EndInvoke returns the reply without
						// waiting.
						string assignmentResponse = response.requestDelegate.EndInvoke(response.result);
						Console.WriteLine("AdServerManager assignment response" + assignmentResponse);
                        if (assignmentResponse == null) {
                            Console.WriteLine("AdServerManager no assignment available - null response");
                            assignmentResponseToRemove.Add(response);
                            continue;
                        }
                        // Expected shape: an object with assignmentId and a mediaIds array, whose
                        // objects each hold mediaId and optionally lastChanged.
                        var results = JSON.Parse(assignmentResponse);
                        if (results == null)
                        {
                            Console.WriteLine("AdServerManager no assignment available - json parse error");
                            assignmentResponseToRemove.Add(response);
                            continue;
                        }
                        string assignmentId = (string)results["assignmentId"];

                        // Recorded before any media decision, so the assignment is updated even
                        // when no media is downloaded.
                        inventoryToAssignmentMap[response.inventoryId] = assignmentId;

                        // A reply without mediaIds gives an empty array here, so the loop does
                        // nothing. Each element is serialized again and then parsed by the
                        // MediaInfo constructor.
                        foreach (JSONClass mediaIdsData in results["mediaIds"].AsArray)
                        {
                            MediaInfo mediaInfo = new MediaInfo(mediaIdsData.ToString());

                            if (ShouldDownloadMedia(mediaInfo))
                            {
                                GetMedia(mediaInfo, response.inventoryId, assignmentId);
                            }
                            else if (!inventoryToMediaMap.ContainsKey(response.inventoryId) || inventoryToMediaMap[response.inventoryId] != mediaIdsData["mediaId"].Value)
                            {
                                // Reached when the file is current: the inventory is pointed at
                                // the cached file and reported, but only when it was not already
                                // mapped to this media id, so an unchanged assignment is not
                                // returned again.
                                inventoryToAssignmentMap[response.inventoryId] = assignmentId;
                                // Serve cached media for this inventory item
                                inventoryToMediaMap[response.inventoryId] = (string)mediaIdsData["mediaId"];
                                responsesToReturn.Add(response.inventoryId);
                            }
                        }

                        // Removed whether or not downloads were queued; any queued MediaResponse
                        // now carries the inventory forward.
                        assignmentResponseToRemove.Add(response);
					} catch ( InvalidOperationException ) {
						//Probably no assignments for this request.
						assignmentResponseToRemove.Add(response);
					}
				}
			}
			assignmentResponseList.RemoveAll((x)=>assignmentResponseToRemove.Contains(x));
			return responsesToReturn;
		}

        public void SaveSession() {
            mediaCache.SaveSession();
        }
		
		/// <summary>
		/// True when the file is missing, when the cache has no entry for the id, or when the
		/// cached change time is earlier than the incoming one. Example: file present and cached
		/// time 10:00; an incoming 10:05 gives true, an incoming 10:00 gives false.
		/// </summary>
		private bool ShouldDownloadMedia( MediaInfo mediaInfo) {
			return 
				(
					!MediaFileExists ( mediaInfo.mediaId ) 
					||
					(
						!mediaCache.ContainsKey ( mediaInfo.mediaId )
						||
						mediaCache [ mediaInfo.mediaId ] == null
					)
				) 
				|| 
				(
					mediaCache.ContainsKey ( mediaInfo.mediaId ) 
					&&
					mediaCache [ mediaInfo.mediaId ] != null
					&&
					mediaCache [ mediaInfo.mediaId ].lastUpdated < mediaInfo.lastUpdated
				);
		}

        public byte[] GetMediaForInventory(String inventoryId)
        {
			// Null when nothing is mapped for this inventory.
			if ( !inventoryToMediaMap.ContainsKey ( inventoryId ) || inventoryToMediaMap [ inventoryId ] == null )
				return null;
			
			if ( MediaFileExists ( inventoryToMediaMap [ inventoryId ] ) ) {
		        // Reads the whole file into memory on every call.
		        return File.ReadAllBytes(cachePath + inventoryToMediaMap[inventoryId]);
			}
			else {
				//Remove references to a media asset that has been removed from disk
				inventoryToMediaMap.Remove ( inventoryId );
				return null;
			}
        }
		
		/// <summary>
		/// Checks existence on disk only; MediaCache is not consulted.
		/// </summary>
		private bool MediaFileExists( String mediaId ) {
			return File.Exists( cachePath + mediaId);
		}
	}

}
