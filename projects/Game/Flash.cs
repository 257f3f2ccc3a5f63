/*
 * Replays a flash animation again and again at random sideways offsets around the object's
 * starting position. A random countdown runs between flashes, and it is shorter while a shot is in
 * progress, which is the time between the TakeShot and ShotEnd events.
 */
using UnityEngine;
using GalmeVan.Server.Results;
using CalteTro.EventSystem;
using LorvoLor;

public class Flash : MonoBehaviour
{
	public float Range = 10;
	public float Delay = 5;
	public GameObject Sprite;
	
	private Vector3 _startPosition;
	private float _delay = 0;
	private bool _shotTaken;
	
	private void Start()
	{
		Events.instance.AddListener<GameEvent>(OnGameEvent);
		
		_startPosition = transform.position;
	}
	
	private void OnDestroy()
	{
		Events.instance.RemoveListener<GameEvent>(OnGameEvent);
	}

	private void Update()
	{
		if (_delay < 0) {
			if (!Sprite.GetComponent<Animation>().isPlaying) {
				// The offset is spread evenly over plus or minus Range/2; with Range 10 and
				// Random.value 0.2, the x offset is 5 - 2 = 3.
				transform.position = _startPosition + new Vector3((Range / 2.0f) - Random.value * Range, 0, 0);
				Sprite.GetComponent<Animation>().Rewind();
				Sprite.GetComponent<Animation>().Play();
				// Flashes are faster if a shot has been taken
				if (_shotTaken) {
					// With Delay 5 this waits 0 to 2.5 seconds, against 0 to 10 seconds on the
					// other branch.
					_delay = Random.value * Delay * 0.5f;
				} else {
					_delay = Random.value * Delay * 2;
				}
			}
		} else {
			_delay -= Time.deltaTime;
		}
	}
	
	protected void OnGameEvent(GameEvent ge)
	{
		switch (ge.EventName) {
		case "ShotEnd":
			_shotTaken = false;
			break;
		case "TakeShot":
			_shotTaken = true;
			break;
		}		
	}
}
