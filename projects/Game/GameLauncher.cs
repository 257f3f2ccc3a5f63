/*
 * Sets up the game when the scene starts. It copies the ball count and the goal score thresholds
 * from the inspector into the game manager and caches the game and coin managers in static fields.
 * It also caps the frame rate, applies shadow settings and keeps the screen awake.
 */
using UnityEngine;
using GalmeVan.Server.Results;
using CalteTro;
using CalteTro.EventSystem;

public class GameLauncher : MonoBehaviour
{
	public static GameManager _gameManager;
	public static CoinManager _coinManager;
	
	public int QualityLevel;
	
	public int InitialBallCount = 10;
	public int GoalLowScore = 100;
	public int GoalHighScore = 500;
	
	private void Start()
	{
		_gameManager = GameManager.Instance;
		_gameManager.InitialBallCount = InitialBallCount;
		_gameManager.GoalLowScore = GoalLowScore;
		_gameManager.GoalHighScore = GoalHighScore;
		
		_coinManager = CoinManager.Instance;
		
		Application.targetFrameRate = 30;
		
		// Unity ignores targetFrameRate while vsync is on, so this lets the 30 fps cap take
		// effect.
		QualitySettings.vSyncCount = 0;
		QualitySettings.antiAliasing = 0;
		
		// Only levels 0 and 5 change the shadow settings; any other value keeps the project's
		// defaults.
		if (QualityLevel == 0) {
			QualitySettings.shadowCascades = 0;
			QualitySettings.shadowDistance = 15;
		} else if (QualityLevel == 5) {
			QualitySettings.shadowCascades = 2;
			QualitySettings.shadowDistance = 70;
		}
		
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}
	
	private void Update()
	{
	}
}
