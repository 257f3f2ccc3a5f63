/*
 * Builds a scrolling row of competition cards. Start asks the manager to refresh, shows the
 * loading dialog and runs a rebuild, and each RefreshCompetitions event runs another. A rebuild
 * destroys the current cards and creates one card per competition from the prefab, sorted by start
 * date. Each card is added to the HorizontalScrollSnap one frame apart, then the list may jump to
 * a stored index and hides the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CalteTro.EventSystem;
using GalmeVan.Server.Results;
using LorvoLor;

public class CompetitionList : MonoBehaviour {
	public Transform competitionInfoPrefab;
	private bool _updating;
	
	// Use this for initialization
	void Start () {
		Events.instance.AddListener<GameEvent>(OnGameEvent);
		TorriTroManagerUnity.Instance.RefreshCompetitions();
		GameManager.Instance.ShowLoadingDialog (10f);
		StartCoroutine(UpdateCompetitions());
	}

	private void OnDestroy() {
		Events.instance.RemoveListener<GameEvent>(OnGameEvent);
	}

	// Update is called once per frame
	void Update () {
	}

	protected void OnGameEvent (GameEvent ge) {
		switch (ge.EventName) {
		case "RefreshCompetitions":
			StartCoroutine(UpdateCompetitions());
			break;
		}
	}

	IEnumerator UpdateCompetitions() {
		// One rebuild at a time: a later one waits until the running one has added its cards.
		while (_updating) {
			yield return null;
		}
		_updating = true;
		bool reloadScreens = true;
		var snapScript = gameObject.GetComponent<HorizontalScrollSnap>();
        var currentCompetitionInfo = GetComponentsInChildren<CompetitionInfo>();
        foreach (var competitionInfo in currentCompetitionInfo) {
            GameObject.Destroy(competitionInfo.gameObject);
		}

        // Copies the manager's list before sorting so its order is left alone; OrderBy keeps the
        // original order among equal startDate values.
        var competitions = new List<Competition>(TorriTroManagerUnity.Instance.Competitions);
        competitions = competitions.OrderBy((Competition o) => { return o.startDate; }).ToList();
		foreach (var competition in competitions) {
			var compInfo = Instantiate(competitionInfoPrefab.gameObject);
			compInfo.transform.SetParent(transform, false);

			var script = compInfo.GetComponent<CompetitionInfo>();
			script.Reload(competition);

			// Add movable controller screen
            if (reloadScreens) {
                RectTransform rt = (RectTransform)compInfo.transform;
                snapScript.AddChild(rt.gameObject);

                // Waiting a frame after each card spreads the work out, adding one card per frame.
                yield return null;
            }
		}

        if (reloadScreens) {
            snapScript.UnNextScreen();
            snapScript.UnNextScreen();
            snapScript.UnNextScreen();
            snapScript.UnNextScreen();
            snapScript.UnNextScreen();

            // The stored index is used once and then reset to 0. An index outside the card range
            // leaves the scroll snap where it is; for example, index 3 with three cards is
            // ignored.
            int competitionIndex = PlayerPrefs.GetInt("SelectedCompetitionIndex", 0);
            if (competitionIndex >= 0 && competitionIndex < competitions.Count) {
                reloadScreens = false;
                PlayerPrefs.SetInt("SelectedCompetitionIndex", 0);
                snapScript.GoToScreen(competitionIndex);
            }

            GameManager.Instance.HideLoadingDialog(1f);
        }
        else {
            GameManager.Instance.HideLoadingDialog(0f);
        }
		_updating = false;
	}
}
