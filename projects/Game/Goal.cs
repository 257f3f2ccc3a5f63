/*
 * Detects when the tagged ball crosses this goal's z plane during a shot and classifies the
 * crossing point against the goal mesh's world bounds. Each active frame Update takes the ball's
 * step from the previous frame to this one and interpolates where that step meets the plane. A hit
 * near an edge raises a DeflectBall event, and a hit inside raises a Goal event whose message
 * encodes the score band, a running count and the hit point. OnGameEvent drives the per-shot
 * state: TakeShot arms detection, ShotEnd or BallStopped disarms it, and SessionSetupBegin or
 * Missed resets the count.
 */
using UnityEngine;
using CalteTro;

using CalteTro.EventSystem;


public class Goal : MonoBehaviour {

    /// <summary>
    /// Inspector values; Start copies them into the private fields below, so edits made after Start
    /// do not change detection.
    /// </summary>
    public float HighScoreCoefficient = 0.33f;
    public float PostRadius = 0.1f;
    public string TargetName = "Ball";

    private float _postRadius = 0.1f;
    private float _highScoreCoeff = 0.33f;
    private bool _isActive = false;
    private bool _isTriggerFired = false;

    /// <summary>
    /// Count written after the X in each Goal message; it rises by one per scored goal and returns
    /// to 1 on SessionSetupBegin or Missed.
    /// </summary>
    private int _accumulator = 1;
    private string _targetName = "Ball";

    /// <summary>
    /// Ball position from the previous frame, used as the start of the segment tested against the
    /// goal plane; TakeShot zeroes it, so the first frame's segment starts at the origin.
    /// </summary>
    private Vector3 _lastTargetPosition = Vector3.zero;

    void Start() {

        _highScoreCoeff = HighScoreCoefficient;
        _targetName = TargetName;
        _postRadius = PostRadius;

        Events.instance.AddListener<GameEvent>(OnGameEvent);
    }

    void OnDestroy() {

        Events.instance.RemoveListener<GameEvent>(OnGameEvent);
    }

