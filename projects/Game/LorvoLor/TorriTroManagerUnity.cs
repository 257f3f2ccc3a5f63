/*
 * Polls the TorriTro client every frame and keeps its latest competitions, fixtures, news and
 * shop. Partial answers are merged into the full list, and competition and fixture dates are
 * copied into the registry. Each change is announced with game events such as
 * "RefreshCompetitions", "RefreshFixtures", "RefreshNews" and "RefreshShop", which
 * Player.ShopItemsCall, for one, waits for. The Refresh and Submit methods only send requests, and
 * their results appear in a later Update. The manager also holds the player's picks (competition,
 * fixture, team, predictions), which FixtureInfo sets before loading the game scene.
 */
using UnityEngine;
using System.Collections.Generic;
using CalteTro;
using CalteTro.EventSystem;
using GalmeVan.Server;
using GalmeVan.Server.Results;

namespace LorvoLor {
	/// <summary>
	/// Unity-side wrapper of the competition, fixture, news and shop client.
	/// </summary>
	public class TorriTroManagerUnity : MonoBehaviour {

		#region singleton
		protected static bool _applicationIsQuitting = false;

		/// <summary>
		/// Competitions and Predictions start empty so they can be read before any answer arrives.
		/// News and Shop stay null until their first response.
		/// </summary>
		protected TorriTroManagerUnity() {
			Competitions = new Competitions();
			Predictions = new Dictionary<string, string>();
		}

		private void Awake() {
			Debug.Log("TorriTroManagerUnity awake " + this.ServerURL);

			GameObject singleton = GameObject.Find("(singleton) " + typeof(TorriTroManagerUnity).ToString());
			if (singleton != null && singleton != this.gameObject) {
				Destroy(this.gameObject);
			} else {
				_torriTroManager = new TorriTroManager(this.ServerURL, this.URLPath, this.UserName, this.Password, this.AppId);
				Events.instance.AddListener<GameEvent>(this.OnGameEvent);
			}
		}

		public virtual void OnApplicationQuit() {
			_instance = null;
			_applicationIsQuitting = true;
		}

		public void OnDestroy() {
			Events.instance.RemoveListener<GameEvent>(this.OnGameEvent);
		}

