/*
 * Handles a UI button press: logs the top UI hit under the mouse, plays the button sound, raises
 * each configured event, and then loads the configured scene if one is set.
 */
using UnityEngine;
using UnityEngine.UI;
using CalteTro.EventSystem;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class Button : MonoBehaviour {

    public string SceneToLaunch;

    public List<string> EventsToRaise;
    public List<string> EventParams;

    public Text Label;
    public Image Background;    // Can be null
    public List<Image> Icons;   // Can be empty

    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

    public virtual void onClick()
    {
        // The raycast only feeds the debug log; it does not affect which events are raised.
        PointerEventData ped = new PointerEventData(EventSystem.current);
        ped.position = Input.mousePosition;
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(ped, results);
        if (results.Count > 0)
        {
            Debug.Log("Hit " + results[0].gameObject.name);
        }

        PlayAudio();

        if (EventsToRaise != null && EventsToRaise.Count>0)
        {
            for (int i = 0; i < EventsToRaise.Count; i++)
            { 
                string eventName = EventsToRaise[i];
                string param = string.Empty;
                // Parameters are paired with events only when both lists have the same length;
                // otherwise every event gets an empty parameter.
                if (EventsToRaise.Count == EventParams.Count)
                {
                    param = EventParams[i];
                }
                Events.instance.Raise(new GameEvent(eventName, param));
            }
        }

        if (!string.IsNullOrEmpty(SceneToLaunch))
        {
            Application.LoadLevel(SceneToLaunch);
        }
    }

    /// <summary>
    /// Subclasses can override this to change the click sound.
    /// </summary>
    public virtual void PlayAudio()
    {
        AudioManager.Instance.Play("Button");
    }
}
