/*
 * Shows a bobbing marker beside the ball with the ball's distance to the goal. Start records the
 * scale and a ground height. SetBallPosition places the marker, turns it toward the goal and
 * writes the distance; TrackBegin hides it by zero scale, and TrackEnd restores the scale facing
 * the camera's rotation. Update resets the height every frame, so only x and z from the event
 * last.
 */
using System;
using UnityEngine;
using CalteTro.EventSystem;

public class DistanceMeter3D : MonoBehaviour
{
    public float BouncingSpeed = 0.5f;
    public float BouncingStrength = 0.5f;
    public float Distance = 6.0f;
    public float HorizontalOffset = 4.0f;

    public GameObject Direction;
    public GameObject Meters;
    public GameObject Pitch;
    public GameObject Goal;

    private Vector3 _startScale;
    private float _groundPosition;
    private float _animation;

    private void Start()
    {
        Events.instance.AddListener<GameEvent>(OnGameEvent);
        _startScale = transform.localScale;

        Bounds directionBounds = Direction.GetComponentInChildren<MeshRenderer>().bounds;
        Bounds pitchBounds = this.Pitch.GetComponent<MeshRenderer>().bounds;
        // Ground height is the pitch's centre height plus two thirds of the Direction mesh's
        // height.
        _groundPosition = pitchBounds.center.y + (directionBounds.size.y / 3f * 2f);
    }

    private void OnDestroy()
    {
        Events.instance.RemoveListener<GameEvent>(OnGameEvent);
    }

    private void Update()
    {
        _animation += Time.deltaTime * Mathf.PI * BouncingSpeed;
        // (1 + sin) keeps the lift between 0 and twice BouncingStrength. With speed 0.5 the phase
        // grows by π/2 per second, giving a full bounce every 4 seconds.
        float bouncing = (1f + (float)Math.Sin(_animation)) * BouncingStrength;

        transform.position = new Vector3(transform.position.x, _groundPosition + bouncing, transform.position.z);
    }

    private void OnGameEvent (GameEvent e) {
        try
        {
            switch (e.EventName)
            {
                case "SetBallPosition":
                    Vector3 ballPos = Utilities.ParseVector3(e.EventParameter);
                    transform.position = new Vector3(ballPos.x, _groundPosition, ballPos.z);

                    Vector3 goalPos = Goal.transform.position;
                    // The ball-to-goal direction is flattened onto the ground, so the height
                    // difference between ball and goal does not tilt it.
                    Vector3 dirBallGoal = Vector3.ProjectOnPlane((goalPos - ballPos).normalized, Vector3.up);

                    Quaternion directionRotation = Quaternion.FromToRotation(Vector3.forward, dirBallGoal);
                    // The offset is applied in that turned frame: HorizontalOffset to the side and
                    // Distance toward the goal, 4 and 6 units by default.
                    transform.position += (directionRotation * new Vector3(HorizontalOffset, 0, Distance));
                    transform.rotation = directionRotation;

                    float distanceToGoal = Vector3.Distance(ballPos, goalPos);
                    Meters.GetComponent<TextMesh>().text = Utilities.FormatDistance(distanceToGoal);
                    break;
                case "TrackBegin":
                    transform.localScale = Vector3.zero;
                    break;
                case "TrackEnd":
                    GameObject camera = GameObject.FindGameObjectWithTag("MainCamera");
                    if (camera != null) {
                        transform.rotation = camera.transform.rotation;
                    }
                    transform.localScale = _startScale;
                    break;
            }
        }
        catch (Exception ex) {
            Debug.LogError("Error parsing game event: " + ex.Message);
        }
    }
}
