/*
 * Places a 3D wind marker that bobs above the ground near the ball and faces the goal.
 * "SetBallPosition" puts it Distance ahead toward the goal and HorizontalOffset to the side.
 * "TrackBegin" hides it by zero scale, and "TrackEnd" restores the scale and copies the camera's
 * rotation. "SetWind" turns the Direction child and writes the strength text. Start must run
 * before any events, because it sets the ground height and the start scale.
 */
using UnityEngine;
using CalteTro.EventSystem;

public class WindMeter3D : MonoBehaviour
{
	public GameObject Direction;
	public GameObject Strength;
	public GameObject Pitch;
	public GameObject Goal;

	public float DirectionValue;
	public float StrengthValue;
	public float MaxStrength = 80;

	public float BouncingSpeed = 0.5f;
	public float BouncingStrength = 0.5f;
	public float Distance = 6;
	public float HorizontalOffset = 4;

	private Vector3 _startScale;
	private float _groundPosition;

	private float _animation;

	// Use this for initialization
	protected void Start ()
	{
		Events.instance.AddListener<GameEvent> (OnGameEvent);
		_startScale = transform.localScale;

		Bounds directionBounds = Direction.GetComponentInChildren<MeshRenderer> ().bounds;
		Bounds groundBounds = Pitch.GetComponent<MeshRenderer> ().bounds;
		// Ground centre height plus two thirds of the arrow mesh height; for example, a centre at
		// 0 and an arrow 1.5 tall give 1.0.
		_groundPosition = groundBounds.center.y + directionBounds.size.y / 3 * 2;
	}

	private void OnDestroy() {
		Events.instance.RemoveListener<GameEvent> (OnGameEvent);
	}

	protected static float ComputeStrength (Vector2 dir)
	{
		return dir.magnitude;
	}

	protected static float ComputeDirection (Vector2 dir)
	{
		float angle = Vector2.Angle (dir, Vector2.up);
		if (dir.x < 0)
			angle = 360 - angle;
		return angle;
	}

	public void OnGameEvent (GameEvent e)
	{
		switch (e.EventName) {
		case "SetBallPosition":
			Vector3 ballPosition = Utilities.ParseVector3 (e.EventParameter);
			transform.position = new Vector3 (ballPosition.x, _groundPosition, ballPosition.z);

			//compute rotation z-axis rotation as it is normal to this meter
			Vector3 goalForward = Goal.transform.position - ballPosition;
			Vector3 projected = Vector3.ProjectOnPlane (goalForward.normalized, Vector3.up);
			Quaternion rotation = Quaternion.FromToRotation (Vector3.forward, projected);
			//set position

			transform.position = transform.position + rotation * new Vector3 (HorizontalOffset, 0, Distance);
			transform.rotation = rotation;
			break;
		case "TrackBegin":
			this.transform.localScale = Vector3.zero;
			break;
		case "TrackEnd":
			GameObject cameraObj = GameObject.FindGameObjectWithTag ("MainCamera");
			if (cameraObj != null) {
				this.transform.rotation = cameraObj.transform.rotation;
			}
			this.transform.localScale = _startScale;
			break;
		case "SetWind":
			Debug.Log (e.EventParameter);
			Vector3 wind = Utilities.ParseVector3 (e.EventParameter);
			Vector2 direction = new Vector2 (wind.x, wind.z);
			DirectionValue = ComputeDirection (direction);
			// The strength is scaled by the parent's world z scale, so the marker needs a parent.
			// A magnitude of 0.5 with scale 1 shows 40 when MaxStrength is 80.
			StrengthValue = ComputeStrength (direction) * this.transform.parent.lossyScale.z;
			Direction.transform.localRotation = Quaternion.Euler (0, 0, -DirectionValue);
			Strength.GetComponent<TextMesh> ().text = Utilities.FormatWind (MaxStrength * StrengthValue);
			break;
		}
	}
	// Update is called once per frame
	protected void Update ()
	{
		// One sine cycle takes 2/BouncingSpeed seconds (4 s by default), and the height stays
		// between 0 and twice BouncingStrength above the ground.
		_animation += Time.deltaTime * Mathf.PI * BouncingSpeed;
		float height = (1 + (float)System.Math.Sin (_animation)) * BouncingStrength;

		transform.position = new Vector3 (transform.position.x, _groundPosition + height, transform.position.z);
	}

	/// <summary>
	/// Only stores the value; the rotation and the text change only in the "SetWind" handler.
	/// </summary>
	public void SetDirection (float value)
	{
		DirectionValue = value;
	}

	public void SetStrength (float value)
	{
		StrengthValue = value;
	}
}
