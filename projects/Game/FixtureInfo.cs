using UnityEngine;
using UnityEngine.UI;
using LorvoLor;

/// <summary>
/// One fixture page of FixtureList; its team buttons call SelectTeam.
/// </summary>
public class FixtureInfo : MonoBehaviour
{
	public string FixtureId;

	public Text TeamNameA;
	public Text TeamNameB;
	public Text TeamAGuessScore;
	public Text TeamBGuessScore;
	public Image FlagA;
	public Image FlagB;

	/// <summary>
	/// Plays this fixture for the team, "teamA" or "teamB".
	/// </summary>
	public void SelectTeam(string team)
	{
		TorriTroManagerUnity.Instance.SelectedFixture = FixtureId;
		TorriTroManagerUnity.Instance.SelectedTeam = team;
		TorriTroManagerUnity.Instance.Predictions[FixtureId] = team;
		Application.LoadLevel("Game");
	}
}
