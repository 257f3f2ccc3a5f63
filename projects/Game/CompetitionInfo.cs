/*
 * Fills one competition card from a Competition object: title image or fallback text, description,
 * logo, and the id handed to the card's play button. Reload sets the data and redraws. A
 * DynamicResourceChanged event naming this competition's id redraws again, so images that arrive
 * later replace the placeholders.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using CalteTro.EventSystem;
using CalteTro;
using GalmeVan;
using GalmeVan.Server;
using GalmeVan.Server.Results;
using LorvoLor;

public class CompetitionInfo : MonoBehaviour {

	public CompetitionInfo() {
	}

	// Use this for initialization
	void Start () {
		Events.instance.AddListener<GameEvent>(OnGameEvent);
		// Start runs after the Reload that CompetitionList makes right after instantiating, so
		// competition is already set when this first draw happens.
		UpdateInfo();
	}

	private void OnDestroy() {
		Events.instance.RemoveListener<GameEvent>(OnGameEvent);
	}

	public void Reload(Competition c) {
		competition = c;
		UpdateInfo();
	}

	protected void OnGameEvent (GameEvent ge) {
		switch (ge.EventName) {
		case "DynamicResourceChanged":
			if (competition != null && ge.EventParameter == competition.competitionId) {
				UpdateInfo();
			}	
			break;
		}
	}

	/// <summary>
	/// Updates the visual components of the competition info
	/// </summary>
	internal void UpdateInfo() {
		// Children are found by name, so the prefab must keep children named competitionName,
		// competitionDescription, competitionLogo and PlayButton.
		GameObject competitionName = gameObject.transform.FindChild("competitionName").gameObject;
		if (competitionName) {
			Image image = competitionName.GetComponent<Image>();
			image.sprite = ResourceManagerUnity.Instance.Load<Sprite>(competition.competitionId, "Competition", "title", "title");
			// Without a title sprite, the image is made transparent and the upper-cased name is
			// shown in defaultText. With a sprite, the text is emptied so the two never show
			// together.
			if (image.sprite == null) {
				image.color = Color.clear;
				GameObject defaultText = competitionName.transform.FindChild("defaultText").gameObject;
				if (defaultText) {
					Text text = defaultText.GetComponent<Text>();
					text.text = competition.name.ToUpper();
				}
			} else {
				image.color = Color.white;
				GameObject defaultText = competitionName.transform.FindChild("defaultText").gameObject;
				if (defaultText) {
					Text text = defaultText.GetComponent<Text>();
					text.text = string.Empty;
				}
			}
		}

		GameObject competitionDescription = gameObject.transform.FindChild("competitionDescription").gameObject;
		if (competitionDescription) {
			Text text = competitionDescription.GetComponent<Text>();
			text.text = competition.description;
		}

		GameObject competitionLogo = gameObject.transform.FindChild("competitionLogo").gameObject;
		if (competitionLogo) {
			Image image = competitionLogo.GetComponent<Image>();
			image.sprite = ResourceManagerUnity.Instance.Load<Sprite>(competition.competitionId, "Competition", "logo", "logo");
			if (image.sprite == null) {
				// A missing logo is hidden; a logo that loads later shows it again.
				image.color = Color.clear;
			} else {
				image.color = Color.white;
			}
		}

		GameObject playButton = gameObject.transform.FindChild("PlayButton").gameObject;
		if (playButton) {
			CompetitionButtonController button = playButton.GetComponent<CompetitionButtonController>();
			// The play button carries only the id; CompetitionButtonController stores it when
			// clicked.
			button.competitionInfo = competition.competitionId;
		}
	}

	// Update is called once per frame
	void Update () {
	}

	public Competition competition { get; set; }
}
