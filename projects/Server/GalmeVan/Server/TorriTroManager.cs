/*
 * Sends requests for competitions, fixtures, score updates, news and shops to a REST server in the
 * background and parses the replies on demand. Each Request method starts a call through
 * WebServiceClient and queues it in responseList, tagged with a TorriTroServerResponseType. The
 * matching process method must then be polled; it drains only the finished calls of its own type
 * and parses their JSON bodies into result objects. A request that lacks a required id or AppId is
 * dropped silently and never queued.
 */
using System;
using System.Collections.Generic;
using GalmeVan.Server.Results;
using SimpleJSON;

using BelbeTia.Utils;

namespace GalmeVan.Server
{
	public class TorriTroManager
	{
		/// <summary>
		/// Shared signature of GetData, PostData and PutData: a path and a body, which GET requests
		/// pass as null.
		/// </summary>
		public delegate string AsyncMethodCaller(string RESTURL, string content);

		public string AccountId { get; set; }
		public string AppId { get; set; }

		/// <summary>
		/// Prefix placed in front of every request path below.
		/// </summary>
		private string URLPath = "";

		/// <summary>
		/// One queued call: the tag used to find it, the delegate needed to end it, and the body it
		/// returned.
		/// </summary>
		private class TorriTroServerResponse {
			public TorriTroServerResponseType torriTroServerResponseType {
				get;
				set;
			}
			public IAsyncResult result {
				get;
				set;
			}
			public Delegate requestDelegate {
				get;
				set;
			}
			public string returnValue {
				get;
				internal set;
			}
			/// <summary>
			/// Every Request method stores an AsyncMethodCaller, so this cast holds. It is called
			/// only once IsCompleted is true, so it does not block, and it rethrows any exception
			/// the call raised.
			/// </summary>
			public string EndInvoke() {
				return ((AsyncMethodCaller)requestDelegate).EndInvoke(result);
			}
		}
		
		public enum TorriTroServerResponseType{
			GetCompetition,
			GetCompetitions,
			GetFixture,
			SubmitScore,
			GetRegistry,
			SetRegistry,
			GetNews,
			GetShop,
			SubmitShopActivity
		}

		public TorriTroManager(string serverURL, string URLPath, string userName, string password, string appId){
			webServiceClient = new WebServiceClient (serverURL, userName, password);
			responseList = new List<TorriTroServerResponse> ();
			this.URLPath = URLPath;
			this.AppId = appId;
		}

		/// <summary>
		/// Returns the finished calls of one type in the order they were queued, each with its body
		/// set, and calls not yet finished stay queued. A finished call is removed whether it
		/// returned a body, returned null or threw. Only non-null bodies are returned, so failures
		/// are dropped without a report.
		/// </summary>
		private List<TorriTroServerResponse> processResponses(TorriTroServerResponseType torriTroServerResponseType){
			List<TorriTroServerResponse> torriTroServerResponseList = responseList.FindAll (x => x.torriTroServerResponseType == torriTroServerResponseType);
			List<TorriTroServerResponse> responsesToRemove = new List<TorriTroServerResponse> ();

			List<TorriTroServerResponse> returnValue = new List<TorriTroServerResponse>();
			foreach (TorriTroServerResponse torriTroServerResponse in torriTroServerResponseList) {
				if (torriTroServerResponse.result.IsCompleted) {
					try {
						torriTroServerResponse.returnValue = torriTroServerResponse.EndInvoke();
						if (torriTroServerResponse.returnValue == null){
							responsesToRemove.Add (torriTroServerResponse);
							continue;
						}
						responsesToRemove.Add (torriTroServerResponse);
						returnValue.Add (torriTroServerResponse);
					} catch {
						responsesToRemove.Add (torriTroServerResponse);
						//error
					}
				}
			}

			// Removal happens after the loop so neither the filtered list nor the queue changes
			// while being enumerated.
			responseList.RemoveAll (x => x != null && responsesToRemove.Contains(x));

			return returnValue;
		}

