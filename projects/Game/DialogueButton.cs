/*
 * After the base click handling, instantiates dialoguePrefab under dialogueParent, keeping the
 * prefab's local layout. The prefab's root must be a RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;
using CalteTro.EventSystem;
using CalteTro;

public class DialogueButton : Button {
	public Transform dialoguePrefab;
	
	public Transform dialogueParent;

	public DialogueButton() {
	}
	
	// Use this for initialization
	void Start () {
	}

	public override void onClick() {
		base.onClick();

		RectTransform dialog = (RectTransform)Instantiate(dialoguePrefab);
		dialog.SetParent(dialogueParent, false);
	}
}
