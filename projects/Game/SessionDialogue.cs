/*
 * Fills the end-of-session dialogue. On Start it subscribes to the bus, raises UpdateLoginUI so
 * login-dependent widgets refresh, shows statistics read from the local "stats" registry
 * properties, and loads the flag of the selected team. The flag is loaded again whenever a
 * DynamicResourceChanged event names the selected competition.
 */
using UnityEngine;
using CalteTro.EventSystem;
using GalmeVan.Server.Results;
using CalteTro;
using LorvoLor;

public class SessionDialogue : MonoBehaviour
{
	public UnityEngine.UI.Image WinnerFlag;
	public UnityEngine.UI.Text MyScore;
	public UnityEngine.UI.Text ShotsScored;
	public UnityEngine.UI.Text TargetHit;
	public UnityEngine.UI.Text TotalAccuracy;
	public GameObject InviteButton;
	public GameObject ShareButton;
	public GameObject LoginButton;
	public GameObject LoginMessage;
	
	private void Start()
	{
		Events.instance.AddListener<GameEvent>(OnGameEvent);
		Events.instance.Raise(new GameEvent("UpdateLoginUI"));
		UpdateStats();
		UpdateTeamFlags();
	}

	private void UpdateTeamFlags()
	{
		string selCompetition = TorriTroManagerUnity.Instance.SelectedCompetition;
		string selFixture = TorriTroManagerUnity.Instance.SelectedFixture;
		string selTeam = TorriTroManagerUnity.Instance.SelectedTeam;
		
		// If competition, fixture or team is not selected, the flag keeps its current sprite.
		if(string.IsNullOrEmpty(selCompetition) || string.IsNullOrEmpty(selFixture) || string.IsNullOrEmpty(selTeam))
		{
			return;
		}
		
		Competition competition = TorriTroManagerUnity.Instance.Competitions[selCompetition];
		
		// The loop does not stop at a match, so if several fixtures share the id, the last one
		// sets the flag.
		foreach(var fixture in competition.fixtures)
		{
			if(fixture.fixtureId == selFixture)
			{
				// Any team value other than "teamA" selects team B's flag.
				if(selTeam == "teamA")
				{
					WinnerFlag.sprite = ResourceManagerUnity.Instance.Load<Sprite>("flags_" + TorriTroManagerUnity.Instance.AppId, "Flags", fixture.teamAName.ToLower(), "flag_a", "png");
				}
				else
				{
					WinnerFlag.sprite = ResourceManagerUnity.Instance.Load<Sprite>("flags_" + TorriTroManagerUnity.Instance.AppId, "Flags", fixture.teamBName.ToLower(), "flag_b", "png");
				}
			}
		}
	}

	private void OnDestroy()
	{
		Events.instance.RemoveListener<GameEvent>(OnGameEvent);
	}

	private void UpdateStats()
	{
		string score = RegistryManagerUnity.Instance.GetLocalProperty("stats", "score");
		string shots = RegistryManagerUnity.Instance.GetLocalProperty("stats", "shots");
		string shotsInTotal = RegistryManagerUnity.Instance.GetLocalProperty("stats", "shots-total");
		string hits = RegistryManagerUnity.Instance.GetLocalProperty("stats", "targets");
		string hitsInTotal = RegistryManagerUnity.Instance.GetLocalProperty("stats", "targets-total");

		MyScore.text = score;
		ShotsScored.text = shots + "/" + shotsInTotal;
		TargetHit.text = hits + "/" + hitsInTotal;
		
		// int.Parse throws on a missing or non-numeric property, and this method is not inside
		// OnGameEvent's try block.
		double successfulGoals = int.Parse(shots);
		double totalGoals = int.Parse(shotsInTotal);
		double targetsHit = int.Parse(hits);
		double totalTargets = int.Parse(hitsInTotal);
		
		if(totalGoals > 0)
		{
			if(totalTargets > 0)
			{
				// Accuracy is weighted 90% on the goal ratio and 10% on the target ratio, then
				// truncated. Trace: 6/10 shots and 1/4 targets give 54 + 2.5 = 56.5, shown as
				// "56%".
				int accuracy = (int)((90.0 * (successfulGoals / totalGoals)) + (10.0 * (targetsHit / totalTargets)));
				TotalAccuracy.text = accuracy + "%";
			}
			else
			{
				// With no targets, the goal ratio alone gives the whole 100%.
				int accuracy = (int)((100.0 * (successfulGoals / totalGoals)));
				TotalAccuracy.text = accuracy + "%";
			}
		}
		else
		{
			// No shots recorded shows a dash instead of dividing by zero.
			TotalAccuracy.text = "-";
		}
	}

	private void Update()
	{
	}

	private void OnGameEvent(GameEvent ev)
	{
		// Exceptions from the flag reload are logged here and do not reach the event bus.
		try
		{
			switch(ev.EventName)
			{
				case "DynamicResourceChanged":
				{
					if(ev.EventParameter == TorriTroManagerUnity.Instance.SelectedCompetition)
					{
						UpdateTeamFlags();
					}
				}
				break;
			}
		}
		catch(System.Exception ex)
		{
			Debug.LogError(ex);
		}
	}
}
