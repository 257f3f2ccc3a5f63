/*
 * Shows the team names, scores and flags of the selected fixture. Start subscribes to game events
 * and fills the labels once from the shared manager state, and later refresh or resource-change
 * events fill them again. A practise-mode event hides the object.
 */
using UnityEngine;
using UnityEngine.UI;
using CalteTro.EventSystem;
using LorvoLor;

public class FixtureScore : MonoBehaviour
{
	public Text TeamScoreA;
	public Text TeamNameA;
	public Image FlagA;

	public Text TeamScoreB;
	public Text TeamNameB;
	public Image FlagB;

	private void Start()
	{
		Events.instance.AddListener<GameEvent>(OnGameEvent);
		UpdateTeamInfo();
	}

	private void OnDestroy()
	{
		Events.instance.RemoveListener<GameEvent>(OnGameEvent);
	}
	
	private void UpdateTeamInfo() {
		string competitionId = TorriTroManagerUnity.Instance.SelectedCompetition;
		string fixtureId = TorriTroManagerUnity.Instance.SelectedFixture;
		string team = TorriTroManagerUnity.Instance.SelectedTeam;
		// Nothing is drawn until a competition, a fixture and a team are all selected, but the
		// team value is only checked and never used.
		if (string.IsNullOrEmpty(competitionId) || string.IsNullOrEmpty(fixtureId) || string.IsNullOrEmpty(team)) {
			return;
		}
		GalmeVan.Server.Results.Competition competition = TorriTroManagerUnity.Instance.Competitions[competitionId];
		// The loop doesn't stop at a match, so if two fixtures share the id, the last one's data
		// stays on screen.
		foreach (GalmeVan.Server.Results.Fixture fixture in competition.fixtures) {
			if (fixture.fixtureId == fixtureId) {
				TeamNameA.text = fixture.teamAName.ToUpper();
				TeamNameB.text = fixture.teamBName.ToUpper();
				TeamScoreA.text = Utilities.FormatFixtureScore(fixture.teamAScore);
				TeamScoreB.text = Utilities.FormatFixtureScore(fixture.teamBScore);
				
				FlagA.sprite = ResourceManagerUnity.Instance.Load<Sprite>(
					"flags_" + TorriTroManagerUnity.Instance.AppId, "Flags", fixture.teamAName.ToLower(), "flag_a", "png");
				FlagB.sprite = ResourceManagerUnity.Instance.Load<Sprite>(
					"flags_" + TorriTroManagerUnity.Instance.AppId, "Flags", fixture.teamBName.ToLower(), "flag_b", "png");					
			}
		}
	}

	private void Update()
	{
	}
	
	private void OnGameEvent(GameEvent ev)
	{	
		try {
		switch (ev.EventName) {
			case "PractiseMode":
			// Garish but effective...
				foreach (Component c in GetComponents(typeof(Component))) {
					// Every component shares this object's transform, so each pass sets the same
					// scale to zero and the object disappears from view.
					c.transform.localScale = Vector3.zero;
				}
				break;
			case "RefreshFixtures":
				UpdateTeamInfo();
				break;
			case "DynamicResourceChanged":
				// Redraws only when the event parameter names the selected competition.
				if (ev.EventParameter == TorriTroManagerUnity.Instance.SelectedCompetition) {
					UpdateTeamInfo();
				}
				break;
		}
		} catch (System.Exception e) {
			Debug.LogError(e);
		}
	}
}
