/*
 * When clicked, records the chosen competition id in the manager and saves it as the local
 * property competitions/selectedCompetition. It also reports a select_competition location, tints
 * the Selector image with SelectionColour and then runs the base click handling. Its click sound
 * is "Open".
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System.Collections.Generic;
using CalteTro.EventSystem;
using CalteTro;
using GalmeVan;
using GalmeVan.Server;
using LorvoLor;

public class CompetitionButtonController : Button {
	public string competitionInfo;

	public GameObject Selector;
	public Color SelectionColour = Color.red;
	
	public CompetitionButtonController() {
	}

	public override void onClick() {
		TorriTroManagerUnity.Instance.SelectedCompetition = competitionInfo;
        RegistryManagerUnity.Instance.SetLocalProperty("competitions", "selectedCompetition", competitionInfo);
        LocationManagerUnity.Instance.SubmitLocation("SelectCompetition", new Dictionary<string, string>() {
            { "action", "select_competition" },
            { "selected_competition", competitionInfo }
        });

		// Highlight active competition button
        Selector.GetComponent<Image>().color = SelectionColour;

		base.onClick();
	}

	public override void PlayAudio() {
        AudioManager.Instance.Play("Open");
	}
}
