/*
 * Shows a life counter in a Text element and keeps it in step with ball events from the shared
 * event system. SetBall sets the count, AddBall adds the parsed amount (or one when the parameter
 * is empty) and replays the animations on this object and Gleam, and RemoveBall subtracts one.
 * Every change passes through UpdateCount.
 */
using UnityEngine;
using CalteTro;
using CalteTro.EventSystem;
using UnityEngine.UI;

public class Lives : MonoBehaviour {

    public Image Image;
    public Text Text;
    public GameObject Gleam;

    private int _lives = 0;

    void Start() {

        Events.instance.AddListener<GameEvent>(OnGameEvent);

        UpdateCount(0);
    }

    void OnDestroy() {

        Events.instance.RemoveListener<GameEvent>(OnGameEvent);
    }

    private void OnGameEvent(GameEvent ev) {

        // When int.Parse rejects a parameter, the exception is logged instead of propagating and
        // the count stays unchanged.
        try {
            switch (ev.EventName) {

                case GameEvents.SetBall:
                    UpdateCount(int.Parse(ev.EventParameter));
                    break;

                case GameEvents.AddBall:

                    if (ev.EventParameter != string.Empty)
                        UpdateCount(_lives + int.Parse(ev.EventParameter));
                    else
                        UpdateCount(_lives + 1);

                    GetComponent<Animation>().Rewind();
                    GetComponent<Animation>().Play();

                    Gleam.GetComponent<Animation>().Rewind();
                    Gleam.GetComponent<Animation>().Play();
                    break;

                case GameEvents.RemoveBall:
                    UpdateCount(_lives - 1);
                    break;

                default: break;
            }
        }
        catch (System.Exception e) {

            Debug.LogError(e);
        }
    }

    private void UpdateCount(int value) {

        // Negative targets are dropped, so RemoveBall at zero keeps the count at 0.
        if (value < 0)
            return;

        _lives = value;
        Text.text = _lives + string.Empty;
    }


    void Update() {

    }
}