		public Competitions processCompetitionResponses(){

			// Each GetCompetition body holds one competition.
			List<TorriTroServerResponse> torriTroServerResponseList = processResponses (TorriTroServerResponseType.GetCompetition);
			
			Competitions returnValue = new Competitions ();
			foreach (TorriTroServerResponse torriTroServerResponse in torriTroServerResponseList) {
				Competition competition = new Competition();
				competition.parseJSON(torriTroServerResponse.returnValue);
				returnValue.Add (competition);
			}
			return returnValue;
		}

		/// <summary>
		/// Each GetCompetitions body holds a whole list, and all the lists are merged into one
		/// result.
		/// </summary>
		public Competitions processCompetitionsResponses(){
			
			List<TorriTroServerResponse> torriTroServerResponseList = processResponses (TorriTroServerResponseType.GetCompetitions);
			
			Competitions returnValue = new Competitions ();
			foreach (TorriTroServerResponse torriTroServerResponse in torriTroServerResponseList) {
				Competitions competitions = new Competitions();
				competitions.parseJSON(torriTroServerResponse.returnValue);
				returnValue.AddRange(competitions);
			}
			return returnValue;
		}
		
		public List<Fixture> processFixtureResponses(){
			
			List<TorriTroServerResponse> torriTroServerResponseList = processResponses (TorriTroServerResponseType.GetFixture);
			
			List<Fixture> returnValue = new List<Fixture> ();
			foreach (TorriTroServerResponse torriTroServerResponse in torriTroServerResponseList) {
				Fixture fixture = new Fixture();
				fixture.parseJSON(torriTroServerResponse.returnValue);
				returnValue.Add (fixture);
			}
			return returnValue;
		}

		/// <summary>
		/// Discards the replies; calling it only keeps finished score submissions from piling up in
		/// responseList.
		/// </summary>
		public void processScoreSubmissionResponses(){
			processResponses (TorriTroServerResponseType.SubmitScore);
		}

		public List<ShopActivity> processShopActivitySubmissionResponses(){
			List<TorriTroServerResponse> torriTroServerResponseList = processResponses (TorriTroServerResponseType.SubmitShopActivity);
			
			List<ShopActivity> returnValue = new List<ShopActivity> ();
			foreach (TorriTroServerResponse torriTroServerResponse in torriTroServerResponseList) {
				// Each body carries a shop_activities array. Each element is turned back into JSON
				// text and parsed into its own ShopActivity, so one reply can yield several
				// results and a body without the key yields none.
				JSONNode responseObject = JSONNode.Parse(torriTroServerResponse.returnValue);
				if (responseObject != null && responseObject["shop_activities"] != null){
					foreach (JSONClass shopActivityReturn in responseObject["shop_activities"].AsArray){
						ShopActivity shopActivity = new ShopActivity();
						shopActivity.parseJSON(shopActivityReturn.ToString());	
						returnValue.Add (shopActivity);
					}
				}
			}
			return returnValue;
		}

		public List<News> processNewsResponses(){
			
			List<TorriTroServerResponse> torriTroServerResponseList = processResponses (TorriTroServerResponseType.GetNews);
			
			List<News> returnValue = new List<News> ();
			foreach (TorriTroServerResponse torriTroServerResponse in torriTroServerResponseList) {
				News news = new News();
				news.parseJSON(torriTroServerResponse.returnValue);
				returnValue.Add (news);
			}
			return returnValue;
		}

