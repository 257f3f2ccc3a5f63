/*
 * Drives the options menu. On Start it shows the logged-in or logged-out UI group according to the
 * account state at that moment, and afterwards it opens sub-dialogues in response to game events.
 * Each dialogue event instantiates a prefab from Resources under this object's parent and plays
 * the Open sound, while AboutDialogue opens an external page instead.
 */
using UnityEngine;
using CalteTro;
using CalteTro.EventSystem;

public class OptionsDialogue : MonoBehaviour {

	// Use this for initialization
	void Start () {

        Events.instance.AddListener<GameEvent>(OnGameEvent);

        // Login state is read only here, so a later login or logout does not swap the groups while
        // this object exists.
        if (AccountManagerUnity.Instance.IsLoggedIn) {
            Utilities.Show("LoggedInUI");
            Utilities.Hide("LoggedOutUI");
        }
        else {
            Utilities.Hide("LoggedInUI");
            Utilities.Show("LoggedOutUI");
        }
    }

    void OnDestroy() {

        Events.instance.RemoveListener<GameEvent>(OnGameEvent);
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Virtual, so a derived menu can handle the same events differently. Tutorials, Audio and
    /// Notifications all load the same Dialogue prefab.
    /// </summary>
    protected virtual void OnGameEvent(GameEvent ge) {

        GameObject dialogue = null;

        switch (ge.EventName) {

            case GameEvents.TutorialsDialogue:

                dialogue = GameObject.Instantiate(Resources.Load("prefabs/Dialogue")) as GameObject;
                // Passing false keeps the prefab's local position, rotation and scale relative to
                // the new parent instead of preserving its world placement.
                dialogue.transform.SetParent(this.transform.parent, false);

                AudioManager.Instance.Play("Open");
                break;

            case GameEvents.AudioDialogue:

                dialogue = GameObject.Instantiate(Resources.Load("prefabs/Dialogue")) as GameObject;
                dialogue.transform.SetParent(this.transform.parent, false);

                AudioManager.Instance.Play("Open");
                break;

            case GameEvents.HelpDialogue:

                dialogue = GameObject.Instantiate(Resources.Load("prefabs/HelpDialogue")) as GameObject;
                dialogue.transform.SetParent(this.transform.parent, false);

                AudioManager.Instance.Play("Open");
                break;

            case GameEvents.AboutDialogue:

                // Open website.
                Application.OpenURL("http://www.studio.example/rugby-app-about/");
                break;

            case GameEvents.NotificationsDialogue:

                dialogue = GameObject.Instantiate(Resources.Load("prefabs/Dialogue")) as GameObject;
                dialogue.transform.SetParent(this.transform.parent, false);

                AudioManager.Instance.Play("Open");
                break;

            default: break;
        }
    }
}
