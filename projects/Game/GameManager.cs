/*
 * Runs the game's flow through its scenes and through each shooting session. Scene loads set a
 * game state and flag a state change, which the next Update applies: audio, ad tags and analytics
 * tags are set for the scene, and in the Game scene a session starts. Nearly all other work is
 * driven by named GameEvents passed through the shared Events hub. OnGameEvent first routes each
 * event to the handler for the current scene, then handles login, audio and download events for
 * every scene. Inside a session, _currentSessionState gates shot handling so that stray events are
 * ignored; it moves from setup through panning to shots and results. Settings, counters and stats
 * are kept in RegistryManagerUnity and PlayerPrefs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// Server Libraries
using GalmeVan.Server.Results;

// Unity Libraries
using CalteTro;
using LorvoLor;
using CalteTro.EventSystem;
using UnityEngine.UI;

/// <summary>
/// One instance is shared across scenes through Instance; session counters and one-shot purchase
/// flags live in the fields below and are reset when a session or a shot starts.
/// </summary>
public class GameManager : MonoBehaviour {

	// CONTENT
	List<string> _flags = new List<string>();

	string _selectedFixture = string.Empty;
	string _selectedCompetition = string.Empty;
	string _selectedTeam = string.Empty;
	string _fixtureStatus = string.Empty;

	public int InitialBallCount = 10;
	public int GoalLowScore = 100;
	public int GoalHighScore = 500;
	public int PerfectScore = 1000;
	bool _isAudioEnabled = true;
	/// <summary>
	/// Member names must match the scene names exactly, because OnLevelWasLoaded parses the loaded
	/// scene name into this enum.
	/// </summary>
	private enum GameState { None, Frontend, ContestSelect, TeamSelect, Game }
	private enum SessionState { MatchResult, SessionSetup, Panning, Shot, ShotResult, SessionResult, GameResult }
	/// <summary>
	/// These names are sent as the parameter of camera events, so the camera side matches on these
	/// exact strings.
	/// </summary>
	enum CameraView { IntroCamView, IdleCamView, FlyCamView, GoalCamView, CoinsCamView };

	private GameState _currentGameState;
	/// <summary>
	/// Most shot events act only in the matching session state, so an event that arrives twice or
	/// late does nothing.
	/// </summary>
	private SessionState _currentSessionState;
	private float _lastStateChange;
	/// <summary>
	/// Set to InitialBallCount at session setup and when panning ends; lowered by RemoveBall
	/// events; the session ends when a shot result finds it at zero.
	/// </summary>
	private int _ballCount;
	private int _sessionScore;
	private int _shotScore;
	private int _totalShots;
	private int _totalShotsScored;
	private bool _isMatchOver;
	private bool _sceneLoaded;
	private bool _hasOpenedCurtain;
	private bool _isDoubleScoreShot;
	private bool _isPerfectPositionShot; //SpecialFX Logo confirmation
	private bool _isPerfectZone;
	/// <summary>
	/// While this is set, shots do not spend a ball; it is cleared by ExtraBallOver after three
	/// such shots.
	/// </summary>
	private bool _isExtraBall;
	private int _extraBallShots;
	private bool _targetHit;
	private Vector3 _playerPosition;
	private Vector3 _wind;
		
	void OnApplicationPause(bool pauseStatus) {
	}

	void OnApplicationQuit() {
		// Clearing the cached reference makes the getter search again if anything asks for
		// Instance after quitting starts.
		_instance = null;
	}

	protected GameManager() {
	}

	private static GameManager _instance;
	public static GameManager Instance
	{
		get
		{
			// Lookup order: the cached reference, then any GameManager in the scene, then an
			// object with the singleton name, then a new copy of the GameManager prefab.
			if (_instance == null) {
				_instance = (GameManager) FindObjectOfType(typeof(GameManager));
				if (_instance == null) {
			
					string singletonName = "(singleton) " + typeof(GameManager).ToString();
					GameObject instance = GameObject.Find(singletonName);
					if (instance == null) {
						instance = Instantiate(Resources.Load<GameObject>("Prefabs/GameManager"));
						instance.name = singletonName;
					}

					Debug.Log(singletonName);
					_instance = instance.GetComponent<GameManager>();

					// Both platform components are added and the object survives scene loads,
					// whether it was found by name or made from the prefab.
					instance.AddComponent<BelbeTiaAndroid>();
					instance.AddComponent<BelbeTiaIOS>();
					DontDestroyOnLoad(instance);
				}
			}
			return _instance;
		}
	}

	void Awake () {
		Debug.Log("dataPath=" + Application.dataPath);
		Debug.Log("persistentDataPath=" + Application.persistentDataPath);
		Debug.Log("temporaryCachePath=" + Application.temporaryCachePath);
		Debug.Log("streamingAssetsPath=" + Application.streamingAssetsPath);

		// Registered for the object's whole lifetime and removed again in OnDestroy.
		Events.instance.AddListener<GameEvent>(OnGameEvent);
		
		// Each helper manager comes from a prefab and is renamed to "(singleton) <type>", the same
		// naming scheme the Instance getter uses.
		_managers["Audio"]= Instantiate(Resources.Load<GameObject>("Prefabs/AudioManager"));
        _managers["Audio"].name = "(singleton) " + typeof(AudioManager).ToString();
			
		_managers["Facebook"]= Instantiate(Resources.Load<GameObject>("Prefabs/FacebookProvider"));
        _managers["Facebook"].name = "(singleton) " + typeof(FacebookProvider).ToString();

		_managers["Notification"]= Instantiate(Resources.Load<GameObject>("Prefabs/NotificationProvider"));
        _managers["Notification"].name = "(singleton) " + typeof(NotificationProvider).ToString();

		foreach (GameObject manager in _managers.Values) {
			DontDestroyOnLoad(manager);
		}
		bool audioPreference = true;
		// Boolean.TryParse accepts "True" or "False" in any letter case; a missing or unreadable
		// setting keeps audio on.
		if (Boolean.TryParse(RegistryManagerUnity.Instance.GetLocalProperty("Settings", "Audio"), out audioPreference)) {
			_isAudioEnabled = audioPreference;
		}
		
		// Requests updates for the app and flag bundles; no competition is selected yet at this
		// point, so its bundle is skipped.
		RequestDynamicResourceUpdate();

	}

	void Start() {
		HandleLoginUI();
		// Runs the same scene setup for the scene that is already loaded when the manager starts.
		OnLevelWasLoaded(Application.loadedLevel);
	}

	public static float ScreenCheckDelay = 0.5f;
	/// <summary>
	/// Turned off in the menu scenes and on in Game; CheckForScreenChange loops only while it is
	/// true.
	/// </summary>
	private static bool isScreenCheckEnabled = true;
	private static Vector2 resolution;
	private static DeviceOrientation deviceOrientation;
	private static ScreenOrientation screenOrientation;
	
	void OnDestroy() {
		Events.instance.RemoveListener<GameEvent>(OnGameEvent);
	}

	void Update () {
		// ChangeState runs on the frame after a level load, not inside the load callback.
		if (_sceneLoaded) {
			_sceneLoaded = false;
			ChangeState();
		}
		// GetKeyDown is true only on the frame the key is pressed, so holding it raises Back once.
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Events.instance.Raise(new GameEvent("Back"));
		}

		
		// The event handler only sets these request flags; the dialog is then created or destroyed
		// here on the main update loop.
		if (UseProgressBar) {
			if (_showProgressBar) {
				ShowProgressBarDialog();
			}
			if (_hideProgressBar) {
				HideProgressBarDialog();
			}
		}
	}

	void SetCurrentState(GameState state) {
		_currentGameState = state;
		// Records when the state changed as well as the new state.
		_lastStateChange = Time.time;
	}

	protected void OnLevelWasLoaded(int level) {
		// Enum.Parse throws if the loaded scene name is not a GameState member.
		GameState current = (GameState)Enum.Parse(typeof(GameState), Application.loadedLevelName);
 
		// On the first load the state is still None and Awake has already asked for updates;
		// afterwards only a change of scene asks again.
		if (_currentGameState == GameState.None) {
		} else if (current != _currentGameState) {
			// Resume dynamic resource loads
			RequestDynamicResourceUpdate();
		}

		// The exit button is hidden on iPhone and shown on every other platform.
		GameObject exitButton = GameObject.FindGameObjectWithTag("ExitButton");
		if (exitButton != null) {
			exitButton.SetActive(Application.platform != RuntimePlatform.IPhonePlayer);
		}

		// Clear ad list in the Ad Manager
		AdManagerUnity.Instance.Clear();

		// The state is stored now, but its effects are applied by ChangeState on the next Update.
		_sceneLoaded = true;
		_currentGameState = current;
	}

	protected void ChangeState()
	{
		// Config and audio are applied again on every state change, so new registry values take
		// effect on the next scene load.
		ReloadDynamicConfig();
		SetAudioEnabled(_isAudioEnabled);
		HandleLoginUI();

		switch (_currentGameState) 
		{
			case GameState.Frontend:
				// The three menu states share the same setup: music plays and ad and analytics
				// tags are emptied.
				isScreenCheckEnabled = false;
				
				AudioManager.Instance.Play("Music");
				AudioManager.Instance.Stop("Ambient");
				AdManagerUnity.Instance.Tags.Clear();
				AnalyticsManagerUnity.Instance.ViewabilityExtra.Clear();
				
				Events.instance.Raise(new GameEvent("UpdateCompetitionData"));
				Events.instance.Raise(new GameEvent("PollAdServer"));
				break;

			case GameState.ContestSelect:
				isScreenCheckEnabled = false;
				
				AudioManager.Instance.Play("Music");
				AudioManager.Instance.Stop("Ambient");
				AdManagerUnity.Instance.Tags.Clear();
				AnalyticsManagerUnity.Instance.ViewabilityExtra.Clear();
				break;

			case GameState.TeamSelect:
				isScreenCheckEnabled = false;
				
				AudioManager.Instance.Play("Music");
				AudioManager.Instance.Stop("Ambient");
				AdManagerUnity.Instance.Tags.Clear();
				AnalyticsManagerUnity.Instance.ViewabilityExtra.Clear();
				break;
			
			case GameState.Game:
				// Cleared so that the first ShotBegin of the session raises OpenCurtain.
				_hasOpenedCurtain = false;

				if (isScreenCheckEnabled == false) {
					isScreenCheckEnabled = true;
				}

				AudioManager.Instance.Stop("Music");
				AudioManager.Instance.Play("Ambient");

				// Setup ad variables 
				AdManagerUnity.Instance.Tags.Clear();
				// Tags carry the selection, e.g. competition "c1" becomes "competition_c1", so ad
				// requests are made for that match.
				AdManagerUnity.Instance.Tags.Add("competition_" + TorriTroManagerUnity.Instance.SelectedCompetition);
				AdManagerUnity.Instance.Tags.Add("fixture_" + TorriTroManagerUnity.Instance.SelectedFixture);
				AdManagerUnity.Instance.Tags.Add("team_" + TorriTroManagerUnity.Instance.SelectedTeam);
				
				AnalyticsManagerUnity.Instance.ViewabilityExtra.Clear();
				AnalyticsManagerUnity.Instance.ViewabilityExtra.Add("competition_" + TorriTroManagerUnity.Instance.SelectedCompetition);
				AnalyticsManagerUnity.Instance.ViewabilityExtra.Add("fixture_" + TorriTroManagerUnity.Instance.SelectedFixture);
				AnalyticsManagerUnity.Instance.ViewabilityExtra.Add("team_" + TorriTroManagerUnity.Instance.SelectedTeam);
				
				// Ask for ad for this scene
				Events.instance.Raise(new GameEvent("PollAdServer"));
				
				// Init game state
				Events.instance.Raise(new GameEvent("SessionSetupBegin"));

				break;
		}

		
		// Account, registry and ad data are saved after each state change.
		SaveSession();

	}

	private void SaveSession() {
		AccountManagerUnity.Instance.SaveSession();
		RegistryManagerUnity.Instance.SaveSession();
		AdManagerUnity.Instance.SaveSession();
	}

	private void UpdateTimeLeft() {

		// An empty fixture id hides the clock and stops here without starting a countdown.
		if (string.IsNullOrEmpty(_selectedFixture)) {
			// race condition may occur when Fixture data is being refreshed
			HideCountDownClock(true);
			Debug.Log("Session:no fixture information available");
			return;
		}
		if (_fixtureStatus == "running") {
			var currentServerDateTimeString = RegistryManagerUnity.Instance.GetLocalProperty("competition_" + _selectedCompetition, "currentServerDateTime");
			if (string.IsNullOrEmpty(currentServerDateTimeString)) {
				// race condition may occur when Fixture data is being refreshed
				HideCountDownClock(true);
				Debug.Log("Session:no currentServerDateTime information available");
				return;
			}
		
			// DateTime.Parse throws if the stored endDate is missing or cannot be read.
			DateTime fixtureEnd = DateTime.Parse(RegistryManagerUnity.Instance.GetLocalProperty("fixture_" + _selectedFixture, "endDate"));
			DateTime currentServerTime = DateTime.Parse(currentServerDateTimeString);

			Debug.Log("fixtureEnd:" + fixtureEnd.ToString() + "current server time:" + currentServerTime.ToString());

			// Example: an end time 30 minutes after the server time gives 1800 seconds, sent as
			// "1800" to SetCountdownTime.
			TimeSpan timeLeft = fixtureEnd - currentServerTime;
			Debug.Log("timeLeft:" + timeLeft.TotalSeconds);
			
			HideCountDownClock(false);
			Events.instance.Raise(new GameEvent("SetCountdownTime", string.Empty + timeLeft.TotalSeconds));
			Events.instance.Raise(new GameEvent("StartCountdown"));
		}
		else {
			HideCountDownClock(true);
			Events.instance.Raise(new GameEvent("StopCountdown"));
		}
	}
	
	private void HideCountDownClock(bool hide) {
		GameObject countDownClock = GameObject.Find("CountDownClock");
		if (countDownClock == null) {
			Debug.Log("countDownClock not found");
			return;
		}
		// The clock is hidden by moving it 100 units up rather than disabling it. A y below 100
		// moves up when hidden, a y above 100 moves down when shown, and a y of exactly 100 stays
		// put.
		Vector2 pos = countDownClock.transform.position;
		
		Debug.Log("HideCountDownClock");
		if (pos.y < 100) {
			if (hide) {
				pos.y = pos.y+100;
				countDownClock.transform.position = pos; 
			}
		}
		if (pos.y > 100) {
			if (hide == false) {
				pos.y = pos.y-100;
				countDownClock.transform.position = pos; 
			}
		}
	}
	
	private void HandleLoginUI() {
		// Logged-in users see LoggedInUI and DefaultUI; guests see LoggedOutUI and ActionUI.
		if (AccountManagerUnity.Instance.IsLoggedIn) {
			Utilities.Show("LoggedInUI");
			Utilities.Hide("LoggedOutUI");
			Utilities.Hide("ActionUI");
			Utilities.Show("DefaultUI");
		} else {
			Utilities.Hide("LoggedInUI");
			Utilities.Show("LoggedOutUI");
			Utilities.Show("ActionUI");
			Utilities.Hide("DefaultUI");
		}
	}

	private IEnumerator HandleLoginUICoroutine() {
		// Waits until the end of the current frame, then updates the login UI.
		yield return new WaitForEndOfFrame();
		HandleLoginUI();
	}

	protected virtual void OnGameEvent(GameEvent ge) {

		// The scene handler runs first, then the shared events below, so an event such as Back can
		// be handled by both switches.
		switch (_currentGameState) 
		{
			case GameState.Frontend: HandleFrontendEvents(ge); break;
			case GameState.ContestSelect: HandleContestSelectEvents(ge); break;
			case GameState.TeamSelect: HandleTeamSelectEvents(ge); break;
			case GameState.Game: HandleGameEvents(ge); break;
		}

		switch (ge.EventName) 
		{
			case "UpdateLoginUI": {
				HandleLoginUI();
				break;
			}
			case "LoggedIn": {
				// Coins are reset on every login, and the change is sent only while the account
				// reports it is logged in.
				AccountManagerUnity.Instance.ResetCoins();
				if (AccountManagerUnity.Instance.IsLoggedIn) {
					AccountManagerUnity.Instance.SendCoinsChange();
				}
				HandleLoginUI();
				break;
			}
			case "LoggedOut": {
				AccountManagerUnity.Instance.ResetCoins();
				Events.instance.Raise(new GameEvent("UpdateCoins"));
				StartCoroutine(HandleLoginUICoroutine());
				break;
			}
			case "Audio": {
				// Only the exact string "True" turns audio on; any other parameter mutes it and
				// saves that choice.
				SetAudioEnabled(ge.EventParameter == Boolean.TrueString);
				break;
			}
			case "DynamicResourceChanged": {
				// Check if our competition is current, update flags
				if (ge.EventParameter != TorriTroManagerUnity.Instance.SelectedCompetition) {
					break;
				}
				UpdateMyScoreFlag();
				break;
			}
			default: break;
		}

		// Start events set the show flag and finish or error events set the hide flag; Update
		// reads and clears both.
		if (UseProgressBar) {
			switch (ge.EventName) {
					case "UnpackStarted": 
					case "DownloadStarted": {
						_showProgressBar = true;
						break;
					}
					
					case "UnpackCompleted":
					case "AssetCorrupted":
					case "AssetReady": {
						_hideProgressBar = true;
						break;
					}
					default: break; 
			}
		}
	}

	protected void HandleFrontendEvents(GameEvent ge) {
		switch (ge.EventName) {
			case "Play": {
				// Play needs a login; a guest is shown the action UI instead.
				if (AccountManagerUnity.Instance.IsLoggedIn) {
					Application.LoadLevel("ContestSelect");
				}
				else {
					Utilities.Show("ActionUI");
					Utilities.Hide("DefaultUI");
				}
				break;
			}
			case "Practice": { 
				Application.LoadLevel("ContestSelect");
				break;
			}
			case "Back": {
				// Only show the exit dialogue if it's not there already
				GameObject canvas = GameObject.FindGameObjectWithTag("Canvas");
				// The dialog is looked up by its child name, which is set just below, so pressing
				// Back again does not stack a second copy.
				if (!canvas.transform.Find("ExitDialogue")) {
					GameObject exitDialogue;
					exitDialogue = Instantiate(Resources.Load<GameObject>("Prefabs/ExitDialogue"));
					exitDialogue.name = "ExitDialogue";
					exitDialogue.transform.SetParent(canvas.transform, false);
				}
				break;
			}
			case "Exit": {
				Application.Quit();
				break;
			}
			case "Resume": {
				Utilities.Destroy("Dialog");
				break;
			}
			default: break;
		}
	}

	protected void HandleContestSelectEvents(GameEvent ge) {
		switch (ge.EventName) 
		{
			case "Back": { 
				Application.LoadLevel("Frontend");
				break;
			}
			default: break;
		}
	}

	protected void HandleTeamSelectEvents(GameEvent ge) {
		switch (ge.EventName) 
		{
			case "Back": { 
				Application.LoadLevel("ContestSelect");
				break;
			}
			default: break;
		}
	}

	protected void HandleGameEvents(GameEvent ge) {
		switch (ge.EventName) 
		{
			case "Goal": {
				// The parameter must have three ';'-separated parts; any other count scores
				// nothing but still stops the ball.
				String[] data = ge.EventParameter.Split(';');

				if (data.Length == 3) {
					// The goal camera is used only if no target was hit earlier in this shot, so a
					// target hit keeps the coins camera view.
					if (_targetHit == false) {
						Events.instance.Raise(new GameEvent("SetCameraBrake", "0.0"));
						Events.instance.Raise(new GameEvent("SetCameraSpeed", "0.2"));
						Events.instance.Raise(new GameEvent("MoveCamera", CameraView.GoalCamView.ToString()));
					}
					
					// The first part looks like "zoneXmultiplier". Example: "high_scoreX2" gives
					// 500 × 2 = 1000 with the default scores.
					string[] scoreParts = data[0].Split('X');
					int multiplier = int.Parse(scoreParts[1]);
					
					// A bought perfect zone replaces the zone value with PerfectScore but keeps
					// the multiplier, so "low_scoreX3" gives 1000 × 3 = 3000.
					if (_isPerfectZone) {
						_shotScore += PerfectScore * multiplier;
					}
					else {
						
						// A zone name containing neither "low_score" nor "high_score" adds
						// nothing.
						if (data[0].IndexOf("low_score") >= 0) {
							_shotScore += GoalLowScore* multiplier;
						}
						else if (data[0].IndexOf("high_score") >= 0) {
							_shotScore += GoalHighScore* multiplier;
						}
						
					}
					Debug.Log("Scored:" + _shotScore);
					
					// The doubling applies to the whole shot score so far, e.g. 1000 becomes 2000.
					if (_isDoubleScoreShot) {
						_shotScore *= 2;
					}
					
					//reset perfect zone flag
					_isPerfectZone = false;
					
					AudioManager.Instance.Play("Cheer");
					AudioManager.Instance.Play("Score");
					Events.instance.Raise(new GameEvent("AddScore", string.Empty + _shotScore));
				}
				
				// Every Goal stops the ball; the following BallStopped event is what ends the
				// shot.
				Events.instance.Raise(new GameEvent("StopBall"));
				
				break;
			}

			case "Practise": {
				Events.instance.Raise(new GameEvent("SessionSetupBegin"));
				break;
			}

			case "SessionSetupBegin": {

				Utilities.Destroy("Dialog");

				// Check if we have a user-selected fixture
				_selectedCompetition = TorriTroManagerUnity.Instance.SelectedCompetition;
				// A countdown that ran out ends only its own fixture's match.
				_isMatchOver = _isMatchOver && _selectedFixture == TorriTroManagerUnity.Instance.SelectedFixture;
				// Saved after the comparison above, so the match-over flag is compared against the
				// previous session's fixture.
				_selectedFixture = TorriTroManagerUnity.Instance.SelectedFixture;
				_selectedTeam = TorriTroManagerUnity.Instance.SelectedTeam;

				// If the competition or fixture cannot be found, skins and flags are left as they
				// were and _fixtureStatus keeps its previous value.
				if (_selectedCompetition != null && 
					TorriTroManagerUnity.Instance.Competitions.ContainsKey(_selectedCompetition) && 
					TorriTroManagerUnity.Instance.Competitions[_selectedCompetition].fixtures != null)
				{
					Fixture fixture = TorriTroManagerUnity.Instance.Competitions[_selectedCompetition].fixtures.Find(x => x.fixtureId == _selectedFixture);
					if (fixture != null) {
						_fixtureStatus = fixture.status;
						
						string team = fixture.teamAName.ToLower();
						string teamNumber = "_a";
						// Any team value other than "teamB", null included, uses team A's names
						// and the "_a" artwork.
						if (_selectedTeam != null && _selectedTeam == "teamB") {
							team = fixture.teamBName.ToLower();
							teamNumber = "_b";
						}
					
						// assign the jersey artwork
						GameObject player = GameObject.Find("PlayerMesh");
						if (player != null) {
				
							Renderer rend = player.GetComponent<Renderer>();
							// Material slots 2 and 3 take the jersey texture and slot 1 takes
							// pants and socks, so the player mesh needs at least four materials.
							rend.materials[2].mainTexture = ResourceManagerUnity.Instance.Load<Texture2D>(fixture.competitionId, "Jerseys", team + "_jersey", "jersey" + teamNumber, "jpg");
							rend.materials[3].mainTexture = ResourceManagerUnity.Instance.Load<Texture2D>(fixture.competitionId, "Jerseys", team + "_jersey", "jersey" + teamNumber, "jpg");
							rend.materials[1].mainTexture = ResourceManagerUnity.Instance.Load<Texture2D>(fixture.competitionId, "Jerseys", team + "_pants_socks", "pants_socks" + teamNumber, "jpg");
						}
				
						//set team flags if they exist
						UpdateMyScoreFlag();

						//Load goal mesh material textures
						GameObject[] goalPosts = GameObject.FindGameObjectsWithTag("GoalPostMesh");
						foreach (GameObject goalpost in goalPosts) {
							if (goalpost) {
								Texture2D goalMeshTexture = ResourceManagerUnity.Instance.Load<Texture2D>(TorriTroManagerUnity.Instance.SelectedCompetition, "Game", "goal_and_pad_d", "goal_and_pad_d", "jpg");
								Renderer renderer = goalpost.GetComponent<MeshRenderer>();
								renderer.material.SetTexture("_MainTex", goalMeshTexture);
							}
						}
					}
				}
			
				// Per-session counters start again from the current InitialBallCount, which
				// ChangeState may have loaded from the registry.
				_ballCount = InitialBallCount;
				_shotScore = 0;
				_totalShots = 0;
				_totalShotsScored = 0;
				_sessionScore = 0;
				
				_currentSessionState = SessionState.SessionSetup;
				
				GenerateRandomPlayerPosition();
				UpdateTimeLeft();
				
				// All five stats are set to "0"; only shots-total and shots are updated again
				// during the session.
				RegistryManagerUnity.Instance.SetLocalProperty("stats", "score", "0");
				RegistryManagerUnity.Instance.SetLocalProperty("stats", "shots", "0");
				RegistryManagerUnity.Instance.SetLocalProperty("stats", "shots-total", "0");
				RegistryManagerUnity.Instance.SetLocalProperty("stats", "targets", "0");
				RegistryManagerUnity.Instance.SetLocalProperty("stats", "targets-total", "0");
			
				Events.instance.Raise(new GameEvent("UpdateFixtureData"));
				
				Events.instance.Raise(new GameEvent("UpdateCoins"));
				Events.instance.Raise(new GameEvent("SetBall", string.Empty + _ballCount));
				
				Events.instance.Raise(new GameEvent("SessionSetupEnd"));
				
				Events.instance.Raise(new GameEvent("PanningBegin"));
				
				
				// Practice mode applies when the fixture is not running or its countdown already
				// ended; otherwise the countdown starts.
				if (_fixtureStatus != "running" || _isMatchOver) 
				{
					Events.instance.Raise(new GameEvent("PractiseMode"));
				} else {
					Events.instance.Raise(new GameEvent("StartCountdown"));
				}
				
				break;
			}

			case "OpenCurtain":{
				// The flag is set only when a popup is shown. A logged-in player in a running
				// match gets no popup, so every ShotBegin raises OpenCurtain again with no visible
				// effect.
				if (_fixtureStatus != "running" || _isMatchOver) {
					_hasOpenedCurtain = true;
					ShowPopupMessage("PRACTICE MODE", "You are playing in practice mode.\nBe Ready To Add Your Score To Your Team’s Score!", "Icons/cog-icon-dia-ui");
				} else {
				
					if (!AccountManagerUnity.Instance.IsLoggedIn) {
						_hasOpenedCurtain = true;
						ShowPopupMessage("GUEST MODE", "You are playing in guest mode.\nLogin To Add Your Score To Your Team’s Score!", "Icons/visitor-icon-zoo");
					}
				}
				
				break;
			}

			case "UpdateFixtureData": {
				// Starts a chain: the refresh answers with RefreshCompetition, which in turn
				// refreshes the selected fixture.
				TorriTroManagerUnity.Instance.RefreshCompetition(_selectedCompetition);
				break;
			}
			
			case "RefreshCompetition": {
				Debug.Log("Updating Fixture data [start]");
				TorriTroManagerUnity.Instance.RefreshFixture(_selectedFixture);
				break;
			}
			
			case "RefreshFixtures": {
				break;
			}
			
			case "PanningBegin": {
				_currentSessionState = SessionState.Panning;
				
				Events.instance.Raise(new GameEvent("SetCameraBrake", "0.0"));
				Events.instance.Raise(new GameEvent("SetCameraSpeed", "0.4"));
				Events.instance.Raise(new GameEvent("SwitchCamera", CameraView.IntroCamView.ToString()));
				Events.instance.Raise(new GameEvent("MoveCamera", CameraView.IdleCamView.ToString()));
				break;
			}
			
			case "Resume": {
				Utilities.Destroy("Dialog");
				break;
			}
			
			case "OpenURL": {
				Application.OpenURL(ge.EventParameter);
				break;
			}
			
			case "TrackEnd": {
				// Panning underway
				if (_currentSessionState == SessionState.Panning) {
					// End of panning, enter ball positioning and shot setup
					if (ge.EventParameter == CameraView.IdleCamView.ToString()) {
				
						// Refresh ball count
						_ballCount = InitialBallCount;
				
						// Only the end of the track to IdleCamView during panning starts shooting;
						// other track ends are ignored.
						_currentSessionState = SessionState.Shot;
				
						Events.instance.Raise(new GameEvent("PanningEnd"));
				
						// Set wind vector - will triggers puffs of smoke and influence ball movement
						GenerateRandomWind();
						
						// Prepare ball 
						Events.instance.Raise(new GameEvent("ShotBegin"));
						
						// Audio cue to start taking shots
						AudioManager.Instance.Play("Whistle");
					}
				}
				break;
			}

			case "ShotBegin": {
				// First shot - open curtain
				if (_hasOpenedCurtain == false) {
					// Asks for the practice or guest popup at the start of a shot until one has
					// been shown this session.
					Events.instance.Raise(new GameEvent("OpenCurtain"));
				}

				Events.instance.Raise (new GameEvent("SwipeOn"));

				// Check for message about the shop
				int extraBallCost = 10;
				// Shown once per device, the first time a shot begins with at least 10 coins; the
				// PlayerPrefs key blocks it after that.
				if(!PlayerPrefs.HasKey("ShopMessage") && AccountManagerUnity.Instance.Coins >= extraBallCost){
					// Show Shop message
					GameObject canvas = GameObject.FindGameObjectWithTag("Canvas");
					GameObject shopMessage;
					shopMessage = Instantiate (Resources.Load<GameObject>("Prefabs/ShopMessage"));
					shopMessage.transform.SetParent(canvas.transform, false);

					// Never show this message again
					PlayerPrefs.SetInt("ShopMessage", 1);
				}

				Events.instance.Raise (new GameEvent ("UpdateCoins"));
				// Refresh score
				_shotScore = 0;

				// Check for message about SHOTS
				int numShots = PlayerPrefs.GetInt("numShots",0);
				// The counter stops at 3. Saved values 0, 1, 2, 3 become 1, 2, 3, 3, so the
				// message shows once, on the second shot ever.
				if(numShots <= 2){
					numShots ++;
					PlayerPrefs.SetInt("numShots", numShots);
				}

				if(numShots == 2){
					// Show SHOTS message
					GameObject canvas = GameObject.FindGameObjectWithTag("Canvas");
					GameObject shotsMessage;
					shotsMessage = Instantiate (Resources.Load<GameObject>("Prefabs/ShotsMessage"));
					shotsMessage.transform.SetParent(canvas.transform, false);
				}
				
				// Check for message about Countdown clock
				int numShotsCountDownMessage = PlayerPrefs.GetInt("numShotsToCountDownMessage",0);
				// Same scheme capped at 7: the message shows once, on the sixth shot ever.
				if(numShotsCountDownMessage <= 6){
					numShotsCountDownMessage ++;
					PlayerPrefs.SetInt("numShotsToCountDownMessage", numShotsCountDownMessage);
				}
				
				if(numShotsCountDownMessage == 6){
					// Show Countdown help message
					GameObject canvas = GameObject.FindGameObjectWithTag("Canvas");
					GameObject countDownMessage;
					countDownMessage = Instantiate (Resources.Load<GameObject>("Prefabs/CountDownMessage"));
					countDownMessage.transform.SetParent(canvas.transform, false);
				}
				break;
			}

			case "PitchExit": {
				// Leaving the pitch only stops the ball; the shot ends once BallStopped comes
				// back.
				if (_currentSessionState == SessionState.Shot) {
					Events.instance.Raise(new GameEvent("StopBall"));
				}
				break;
			}

			case "BallStopped": {
				if (_currentSessionState == SessionState.Shot) {
					Events.instance.Raise(new GameEvent("ShotEnd"));
				}
				break;
			}
			
			case "ShotEnd": {
				if (_currentSessionState == SessionState.Shot) {
					// The state moves to ShotResult first, so a repeat ShotEnd for the same shot
					// goes to the error branch.
					_currentSessionState = SessionState.ShotResult;
				
					// Add to ball count
					_totalShots++;
					RegistryManagerUnity.Instance.SetLocalProperty("stats", "shots-total", string.Empty + _totalShots);
				
					// Remove Ball Sprite
					if(!_isExtraBall){
						Events.instance.Raise(new GameEvent("RemoveBall"));
					} else if (++_extraBallShots == 3) {
						Events.instance.Raise(new GameEvent("ExtraBallOver"));
					}

					// Check shot result
					if (_shotScore == 0) {
						// Play miss sound and update display
						AudioManager.Instance.Play("Missed");
						Events.instance.Raise(new GameEvent("Missed"));
					}
					else {
						// Add to scored ball Count
						_totalShotsScored++;
					
						Events.instance.Raise(new GameEvent("Scored"));
					
						// Update stats
						RegistryManagerUnity.Instance.SetLocalProperty("stats", "shots", string.Empty + _totalShotsScored);
					}
				
					// Hide swipe labels
					Events.instance.Raise(new GameEvent("SwipeOff"));

					// Continue to result
					Events.instance.Raise(new GameEvent("ShotResultBegin", string.Empty + _shotScore));

					// Double score, perfect zone and the target hit apply to one shot only.
					_isDoubleScoreShot = false;
					_isPerfectZone = false;
					_targetHit = false;
					
					Debug.Log("Session Score = " + _sessionScore);
				
					//Reset Perfect Position animation
					if(_isPerfectPositionShot){
						// The perfect-position marker is hidden again once its shot ends.
						GameObject PerfectPosition = GameObject.FindGameObjectWithTag("PerfectPosition");
						SpriteRenderer specialFXLogo =PerfectPosition.transform.GetComponentInChildren<SpriteRenderer>();
						Animation specialFXAnimationLogo = PerfectPosition.transform.GetComponentInChildren<Animation>();

						specialFXLogo.enabled = false;
						specialFXAnimationLogo.Stop();
						
					}
				}
				else {
					Debug.Log("Error: in onShotEnd but no way in wrong state!");
				}
				break;
			}
			case "AddScore": {
			
				// Adds the shot score that the Goal handler raised; the parameter must be an
				// integer string.
				_sessionScore = _sessionScore + int.Parse(ge.EventParameter);
				break;
				
			} 
			
			case "ShotStarted": {
				Events.instance.Raise(new GameEvent("SetCameraSpeed", "0.01"));
				Events.instance.Raise(new GameEvent("SetCameraBrake", "0.04"));
				Events.instance.Raise(new GameEvent("FollowCamera", CameraView.FlyCamView.ToString()));
				
				AudioManager.Instance.Play("Kick");
				break;
			}
			
			case "TargetHit": {
				AudioManager.Instance.Play("Target");
				_targetHit = true;
				Events.instance.Raise(new GameEvent("SetCameraBrake", "0.0"));
				Events.instance.Raise(new GameEvent("SetCameraSpeed", "0.2"));
				Events.instance.Raise(new GameEvent("MoveCamera", CameraView.CoinsCamView.ToString()));
				break;
			}
			case "AddBall": {
				if (ge.EventParameter != string.Empty) {
					// An empty parameter adds one ball; otherwise the parameter is parsed as the
					// number of balls to add.
					_ballCount += int.Parse(ge.EventParameter);
				} else {
					_ballCount++;
				}
				break;
			}
			
			case "RemoveBall": {
				_ballCount--;
				break;
			}
			
			case "ShotResultBegin": {
				if (_currentSessionState == SessionState.ShotResult) {
					
					// Passes straight on to ShotResultEnd, whose handler does not read the "3"
					// parameter.
					Events.instance.Raise(new GameEvent("ShotResultEnd", string.Empty + 3));
				}
				
				break;
			}
			
			case "ShotResultEnd": {
				if (_currentSessionState == SessionState.ShotResult) {
				
					// Balls left: the player gets a new position and wind and the next shot
					// begins. No balls left: the session result is shown.
					if (_ballCount > 0) {
						// Reset to accept new shot
						_currentSessionState = SessionState.Shot;
						GenerateRandomPlayerPosition();
						GenerateRandomWind();
						Events.instance.Raise(new GameEvent("SetCameraSpeed", "0.4"));
						Events.instance.Raise(new GameEvent("MoveCamera", CameraView.IdleCamView.ToString()));
						Events.instance.Raise(new GameEvent("ShotBegin"));
					}
					else {
					
						// End of match, show results
						_currentSessionState = SessionState.SessionResult;
					
						Events.instance.Raise(new GameEvent("SessionResultBegin"));
					
						// A score is submitted only for a running fixture whose countdown has not
						// ended, and only for a logged-in player.
						if (_fixtureStatus != "running" || _isMatchOver) 
						{
							Debug.Log("Practice mode - Session score not submitted.");
						} 
						else if (!AccountManagerUnity.Instance.IsLoggedIn) 
						{
							Debug.Log("Guest mode - Session score not submitted.");
						}
						else 
						{
							LocationManagerUnity.Instance.SubmitLocation("SubmitScore",
								new Dictionary<string, string>() {
									{ "action", "submit_score" },
									{ "selected_competition", _selectedCompetition },
									{ "selected_fixture", _selectedFixture },
									{ "selected_team", _selectedTeam },
									{ "score", _sessionScore + string.Empty }},
								string.Empty);
						
							TorriTroManagerUnity.Instance.SubmitScore(_selectedFixture, _selectedTeam, _sessionScore);
							Debug.Log("Score submitted.");
						}
						// Cleared in every mode, so the next session starts at zero.
						_sessionScore = 0;
					}
				}
				break;
			}

			case "PlayAgain": {
				// Restarts only from the result screen; the ad server is polled either way.
				if (_currentSessionState == SessionState.SessionResult) {
					Events.instance.Raise(new GameEvent("SessionResultEnd"));
					Events.instance.Raise(new GameEvent("SessionSetupBegin"));
				}
				
				Events.instance.Raise(new GameEvent("PollAdServer"));
				break;
			}
			
			case "CountdownEnd" : {
				// Stays set until a session starts on a different fixture.
				_isMatchOver = true;
				break;	
			}
			
			case "SessionResultBegin" : {
				// Cleared so the next session shows its mode popup again.
				_hasOpenedCurtain = false;
				
				AudioManager.Instance.Play("SessionResult");
				
				ShowResultDialog();

				Events.instance.Raise(new GameEvent("SetCameraBrake", "0.0"));
				Events.instance.Raise(new GameEvent("SetCameraSpeed", "0.2"));
				Events.instance.Raise(new GameEvent("MoveCamera", CameraView.GoalCamView.ToString()));

				break;
			}
			
			
			case "CompetitionDataUpdateCompleted" : {
				UpdateTimeLeft();
				break;
			}
			case "FixtureDataUpdateCompleted" : {
				UpdateTimeLeft();
				break;
			}

			case "PlayButtonFX": {
				AudioManager.Instance.Play("Button");
				break;
			}
			case "Back": { 
				// Spawn the pause screen
				GameObject canvas = GameObject.FindGameObjectWithTag("Canvas");
				GameObject pauseDialogue;
				pauseDialogue = Instantiate (Resources.Load<GameObject>("Prefabs/PauseDialogue"));
				pauseDialogue.transform.SetParent(canvas.transform, false);
				break;
			}

			case "DoubleScorePurchase": {
				// Purchase flags stay set until they are used; ShotEnd clears the double-score and
				// perfect-zone flags.
				_isDoubleScoreShot = true;
				break;
			}
				
			case "PerfectPositionPurchase": { 
				if (_currentSessionState == SessionState.Shot) {
					Events.instance.Raise(new GameEvent("CloseDialogue"));
					// Allowed only while a shot is pending. It moves the ball to the marker and
					// starts the shot again, which also resets _shotScore.
					setPerfectPosition();
					Events.instance.Raise(new GameEvent("SetCameraSpeed", "0.4"));
					Events.instance.Raise(new GameEvent("MoveCamera", CameraView.IdleCamView.ToString()));
					Events.instance.Raise(new GameEvent("ShotBegin"));
				}
				break;
			}
				
			case "PerfectZonePurchase": { 
				_isPerfectZone = true;
				break;
			}
			case "ExtraBallPurchase": { 
				// Starts a new run of three extra-ball shots, even if one was already running.
				_isExtraBall = true;
				_extraBallShots = 0;
				break;
			}
			case "ExtraBallOver": { 
				_isExtraBall = false;
				break;
			}
			
			// Events this handler does not know return here, so only handled events reach the log
			// line below.
			default: return;
		}
		
		Debug.Log("GameManager " + ge.EventName + " " + ge.EventParameter);
	}

	private void UpdateMyScoreFlag() {

		GameObject selectedTeamFlag = GameObject.Find("SelectedTeamFlag");
		if (selectedTeamFlag != null) {
			// Needs an Image on the SelectedTeamFlag object; without it nothing changes.
			Image flagImage = selectedTeamFlag.GetComponent<Image>();
			if (flagImage != null) {
				
				string competitionId = TorriTroManagerUnity.Instance.SelectedCompetition;
				string fixtureId = TorriTroManagerUnity.Instance.SelectedFixture;
				string team = TorriTroManagerUnity.Instance.SelectedTeam;

				if (string.IsNullOrEmpty(competitionId) || string.IsNullOrEmpty(fixtureId) || string.IsNullOrEmpty(team)) { // safety
					return;
				}
				
				Competition comp = TorriTroManagerUnity.Instance.Competitions[competitionId];
				// The flag comes from the "flags_<AppId>" bundle, using the lower-cased team name
				// for the selected side; any team other than "teamA" uses team B.
				foreach (var fixture in comp.fixtures) {
					if (fixture.fixtureId == fixtureId) {
						if (team == "teamA") {
							flagImage.sprite = ResourceManagerUnity.Instance.Load<Sprite>("flags_" + TorriTroManagerUnity.Instance.AppId, "Flags", fixture.teamAName.ToLower(), "flag_a", "png");
						}
						else {
							flagImage.sprite = ResourceManagerUnity.Instance.Load<Sprite>("flags_" + TorriTroManagerUnity.Instance.AppId, "Flags", fixture.teamBName.ToLower(), "flag_b", "png");
						}
					}
				}
			}
		}
	}

	private void GenerateRandomWind() {
		// A random direction of 0–360° around the up axis and a strength from 0 to 1; the wind has
		// no vertical part.
		var angleHoriz = UnityEngine.Random.value * 360.0f;
		var magHoriz = UnityEngine.Random.value;

		// Example: an angle of 90 and a magnitude of 0.5 turn forward (0,0,1) into (0.5,0,0), sent
		// as "0.5 0 0".
		_wind = Quaternion.AngleAxis(angleHoriz, Vector3.up) * (magHoriz * Vector3.forward);
		
		Debug.Log("Setting wind...");
		
		Events.instance.Raise(new GameEvent("SetWind", _wind.x + " " + _wind.y + " " + _wind.z));
		
		int numWind = PlayerPrefs.GetInt("numWinds",0);
		// The counter stops at 5, so the wind help appears once, on the fourth wind ever.
		if(numWind <= 4){
			numWind ++;
			PlayerPrefs.SetInt("numWinds", numWind);
		}
		
		if(numWind == 4){
			// Show WIND help message
			GameObject canvas = GameObject.FindGameObjectWithTag("Canvas");
			GameObject windMessage;
			windMessage = Instantiate (Resources.Load<GameObject>("Prefabs/WindMessage"));
			windMessage.transform.SetParent(canvas.transform, false);
		}
	}

	private void GenerateRandomPlayerPosition() {
		_playerPosition = Vector3.zero;
		
		GameObject ballAnno = GameObject.FindGameObjectWithTag("BallAnno");
		if (ballAnno != null) {
			// X and z are chosen at random inside the BallAnno mesh bounds and y stays 0; without
			// that object the position is zero and no event is sent.
			Bounds bounds = ballAnno.GetComponent<MeshRenderer>().bounds;
			
			_playerPosition.x = bounds.min.x + UnityEngine.Random.value * bounds.size.x;
			_playerPosition.z = bounds.min.z + UnityEngine.Random.value * bounds.size.z;

			Events.instance.Raise(new GameEvent("SetBallPosition", _playerPosition.x + " " + _playerPosition.y + " " + _playerPosition.z));
		}
		
		Debug.Log("Setting sliotar position" + _playerPosition);
	}
	
	//start perfect position
	
	private void setPerfectPosition() {
		// Marks the shot, shows and plays the marker effect, then puts the ball at the marker's x
		// and z with y at 0.
		_isPerfectPositionShot = true;
		
		_playerPosition = Vector3.zero;
		
		GameObject specialFX = GameObject.FindGameObjectWithTag("PerfectPosition");
		SpriteRenderer specialFXText = specialFX.transform.GetComponentInChildren<SpriteRenderer>();
		Animation specialFXAnimationText = specialFX.transform.GetComponentInChildren<Animation>();
		
		specialFXText.enabled = true;
		specialFXAnimationText.Play();
		
		
		if (specialFX != null) {
			GameObject perfectPosition = GameObject.FindGameObjectWithTag("PlayerPostition");
			
			_playerPosition.x = specialFX.transform.position.x;
			_playerPosition.z = specialFX.transform.position.z;
			Events.instance.Raise(new GameEvent("SetBallPosition", _playerPosition.x + " " + _playerPosition.y + " " + _playerPosition.z));
		}
	}
	
	//Environmental
	
	public void ShowPopupMessage(string title, string message, string icon) {
		// Only allow one toast in the scene at the same time
		PopupMessage genericToast = Component.FindObjectOfType(typeof(PopupMessage)) as PopupMessage; 
		// Any popup already in the scene is destroyed first, then a new one is placed on the
		// tagged Canvas.
		if (genericToast != null) {
			Destroy(genericToast.gameObject);
		}
	
		GameObject canvas = GameObject.FindGameObjectWithTag("Canvas");
		genericToast = Instantiate (Resources.Load<PopupMessage>("Prefabs/PopupMessage"));
		genericToast.transform.SetParent(canvas.transform, false);
		genericToast.SetContent(title, message, icon);
	}
	
	IEnumerator ShowLoadingDialogCoroutine(float time, string message = null) {
		// Shows the dialog, waits the given seconds, then hides it.
		ShowLoadingDialogProc(message);
		yield return new WaitForSeconds(time);
		HideLoadingDialogProc();
	}

	IEnumerator HideLoadingDialogCoroutine(float delay) {
		yield return new WaitForSeconds(delay);
		HideLoadingDialogProc();
	}

	private void ShowLoadingDialogProc(string message = null) {
		// The new dialog goes on the first Canvas found; a message replaces the dialog's text only
		// when it is not empty.
		HideLoadingDialogProc(); // Only ever want one active

		LoadingDialog loadingDialog = Instantiate(Resources.Load<LoadingDialog>("Prefabs/LoadingDialog")); 
		
		Canvas canvas = FindObjectOfType(typeof(Canvas)) as Canvas; 
		if (!string.IsNullOrEmpty(message)) {
			loadingDialog.GetComponentInChildren<Text>().text = message;
		}
		loadingDialog.transform.SetParent(canvas.transform, false);
	}

	private void HideLoadingDialogProc() {
		// The dialog is found by tag, so the LoadingDialog prefab must carry the "LoadingDialog"
		// tag for hiding to work.
		GameObject loadingDialog = GameObject.FindWithTag("LoadingDialog");

		if (loadingDialog != null) {
			Destroy(loadingDialog);
		}
	}

	public void HideLoadingDialog(float secs) {
		// Hides the loading dialog after a delay in seconds.
		StartCoroutine(HideLoadingDialogCoroutine(secs));
	}

	public void ShowLoadingDialog(float secs) {
		// Shows "Loading.." for the given number of seconds.
		StartCoroutine(ShowLoadingDialogCoroutine(secs, "Loading.."));
	}

	private void ShowResultDialog() {
		GameObject canvas = GameObject.FindGameObjectWithTag("Canvas");
		GameObject resultDialogue;
		resultDialogue = Instantiate (Resources.Load<GameObject>("Prefabs/SessionDialogue"));
		resultDialogue.transform.SetParent(canvas.transform, false);
	}
	
	public bool UseProgressBar;

	private bool _showProgressBar;
	private bool _hideProgressBar;
	
	private void ShowProgressBarDialog() {
		// The request flag is cleared first. The dialog is found by the name set below, so
		// repeated requests reuse one dialog.
		_showProgressBar = false;
		if (UseProgressBar) {
			GameObject progressBarDialog = GameObject.Find("ProgressBarDialog");
			if (progressBarDialog == null) {
				// Only show the dialogue if it's not there already
				GameObject canvas = GameObject.FindGameObjectWithTag("Canvas");

				progressBarDialog = Instantiate(Resources.Load<GameObject>("Prefabs/ProgressBarDialogue"));
				progressBarDialog.name = "ProgressBarDialog";
				progressBarDialog.transform.SetParent(canvas.transform, false);
			}
		}
	}
	
	private void HideProgressBarDialog() {
		_hideProgressBar = false;
		if (UseProgressBar) {
			GameObject progressBarDialog = GameObject.Find("ProgressBarDialog");
			if (progressBarDialog != null) {
				Destroy(progressBarDialog);
			}
		}
	}

	// UI toggle button support
	private void SetAudioEnabled(bool state) {
		// Mutes or unmutes audio and saves the choice as "True" or "False", which Awake reads back
		// at the next start.
		_isAudioEnabled = state;
		AudioManager.Instance.SetMute(!_isAudioEnabled);
		RegistryManagerUnity.Instance.SetLocalProperty("Settings", "Audio", _isAudioEnabled.ToString());
	}

	public bool IsToggleEnabled(string property) {
		switch (property) 
		{ 
			// Only "Audio" is a known toggle; any other name returns false.
			case "Audio": return _isAudioEnabled; 
			default: break;
		}
		return false;
	}

	
	
	private void OnOrientationChange(DeviceOrientation orientation) {
		// A portrait reading brings back the last saved screen orientation; other readings become
		// the new saved values.
		if (orientation == DeviceOrientation.Portrait || orientation == DeviceOrientation.PortraitUpsideDown) {
			Screen.orientation = screenOrientation;
		}
		else {
			deviceOrientation = Input.deviceOrientation;
			screenOrientation = Screen.orientation;
		}
	}

	private void OnResolutionChange(Vector2 resolution) {
		GameManager.resolution = new Vector2 (Screen.width, Screen.height);
	}

	
	private IEnumerator CheckForScreenChange() {
		// Saves the current resolution and orientation, then checks every ScreenCheckDelay seconds
		// (0.5 by default) until isScreenCheckEnabled turns false.
		resolution = new Vector2(Screen.width, Screen.height);
		deviceOrientation = Input.deviceOrientation;
		screenOrientation = Screen.orientation;

		while (isScreenCheckEnabled) {
			if (resolution.x != Screen.width || resolution.y != Screen.height) {
				Debug.Log("Screen resolution changed: " + Input.deviceOrientation);
				OnResolutionChange(resolution);
			}

			// Only the four upright orientations count; face-up, face-down and unknown readings
			// are ignored.
			switch (Input.deviceOrientation) {
				case DeviceOrientation.Portrait:
				case DeviceOrientation.PortraitUpsideDown:
				case DeviceOrientation.LandscapeLeft:
				case DeviceOrientation.LandscapeRight: {
					if (deviceOrientation != Input.deviceOrientation) {
						Debug.Log("Screen orientation changed: " + Input.deviceOrientation);
						OnOrientationChange(deviceOrientation);
					}
					break;
				}
			}
			yield return new WaitForSeconds(ScreenCheckDelay);
		}
	}

	protected void RequestDynamicResourceUpdate() {
		// Key invariants
		ResourceManagerUnity.Instance.CheckForUpdates(TorriTroManagerUnity.Instance.AppId);
		// The app bundle and its flag bundle are always checked; a competition bundle is checked
		// only once one is selected.
		ResourceManagerUnity.Instance.CheckForUpdates("flags_" + TorriTroManagerUnity.Instance.AppId);

		// Dynamic resources, may be null
		if (!string.IsNullOrEmpty(_selectedCompetition)) {
			ResourceManagerUnity.Instance.CheckForUpdates(_selectedCompetition);
		}
	
	}

	private void ReloadDynamicConfig() {
		// Each value is replaced only if its registry entry parses; a missing or unreadable entry
		// keeps the current value.
		int ballCount = 0;
		if (Int32.TryParse(RegistryManagerUnity.Instance.GetLocalProperty("GameScene", "BallCount"), out ballCount)) {
			InitialBallCount = ballCount;
		}
		bool useProgressBar = false;
		if (Boolean.TryParse(RegistryManagerUnity.Instance.GetLocalProperty("GameScene", "UseProgressBar"), out useProgressBar)) {
			UseProgressBar = useProgressBar;
		}
			
		int lowScore = 0;
		if (Int32.TryParse(RegistryManagerUnity.Instance.GetLocalProperty("GameScene", "GoalLowScore"), out lowScore)) {
			GoalLowScore = lowScore;
		}
		int highScore = 0;
		if (Int32.TryParse(RegistryManagerUnity.Instance.GetLocalProperty("GameScene", "GoalHighScore"), out highScore)) {
			GoalHighScore = highScore;
		}
	}
	
	public Dictionary<string, GameObject> _managers = new Dictionary<string, GameObject>();

	public GalmeVan.Managers.Player Player = new GalmeVan.Managers.Player();
	
}
