/*
 * Closes its dialogue by destroying the ancestor four levels above the button, after the base
 * click handling. A CloseDialogue event does the same for every such button alive.
 */
using UnityEngine;
using UnityEngine.UI;
using CalteTro.EventSystem;
using CalteTro;

public class DialogueCloseButton : Button {

	public DialogueCloseButton() {
	}
	
	// Use this for initialization
	void Start () {
		Events.instance.AddListener<GameEvent>(OnGameEvent);
	}

	private void OnDestroy() {
		Events.instance.RemoveListener<GameEvent>(OnGameEvent);
	}

	public override void onClick() {
		base.onClick();
		Destroy (transform.parent.parent.parent.parent.gameObject);
	}

	public override void PlayAudio() {
        AudioManager.Instance.Play("Open");
	}

	protected void OnGameEvent(GameEvent ge) {
		switch (ge.EventName) {
		case "CloseDialogue":
			onClick();
			break;
		}
	}
}
