using UnityEngine;
using LorvoLor;
using CalteTro.EventSystem;
using GalmeVan.Server.Results;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using CalteTro;

/// <summary>
/// Builds one swipeable page per fixture of the selected competition and reuses existing pages,
/// adding or hiding pages to match the fixture count.
/// </summary>
public class FixtureList : MonoBehaviour
{
	public Transform fixtureInfoPrefab;
	private bool _updating;
	private void Start()
	{		
		Events.instance.AddListener<GameEvent>(OnGameEvent);
		
		// Retrieve existing competition id if we haven't already talked to the server.
		if (TorriTroManagerUnity.Instance.SelectedCompetition == null) {
			TorriTroManagerUnity.Instance.SelectedCompetition = RegistryManagerUnity.Instance.GetLocalProperty("competitions", "selectedCompetition");
		}
		// Without a stored competition there is nothing to look up, so no refresh, loading dialog
		// or fixture update starts.
		if (TorriTroManagerUnity.Instance.SelectedCompetition == null) {
			return;
		}
		TorriTroManagerUnity.Instance.RefreshCompetition(TorriTroManagerUnity.Instance.SelectedCompetition);

		// Shown before the coroutine starts; the finally block in UpdateFixtures hides it again,
		// even when the coroutine stops early.
		GameManager.Instance.ShowLoadingDialog(10f);
		
		StartCoroutine(UpdateFixtures());
	}
	
	private void OnDestroy()
	{
		Events.instance.RemoveListener<GameEvent>(OnGameEvent);
	}

	private void Update()
	{
	}
	
	protected void OnGameEvent(GameEvent ge)
	{	
		if (ge.EventName == "RefreshCompetition") {
			StartCoroutine(UpdateFixtures());
		}
	}
	
	/// <summary>
	/// Yields a frame after each page so a long fixture list is spread over several frames instead
	/// of stalling one.
	/// </summary>
	IEnumerator UpdateFixtures() {
		// One rebuild at a time: a later one waits until the running one has built its pages.
		while (_updating) {
			yield return null;
		}
		_updating = true;
		try {
			// Throws if the selected competition has not been loaded into Competitions yet; the
			// finally block still ends the rebuild and hides the loading dialog.
			Competition competition = TorriTroManagerUnity.Instance.Competitions [TorriTroManagerUnity.Instance.SelectedCompetition];
			
			// Sort fixtures by start date
			List<Fixture> fixturesList = competition.fixtures.OrderBy (o => o.startDate).ToList ();
			FixtureInfo[] fixtureInfos = GetComponentsInChildren<FixtureInfo> (true);
			HorizontalScrollSnap horizontalScrollSnap = GetComponent<HorizontalScrollSnap>();
	
			// Instantiate any extra FixtureInfos required
			for (int i=fixtureInfos.Length; i<fixturesList.Count; i++) {
				Transform page = Instantiate(fixtureInfoPrefab);
				horizontalScrollSnap.AddChild(page.gameObject);
				yield return null;
			}
			// Fetched again so the list includes the pages instantiated above; the pages are
			// matched to fixtures by index in start-date order.
			fixtureInfos = GetComponentsInChildren<FixtureInfo> (true);
			
			for (int i=0; i<fixturesList.Count; i++) {
				// Pages hidden by an earlier run with fewer fixtures become visible again here.
				horizontalScrollSnap.ChildObjects[i].SetActive(true);
				
				Fixture fixture = fixturesList[i];
				FixtureInfo fixtureInfo = fixtureInfos[i];
				
				fixtureInfo.FixtureId = fixture.fixtureId;

				fixtureInfo.TeamNameA.text = fixture.teamAName.ToUpper();
				fixtureInfo.TeamNameB.text = fixture.teamBName.ToUpper();

				// Don't display scores if we've not played the match
				if (fixture.teamAScore == null) {
					fixtureInfo.TeamAGuessScore.text = "";
				} else {
					fixtureInfo.TeamAGuessScore.text = fixture.teamAScore.ToString();
				}
				if (fixture.teamBScore == null) {
					fixtureInfo.TeamBGuessScore.text = "";
				} else {
					fixtureInfo.TeamBGuessScore.text = fixture.teamBScore.ToString();
				}
					
				fixtureInfo.FlagA.sprite = ResourceManagerUnity.Instance.Load<Sprite>(
					"flags_" + TorriTroManagerUnity.Instance.AppId, "Flags", fixture.teamAName.ToLower(), "flag_a", "png");
				fixtureInfo.FlagB.sprite = ResourceManagerUnity.Instance.Load<Sprite>(
					"flags_" + TorriTroManagerUnity.Instance.AppId, "Flags", fixture.teamBName.ToLower(), "flag_b", "png");
				
				// Opens the list on the page of the currently selected fixture, if it is in this
				// competition.
				if (TorriTroManagerUnity.Instance.SelectedFixture == fixture.fixtureId) {
					horizontalScrollSnap.JumpToChildObject(i);
				}
				
				// Changing the local scale effectively hides the GameObject from input, which is what we want.
				if (TorriTroManagerUnity.Instance.Predictions.ContainsKey(fixture.fixtureId)) {
					Trophy trophy = fixtureInfo.GetComponentInChildren<Trophy>();
					trophy.UpdateTrophy();
				} else {
					Trophy trophy = fixtureInfo.GetComponentInChildren<Trophy>();
					trophy.transform.localScale = Vector3.zero;
				}

				yield return null;
			}
							
			yield return null;

			// Deactivate any unused FixtureInfos
			for (int i=fixturesList.Count; i<fixtureInfos.Length; i++) {
				FixtureInfo fixtureInfo = fixtureInfos[i];
				fixtureInfo.gameObject.SetActive(false);
			}
		} finally {
			_updating = false;
			GameManager.Instance.HideLoadingDialog(1f);
		}
		
		yield return null;
	}
}
