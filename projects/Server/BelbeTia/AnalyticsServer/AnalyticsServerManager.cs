using System;
using System.Runtime.Remoting.Messaging;
using SimpleJSON;
using System.Collections.Generic;

namespace BelbeTia.AnalyticsServer
{
	public class AnalyticsServerManager
	{
		private List<IMeasuredAd> measuredAds;
		private string analyticsServerURL="";
		private BelbeTia.Utils.WebServiceClient webServiceClient;
		private List<AnalyticsServerResponse> responseList;
        private string password;
        private string serverURL;
        private string userName;
        private string appId;

        public string DeviceId { get; set; }

        public string AccountId { get; set; }

        public List<string> ViewabilityExtra { get; set; }

		public AnalyticsServerManager(string serverURL, string urlPath, string userName, string password, string appId)
		{
            this.serverURL = serverURL;
            this.userName = userName;
            this.password = password;
            analyticsServerURL = urlPath;
            this.appId = appId;

			measuredAds=new List<IMeasuredAd>();
			webServiceClient=new BelbeTia.Utils.WebServiceClient(serverURL, userName, password);
			responseList=new List<AnalyticsServerResponse>();
		}
		
		
		/** Counts and submits overall ad exposure time. 
		 * 
		 * */
		public void MeasureAdsExposure(float timeSinceLastMeasurement){
			foreach(IMeasuredAd measuredAd in measuredAds){
				MeasureAdExposure(timeSinceLastMeasurement, measuredAd);
			}
			processResponses(); //process responses last because AdServers updated in SendMeasurementToServer can only receive one response at a time and will get resposnes messed up
		}
		
		/** Counts and submits ad exposure time for specific ad.
		 * 
		 * */
		private void MeasureAdExposure(float timeSinceLastMeasurement, IMeasuredAd measuredAd){
			
			
			// The first visible measurement only marks the ad visible and adds no time.
			if(measuredAd.IsVisible && !measuredAd.PreviouslyVisible){ //ad came into view
				measuredAd.PreviouslyVisible = true;

			}else if((measuredAd.IsVisible && measuredAd.ContentUpdated)||(!measuredAd.IsVisible && measuredAd.PreviouslyVisible)){ //ad went out of view or content updated and ad still on screen
				// The last interval is added, then the total is sent and reset. Clearing
				// PreviouslyVisible makes a still-visible ad count as newly visible on the next
				// measurement, which adds no time.
				measuredAd.ExposureTime+=timeSinceLastMeasurement;
				SendMeasurementToServer(measuredAd);
	
				measuredAd.ExposureTime=0;
				measuredAd.PreviouslyVisible = false;
				
			}else if(measuredAd.IsVisible && measuredAd.PreviouslyVisible){ //ad static on screen
				measuredAd.PreviouslyVisible = true;
				measuredAd.ExposureTime+=timeSinceLastMeasurement;

			}
			
			// Cleared on every measurement, so one content change triggers at most one send.
			measuredAd.ContentUpdated = false;
			
		}
		
		/** Sends a post to the AnalyticsServer to store an ad view event.
		 * 
		 * */

		private void SendMeasurementToServer(IMeasuredAd measuredAd){
			// Exposure of 1 or less is not sent, and the caller resets it anyway; 0.8 is dropped,
			// 1.2 is sent.
			if(measuredAd.ExposureTime>1){
                
				AsyncMethodCaller analyticsServerDelegate = new AnalyticsServerManager.AsyncMethodCaller(webServiceClient.PostData);
				JSONClass measurementData = new JSONClass();
                measurementData["appId"] = appId;
                measurementData["accountId"] = AccountId;
                measurementData["deviceId"] = DeviceId;
				// Index -1 appends the single inventoryViews entry, which the following lines
				// address as index 0.
				measurementData["inventoryViews"][-1]["inventoryId"]=measuredAd.InventoryId;
				measurementData["inventoryViews"][0]["assignmentId"]=measuredAd.AssignmentId;
                measurementData["inventoryViews"][0]["viewabilityComponents"]["N"].AsInt = 1;
                measurementData["inventoryViews"][0]["viewabilityComponents"]["Q"].AsFloat = 1;
                measurementData["inventoryViews"][0]["viewabilityComponents"]["T"].AsFloat = measuredAd.ExposureTime;
                measurementData["inventoryViews"][0]["viewabilityComponents"]["extra"]=JSONNode.Parse("[]");
                if (ViewabilityExtra != null)
                {
                    foreach (string extraItem in ViewabilityExtra)
                    {
                        measurementData["inventoryViews"][0]["viewabilityComponents"]["extra"][-1] = extraItem; //all the extras, or just one
                    }
                }
				IAsyncResult RemoteAsyncResult = analyticsServerDelegate.BeginInvoke(analyticsServerURL+"/inventoryviews", measurementData.ToJSON(1), null, null);
				
				AnalyticsServerResponse response = new AnalyticsServerResponse();
				response.result=RemoteAsyncResult;
				response.requestDelegate=analyticsServerDelegate;
				
				responseList.Add(response);
			}
		}
		
		/** Processes any outstanding responses from posts to the AnalyticsServer.
		 * 
		 * */
		private List<AnalyticsServerResponse> processResponses(){
			// Same list, not a copy; entries are removed only after the loop.
			List<AnalyticsServerResponse> responsesToCheck = responseList;
			List<AnalyticsServerResponse> responsesToReturn = new List<AnalyticsServerResponse>();
			
			foreach(AnalyticsServerResponse response in responsesToCheck)
			{
				if (response.result.IsCompleted)
				{
					// EndInvoke on a completed call returns without blocking.
					response.returnValue = response.EndInvoke();
					responsesToReturn.Add(response);
				}
			}
			
			responseList.RemoveAll((x) => x!=null && responsesToReturn.Contains(x));
			return responsesToReturn;
		}
		
		/** Register an object for measurement. For example on coming into view.
		 * 
		 * */
		public void RegisterMeasuredAd(IMeasuredAd adObject){
			// Counters reset so a re-registered ad starts with no exposure.
			adObject.ExposureTime=0.0f;
			adObject.PreviouslyVisible=false;
			measuredAds.Add(adObject);
		}
		
		/** Stop measuring an object. For example if the object goes out of use.
		 * 
		 * */
		public void UnRegisterMeasuredAd(IMeasuredAd adObject){
			//send measurement to server if not already send
			if(adObject.PreviouslyVisible && adObject.AssignmentId!=null){ //only send measurment if we have an assignment (remote ads)
				SendMeasurementToServer(adObject);
			}
			measuredAds.Remove(adObject);
		}
		
		public delegate string AsyncMethodCaller(String RESTURL, string content);
		
		/** An async response from an AnalyticsServer request
		 * 
		 * */
		private class AnalyticsServerResponse{
			public IAsyncResult result { get; set; }
			/// <summary>
			/// Held as Delegate; EndInvoke casts it back, so only an AsyncMethodCaller may be
			/// stored here.
			/// </summary>
			public Delegate requestDelegate  { get; set; }
			public string returnValue { get; internal set; }
			
			public string EndInvoke(){
				return ((AnalyticsServerManager.AsyncMethodCaller) requestDelegate).EndInvoke(result);
			}
		}
	}
}
