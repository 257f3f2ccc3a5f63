/*
 * Displays and stores the session score, driven by game events. PlayAgain resets the score to
 * zero, and AddScore adds the parsed amount and replays the Gleam and own animations. Each change
 * is formatted into the Text element and saved as the local "stats"/"score" property.
 */
using UnityEngine;
using CalteTro;
using CalteTro.EventSystem;
using UnityEngine.UI;

public class MyScore : MonoBehaviour {

    public GameObject Gleam;
    public Text Text;

    private uint _score;

    void Start() {

        UpdateScore(0);

        Events.instance.AddListener<GameEvent>(OnGameEvent);
    }

    void OnDestroy() { 

        Events.instance.RemoveListener<GameEvent>(OnGameEvent);
    }

    private void OnGameEvent(GameEvent ev) {

        // When uint.Parse rejects a parameter, such as a negative or non-numeric value, the
        // exception is logged and the score is left as it was.
        try {

            switch (ev.EventName) {

                case GameEvents.PlayAgain:
                    UpdateScore(0);
                    break;

                case GameEvents.AddScore:
                    UpdateScore(_score + uint.Parse(ev.EventParameter));

                    Gleam.GetComponent<Animation>().Rewind();
                    Gleam.GetComponent<Animation>().Play();

                    GetComponent<Animation>().Rewind();
                    GetComponent<Animation>().Play();
                    break;

                default: break;
            }
        }
        catch (System.Exception e) {

            Debug.LogError(e);
        }
    }

    private void UpdateScore(uint value) {

        if (value < 0)
            return;

        _score = value;
        Text.text = Utilities.FormatSessionScore(_score);

        RegistryManagerUnity.Instance.SetLocalProperty("stats", "score", _score + string.Empty);
    }

    void Update() {
    }
}
