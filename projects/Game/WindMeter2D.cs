/*
 * Turns a 2D HUD arrow and a strength icon to show the wind. "SetBallPosition" stores the signed
 * angle from world forward to the flat direction from the ball to the goal. "SetWind" rotates the
 * object tagged WindDirection by the wind heading plus that stored angle. A ball position event
 * should come first, otherwise the angle is zero.
 */
using UnityEngine;
using CalteTro.EventSystem;
using UnityEngine.UI;

public class WindMeter2D : MonoBehaviour
{
	public string StrengthPrefix;
	public int StrengthCount;

	private float _playerAngle = 0;

	// Use this for initialization
	void Start ()
	{
		Events.instance.AddListener<GameEvent> (OnGameEvent);
	}

	void OnDestroy ()
	{
		Events.instance.RemoveListener<GameEvent> (OnGameEvent);
	}

	private void OnGameEvent (GameEvent e)
	{
		switch (e.EventName) {
		case "TrackBegin":
			break;
		case "SetWind":
			Debug.Log (e.EventParameter);
	
			Vector3 wind = Utilities.ParseVector3 (e.EventParameter);
			Vector2 direction = new Vector2 (wind.x, wind.z);
			// compute angle
			float angle = -ComputeDirection (direction);
			// compute strength
			float force = ComputeStrength (direction);
			// set
			GameObject directionGO = GameObject.FindGameObjectWithTag ("WindDirection");
			if (directionGO != null)
				directionGO.transform.rotation = Quaternion.Euler (0, 0, angle + _playerAngle);

			// Splits magnitude into StrengthCount sprite steps: with a count of 5, a force of 0.47
			// gives step 2, and a force of 1.0 gives 5, which is clamped to 4.
			int strengthValue = Mathf.Min (Mathf.FloorToInt (force * StrengthCount), StrengthCount - 1);
			Sprite strengthIcon = SpriteRepository.GetSprite ("Sprites/" + StrengthPrefix + strengthValue);
			if (strengthIcon != null) {
				GameObject strengthGO = GameObject.FindGameObjectWithTag ("WindStrength");
				if (strengthGO != null) {
					strengthGO.GetComponent<Image> ().sprite = strengthIcon;
				}
			}		
			break;
		case "SetBallPosition":
			Vector3 ballPosition = Utilities.ParseVector3 (e.EventParameter);
			// compute angle
			GameObject goal = GameObject.FindGameObjectWithTag ("Goal");

			// Projecting onto the ground plane drops the height difference, so only the horizontal
			// heading counts.
			Vector3 actualDirection = Vector3.ProjectOnPlane ((goal.transform.position - ballPosition).normalized, Vector3.up);
			_playerAngle = Utilities.AngleSigned (Vector3.forward, actualDirection, Vector3.up);
			break;
		}
	}

	protected static float ComputeStrength (Vector2 dir)
	{
		return dir.magnitude;
	}

	/// <summary>
	/// Vector2.Angle gives 0 to 180; headings to the left are mirrored, so (1,0) gives 90 and
	/// (-1,0) gives 270, measured clockwise from up.
	/// </summary>
	protected static float ComputeDirection (Vector2 dir)
	{
		float angle = Vector2.Angle (dir, Vector2.up);
		if (dir.x < 0)
			angle = 360 - angle;
		return angle;
	}

	// Update is called once per frame
	void Update ()
	{
	}
}