		public List<Shop> processShopResponses(){
			
			List<TorriTroServerResponse> torriTroServerResponseList = processResponses (TorriTroServerResponseType.GetShop);
			
			List<Shop> returnValue = new List<Shop> ();
			foreach (TorriTroServerResponse torriTroServerResponse in torriTroServerResponseList) {
				Shop shop = new Shop();
				shop.parseJSON(torriTroServerResponse.returnValue);
				returnValue.Add (shop);
			}
			return returnValue;
		}
		
		
		public void RequestGetCompetition(string competitionId){
			if (AppId == null || competitionId == null)
				return;
			AsyncMethodCaller operationDelegate = new AsyncMethodCaller(webServiceClient.GetData);
			// With URLPath "/api", AppId "5" and competitionId "3" the path is
			// "/api/competitions/appId/5/id/3".
			IAsyncResult result = operationDelegate.BeginInvoke(URLPath + "/competitions/appId/" + AppId + "/id/" + competitionId, null, null, null);

			//keep track of where it was sent and what it was
			TorriTroServerResponse torriTroServerResponse = new TorriTroServerResponse ();
			torriTroServerResponse.torriTroServerResponseType = TorriTroServerResponseType.GetCompetition;
			torriTroServerResponse.result = result;
			torriTroServerResponse.requestDelegate = operationDelegate;
			responseList.Add (torriTroServerResponse);
		}

		public void RequestGetAllCompetitions(){

			if (AppId == null)
				return;
			AsyncMethodCaller operationDelegate = new AsyncMethodCaller(webServiceClient.GetData);
			IAsyncResult result = operationDelegate.BeginInvoke(URLPath + "/competitions/appId/" + AppId, null, null, null);

			//keep track of where it was sent and what it was
			TorriTroServerResponse torriTroServerResponse = new TorriTroServerResponse ();
			torriTroServerResponse.torriTroServerResponseType = TorriTroServerResponseType.GetCompetitions;
			torriTroServerResponse.result = result;
			torriTroServerResponse.requestDelegate = operationDelegate;
			responseList.Add (torriTroServerResponse);

		}

		/// <summary>
		/// Posts a search body with app_id, account_id when it is set, and a tags array that is
		/// sent empty when tags is null.
		/// </summary>
		public void RequestGetShop(List<string> tags){

			if (AppId == null)
				return;
			AsyncMethodCaller operationDelegate = new AsyncMethodCaller(webServiceClient.PostData);

			JSONClass shopDataObject = new JSONClass ();

			shopDataObject ["app_id"] = AppId;

			if (AccountId != null) 
				shopDataObject ["account_id"] = AccountId;

			shopDataObject ["tags"] = new JSONArray ();
			if (tags != null) {
				foreach (string tag in tags) {
					// Index -1 appends to a SimpleJSON array, so the tags keep their order.
					shopDataObject ["tags"] [-1] = tag;
				}
			}

			IAsyncResult result = operationDelegate.BeginInvoke(URLPath + "/shops/search", shopDataObject.ToJSON(1), null, null);

			//keep track of where it was sent and what it was
			TorriTroServerResponse torriTroServerResponse = new TorriTroServerResponse ();
			torriTroServerResponse.torriTroServerResponseType = TorriTroServerResponseType.GetShop;
			torriTroServerResponse.result = result;
			torriTroServerResponse.requestDelegate = operationDelegate;
			responseList.Add (torriTroServerResponse);
		}

		public void RequestSubmitShopActivity(ShopActivity shopActivity){
			
			if (AppId == null)
				return;
			AsyncMethodCaller operationDelegate = new AsyncMethodCaller(webServiceClient.PostData);

			JSONClass shopActivityDataObject = new JSONClass ();
			
			// When no account is set, account_id is left out rather than sent as null.
			if (AccountId != null) 
				shopActivityDataObject["account_id"] = AccountId;

			JSONClass jsonShopActivity = new JSONClass ();
			jsonShopActivity ["shop_item_id"] = shopActivity.itemKey;
			jsonShopActivity ["activity_type"] = shopActivity.activityType.ToString();

			// Appends the single activity as the only element of the shop_activities array.
			shopActivityDataObject["shop_activities"][-1] = jsonShopActivity;
			
			IAsyncResult result = operationDelegate.BeginInvoke(URLPath + "/shop-activities", shopActivityDataObject.ToJSON(1), null, null);
			
			//keep track of where it was sent and what it was
			TorriTroServerResponse torriTroServerResponse = new TorriTroServerResponse ();
			torriTroServerResponse.torriTroServerResponseType = TorriTroServerResponseType.SubmitShopActivity;
			torriTroServerResponse.result = result;
			torriTroServerResponse.requestDelegate = operationDelegate;
			responseList.Add (torriTroServerResponse);
			
		}

