/*
 * Tracks whether the tagged ball is over the pitch and raises PitchEnter or PitchExit whenever
 * that changes. Start captures the area once, and Update tests the ball each frame against the
 * previous frame's state.
 */
using UnityEngine;
using CalteTro;

using CalteTro.EventSystem;


public class Pitch : MonoBehaviour {

    bool _inside = false;

    Bounds bounds;
    bool _firstStep = true;

    void Start() {

        bounds = GetComponentInChildren<Renderer>().bounds;
        // Stretching the box along y makes the test depend only on x and z, so a ball high above
        // the pitch still counts as inside.
        bounds.Expand(new Vector3(0, float.MaxValue, 0));
    }

    void Update() {

        bool inside = false;

        GameObject ball = GameObject.FindGameObjectWithTag("Ball");

        // When no tagged ball is found, inside stays false, so a ball that vanishes while over the
        // pitch raises PitchExit.
        if (ball != null) {

            Vector3 position = ball.transform.position;
            if (bounds.Contains(ball.transform.position)) {

                inside = true;
            }
        }

        if (!_firstStep) {

            if (!_inside && inside) {

                // Entering the ground.
                Events.instance.Raise(new GameEvent(GameEvents.PitchEnter));
            }
            else if (_inside && !inside) {

                // Leaving the pitch.
                Events.instance.Raise(new GameEvent(GameEvents.PitchExit));
            }
        }
        else {

            // The first frame only records the initial state, so a ball already on the pitch
            // raises no PitchEnter.
            _firstStep = false;
        }

        _inside = inside;
    }
}
