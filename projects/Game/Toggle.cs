/*
 * Copies a named setting onto the sibling UI toggle at Awake. On a click, it plays the button
 * sound and raises an event named after Property, carrying "True" or "False".
 */
using UnityEngine;
using System.Collections.Generic;
using CalteTro;
using CalteTro.EventSystem;
using UnityEngine.UI;

public class Toggle : MonoBehaviour {
	public string Property;
	public Text Label;
	public Image Background;
	public List<Image> Icons;

	// Use this for initialization
	void Awake () {
		GetComponent<UnityEngine.UI.Toggle> ().isOn = GameManager.Instance.IsToggleEnabled (Property);
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public virtual void onClick() {
		AudioManager.Instance.Play ("Button", 0ul);
		Events.instance.Raise (new GameEvent(Property, GetComponent<UnityEngine.UI.Toggle> ().isOn.ToString()));
	}
}