		/// <summary>
		/// Unlike the other requests, this one does not need AppId.
		/// </summary>
		public void RequestGetFixture(string fixtureId){
			if (fixtureId == null)
				return;
			AsyncMethodCaller operationDelegate = new AsyncMethodCaller(webServiceClient.GetData);
			IAsyncResult result = operationDelegate.BeginInvoke(URLPath + "/fixtures/" + fixtureId, null, null, null);
			
			//keep track of where it was sent and what it was
			TorriTroServerResponse torriTroServerResponse = new TorriTroServerResponse ();
			torriTroServerResponse.torriTroServerResponseType = TorriTroServerResponseType.GetFixture;
			torriTroServerResponse.result = result;
			torriTroServerResponse.requestDelegate = operationDelegate;
			responseList.Add (torriTroServerResponse);
		}

		/// <summary>
		/// Sends a PUT that asks the server to increment the score, setting only the named team's
		/// score: team "teamB" with score 3 sets teamBScore to 3. A team other than "teamA" or
		/// "teamB" still sends the request, with neither score set.
		/// </summary>
		public void RequestSubmitScore(string fixtureId, string team, long score){
			if (fixtureId == null || team == null)
				return;
			AsyncMethodCaller operationDelegate = new AsyncMethodCaller(webServiceClient.PutData);

			Fixture fixture = new Fixture();
			
			fixture.fixtureId = fixtureId;

			if (team == "teamA")
				fixture.teamAScore = score;
			else if (team == "teamB")
				fixture.teamBScore = score;

			// AccountId is sent as the device id of the submission.
			fixture.deviceId = AccountId;
			
			IAsyncResult result = operationDelegate.BeginInvoke(URLPath + "/fixtures/" + fixtureId + "?alt=scoreIncrement", fixture.toJSON(), null, null);
			
			//keep track of where it was sent and what it was
			TorriTroServerResponse torriTroServerResponse = new TorriTroServerResponse ();
			torriTroServerResponse.torriTroServerResponseType = TorriTroServerResponseType.SubmitScore;
			torriTroServerResponse.result = result;
			torriTroServerResponse.requestDelegate = operationDelegate;
			responseList.Add (torriTroServerResponse);
		}

		/// <summary>
		/// Posts a news search whose id fields are optional and left out when null; unlike the shop
		/// bodies, the keys here are camelCase.
		/// </summary>
		public void RequestGetNews(string competitionId, string fixtureId){
			
			if (AppId == null)
				return;
			AsyncMethodCaller operationDelegate = new AsyncMethodCaller(webServiceClient.PostData);

			JSONClass searchJson = new JSONClass ();
			searchJson ["appId"] = AppId;

			if (competitionId != null)
				searchJson ["competitionId"] = competitionId;

			if (fixtureId != null)
				searchJson ["fixtureId"] = fixtureId;

			if (AccountId != null)
				searchJson ["accountId"] = AccountId;

			IAsyncResult result = operationDelegate.BeginInvoke(URLPath + "/news/search", searchJson.ToJSON(1), null, null);

			//keep track of where it was sent and what it was
			TorriTroServerResponse torriTroServerResponse = new TorriTroServerResponse ();
			torriTroServerResponse.torriTroServerResponseType = TorriTroServerResponseType.GetNews;
			torriTroServerResponse.result = result;
			torriTroServerResponse.requestDelegate = operationDelegate;
			responseList.Add (torriTroServerResponse);
		}

		private WebServiceClient webServiceClient;
		/// <summary>
		/// Holds queued calls of every type until the process method for that type collects them.
		/// </summary>
		private List<TorriTroServerResponse> responseList;
	}
}