		protected static TorriTroManagerUnity _instance;
		public static TorriTroManagerUnity Instance {
			get {
				if (_applicationIsQuitting) {
					Debug.LogWarning("[Singleton] Instance 'TorriTroManagerUnity' already destroyed on application quit. Won't create again - returning null.");
					return null;
				}
				if (_instance == null) {
					var singletonObject = "(singleton) " + typeof(TorriTroManagerUnity).ToString();
					var gameObject = GameObject.Find(singletonObject);
					if (gameObject == null) {
						gameObject = new GameObject();
						gameObject.name = singletonObject;
					}
					DontDestroyOnLoad(gameObject);
					_instance = (TorriTroManagerUnity) FindObjectOfType(typeof(TorriTroManagerUnity));
					if (_instance == null) {
						_instance = gameObject.AddComponent<TorriTroManagerUnity>();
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

		protected TorriTroManager _torriTroManager;

		public Competitions Competitions { get; private set; }
		public News News { get; private set; }
		public Shop Shop { get; private set; }
		/// <summary>
		/// Chosen team ("teamA"/"teamB") by fixture id.
		/// </summary>
		public Dictionary<string, string> Predictions { get; private set; }

		public string SelectedCompetition { get; set; }
		public string SelectedFixture { get; set; }
		public string SelectedTeam { get; set; }

		void Update() {
			// The account id is copied every frame, so each request goes out for the currently
			// signed-in account.
			_torriTroManager.AccountId = AccountManagerUnity.Instance.AccountId;

			Competitions all = _torriTroManager.processCompetitionsResponses();
			// An empty batch keeps the previous list rather than clearing it.
			if (all.Count > 0) {
				Competitions = all;
				foreach (Competition competition in all) {
					StoreDates(competition);
				}
				Events.instance.Raise(new GameEvent("RefreshCompetitions"));
				Events.instance.Raise(new GameEvent("CompetitionDataUpdateCompleted"));
			}

			foreach (Competition competition in _torriTroManager.processCompetitionResponses()) {
				// A single competition answer replaces the entry with the same id, or is appended
				// if the id is new.
				int index = Competitions.FindIndex(c => c.competitionId == competition.competitionId);
				if (index >= 0) {
					Competitions[index] = competition;
				} else {
					Competitions.Add(competition);
				}
				StoreDates(competition);
				Events.instance.Raise(new GameEvent("RefreshCompetition", competition.competitionId));
				Events.instance.Raise(new GameEvent("CompetitionDataUpdateCompleted", competition.competitionId));
			}

			foreach (Fixture fixture in _torriTroManager.processFixtureResponses()) {
				// A fixture whose competition is not loaded is left out of the list, but its end
				// date is still saved and its events are still raised.
				if (Competitions.ContainsKey(fixture.competitionId)) {
					List<Fixture> fixtures = Competitions[fixture.competitionId].fixtures;
					int index = fixtures.FindIndex(f => f.fixtureId == fixture.fixtureId);
					if (index >= 0) {
						fixtures[index] = fixture;
					} else {
						fixtures.Add(fixture);
					}
				}
				RegistryManagerUnity.Instance.SetLocalProperty("fixture_" + fixture.fixtureId, "endDate", fixture.endDate.ToString());
				Events.instance.Raise(new GameEvent("RefreshFixtures", fixture.fixtureId));
				Events.instance.Raise(new GameEvent("FixtureDataUpdateCompleted", fixture.fixtureId));
			}

			foreach (News news in _torriTroManager.processNewsResponses()) {
				// Several answers in one frame each raise "RefreshNews", and the last one is kept.
				News = news;
				Events.instance.Raise(new GameEvent("RefreshNews"));
			}

			foreach (Shop shop in _torriTroManager.processShopResponses()) {
				Shop = shop;
				Events.instance.Raise(new GameEvent("RefreshShop"));
			}

			// Score submission answers are processed, but nothing is read from their result here.
			_torriTroManager.processScoreSubmissionResponses();
		}

		/// <summary>
		/// Keeps the dates GameManager.UpdateTimeLeft reads, as strings DateTime.Parse reads back.
		/// </summary>
		private void StoreDates(Competition competition) {
			// Fixture end dates written here are overwritten again by any later single fixture
			// answer.
			RegistryManagerUnity.Instance.SetLocalProperty("competition_" + competition.competitionId, "currentServerDateTime", competition.currentServerDateTime.ToString());
			foreach (Fixture fixture in competition.fixtures) {
				RegistryManagerUnity.Instance.SetLocalProperty("fixture_" + fixture.fixtureId, "endDate", fixture.endDate.ToString());
			}
		}

		protected void OnGameEvent(GameEvent e) {
			// Any script can raise "UpdateCompetitionData" to request a full competition reload.
			if (e.EventName == "UpdateCompetitionData") {
				RefreshCompetitions();
			}
		}

		public void RefreshCompetitions() {
			_torriTroManager.RequestGetAllCompetitions();
		}

		public void RefreshCompetition(string competitionId) {
			_torriTroManager.RequestGetCompetition(competitionId);
		}

		public void RefreshFixture(string fixtureId) {
			_torriTroManager.RequestGetFixture(fixtureId);
		}

		/// <summary>
		/// News of the app, narrowed to the selected competition and/or fixture when asked.
		/// </summary>
		public void RefreshNews(bool includeCompetition, bool includeFixture) {
			// A flag narrows the query only when the matching selection is set. For example,
			// includeCompetition true with SelectedCompetition empty still sends null, which asks
			// for all of the app's news.
			string competitionId = includeCompetition && !string.IsNullOrEmpty(SelectedCompetition) ? SelectedCompetition : null;
			string fixtureId = includeFixture && !string.IsNullOrEmpty(SelectedFixture) ? SelectedFixture : null;
			_torriTroManager.RequestGetNews(competitionId, fixtureId);
		}

		/// <summary>
		/// Asks the shop items whose tags meet these; the answer raises "RefreshShop".
		/// </summary>
		public void RefreshShop(List<string> tags) {
			_torriTroManager.RequestGetShop(tags);
		}

		public void SubmitScore(string fixtureId, string team, long score) {
			_torriTroManager.RequestSubmitScore(fixtureId, team, score);
		}
	}
}