    void Update() {

        if (!_isActive) {
            return;
        }

        bool collision = false;
        string message = string.Empty;

        // Once a crossing inside the bounds has been evaluated, the ball is not searched for again
        // until the next TakeShot clears the flag.
        if (!_isTriggerFired) {

            // The target is looked up by tag, not by object name.
            GameObject target = GameObject.FindGameObjectWithTag(_targetName);

            if (target != null) {

                // Check if ball is moving "towards" this game object.

                Vector3 currentTargetPosition = target.transform.position;
                Vector3 myPosition = this.transform.position;

                // Only a step that passes from below to above the goal's z within one frame
                // counts; a ball moving toward negative z is never evaluated.
                if ((_lastTargetPosition.z < myPosition.z) && (currentTargetPosition.z > myPosition.z)) {

                    // Fraction of this frame's step at which the goal plane is reached; for
                    // example, last z 2, current z 6 and goal z 3 give 0.25. The outer test
                    // guarantees current z exceeds last z, so the divisor is positive.
                    float percentage = (myPosition.z - _lastTargetPosition.z) / (currentTargetPosition.z - _lastTargetPosition.z);

                    // Get vector to interpolate through.
                    Vector3 ballDirection = (currentTargetPosition - _lastTargetPosition).normalized;

                    // Get scaled vector for interpolation.
                    Vector3 distance = (currentTargetPosition - _lastTargetPosition);
                    // Scaling the whole step by that fraction lands exactly on the goal's z,
                    // giving the x and y where the ball passed the plane.
                    distance.Scale(new Vector3(percentage, percentage, percentage));

                    // Get intersect point with X-Y plane.
                    Vector3 intersect = _lastTargetPosition + distance;

                    MeshRenderer mr = this.GetComponent<MeshRenderer>();

                    // World-space bounds of the goal mesh; its bottom edge (min y) acts as the
                    // crossbar and its x extremes as the uprights.
                    Bounds bounds = mr.bounds;
                    Vector3 topLeft = new Vector3(bounds.min.x, bounds.max.y, bounds.center.z);
                    Vector3 bottomRight = new Vector3(bounds.max.x, bounds.min.y, bounds.center.z);

                    Debug.Log(string.Format("Goal : X range is {0} to {1}", topLeft.x, bottomRight.x));
                    Debug.Log(string.Format("Goal : Intersect point is {0}, {1}, {2}", intersect.x, intersect.y, intersect.z));

                    // Checks if the ball is ballsy enough to hit a bloody goal.
                    if ((intersect.x > topLeft.x) && (intersect.x < bottomRight.x) && (intersect.y > bottomRight.y) && (intersect.y < topLeft.y)) {

                        // Hits uprights?!
                        if ((Mathf.Abs(intersect.x - topLeft.x) < _postRadius) || (Mathf.Abs(intersect.x - bottomRight.x) < _postRadius)) {

                            // A point within _postRadius of either x edge counts as an upright,
                            // and this test runs before the crossbar test, so a corner hit is
                            // treated as an upright.
                            Debug.Log("Goal : Hit vertical post!");
                            // For either deflection, message stays empty, so no Goal event is
                            // raised below.
                            Events.instance.Raise(new GameEvent(GameEvents.DeflectBall, Utilities.FormatVector(new Vector3(1, 1, -1))));
                        }
                        // Hits crossbar?!
                        else if (Mathf.Abs(intersect.y - bottomRight.y) < _postRadius) {

                            // Reached only when the point is not near an upright, so this covers
                            // points within _postRadius above the bottom edge.
                            Debug.Log("Goal : Hit horizontal bar!");
                            Events.instance.Raise(new GameEvent(GameEvents.DeflectBall, Utilities.FormatVector(new Vector3(1, 1, -1))));
                        }
                        // Ball skims goal area?
                        else if (intersect.y < bottomRight.y) {

                            Debug.Log("Goal : Hit Goal area!");

                            // Check where ball hit below crossbar
                            float range = Mathf.Abs(topLeft.x - bottomRight.x);
                            float p = (intersect.x - topLeft.x) / range;

                            float lowDefinition = (1 - _highScoreCoeff) / 2.0f;
                            float highDefinition = lowDefinition + _highScoreCoeff;                            
                        }
                        // Where hit...
                        else {
                            Debug.Log("Goal : Point Scored!");

                            // Check where ball hit below crossbar
                            float range = Mathf.Abs(topLeft.x - bottomRight.x);
                            // Horizontal position across the goal as a fraction of its width, 0 at
                            // min x and 1 at max x.
                            float p = (intersect.x - topLeft.x) / range;

                            // The central band is HighScoreCoefficient wide and the two side bands
                            // split the rest; with 0.33, low is 0.335 and high is 0.665, so p 0.2
                            // scores low with side 0, p 0.5 scores high with side 1, and p 0.8
                            // scores low with side 2.
                            float lowDefinition = (1 - _highScoreCoeff) / 2.0f;
                            float highDefinition = lowDefinition + _highScoreCoeff;

                            if (p < lowDefinition) {

                                Debug.Log("Goal : LOW score");
                                message = string.Format("low_scoreX{0};0", _accumulator);
                            }
                            else if (p > highDefinition) {

                                Debug.Log("Goal : LOW score");
                                message = string.Format("low_scoreX{0};2", _accumulator);
                            }
                            else {

                                Debug.Log("Goal : HIGH score");
                                message = string.Format("high_scoreX{0};1", _accumulator);
                            }

                            // The hit point is appended as space-separated coordinates, giving for
                            // example "high_scoreX2;1;0.1 3.5 10" for the second goal in a row.
                            message += string.Format(";{0} {1} {2}", intersect.x, intersect.y, intersect.z);
                        }

                        // Only the scoring branch fills message, so a deflection sets the trigger
                        // flag without raising a Goal event.
                        collision = message.Length > 0;
                        _isTriggerFired = true;
                    }
                }


                // Recorded on every frame the ball is found until the trigger fires, so the next
                // frame tests the newest step.
                _lastTargetPosition = currentTargetPosition;
            }
        }

        if (collision) {

            Debug.Log("Scored!");

            // Trigger end of play object.
            Events.instance.Raise(new GameEvent(GameEvents.Goal, message + string.Empty)); // The null string bothers me, but its safer than overloading at this point

            // Incremented after the event is raised, so the message carries the count from before
            // this goal.
            _accumulator++;
            _isTriggerFired = true;
        }
    }

    protected void OnGameEvent(GameEvent ge) {

        switch (ge.EventName) {

            case GameEvents.SessionSetupBegin:
                _accumulator = 1;
                break;

            case GameEvents.Missed:
                _accumulator = 1;
                break;

            case GameEvents.ShotEnd:
            case GameEvents.BallStopped:
                _isActive = false;
                break;

            // Re-arms detection for a new shot; clearing the flag and the previous position lets
            // Update evaluate the new flight from scratch.
            case GameEvents.TakeShot:
                _isTriggerFired = false;
                _lastTargetPosition = Vector3.zero;
                _isActive = true;
                break;

            default: break;
        }
    }
}
