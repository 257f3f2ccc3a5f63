/*
 * Flies a UI coin along a gravity arc from its starting anchored position to the anchor origin in
 * exactly one second. Start works out the launch velocity, and Update moves the coin along the
 * arc. When the second is up, it raises an "AddCoins" event carrying the count from SetNumCoins,
 * replays the coins text animation and destroys itself. SetNumCoins must therefore be called
 * before the arc ends.
 */
using UnityEngine;
using CalteTro.EventSystem;

public class GUICoinMovement : MonoBehaviour {
	private const float impactTime = 1.0f;
	
	private RectTransform rectTrans;
	
	private Vector2 initialVelocity;
	private Vector2 initialPos;
	
	private float currentTime = 0.0f;
	
	private int numCoins = 0;

	// Use this for initialization
	void Start () {
		rectTrans = GetComponent<RectTransform>();
		initialPos = rectTrans.anchoredPosition;
		Vector2 targetPos = Vector2.zero;
		initialVelocity.x = (targetPos.x - initialPos.x) / impactTime;
		// The 4.905 is half of 9.81 times impactTime squared, so the arc lands on y = 0 at
		// impactTime. For example, starting at (100, -200) gives a velocity of (-100, 204.905),
		// and at t = 1 the height is -200 + 204.905 - 4.905 = 0.
		initialVelocity.y = (targetPos.y - initialPos.y + 4.905f) / impactTime;
	}
	
	// Update is called once per frame
	void Update () {
		currentTime += Time.deltaTime;
		rectTrans.anchoredPosition = getPosAtTime(currentTime);
		
		// The arc lands on the origin exactly at impactTime; the first frame at or past it hands
		// the coins over.
		if(currentTime >= impactTime){
			AddCoin ();
		}
	}
	
	private Vector2 getPosAtTime(float elapsed){
		Vector3 result = new Vector2();
		result.x = initialPos.x + initialVelocity.x * elapsed;
		result.y = initialPos.y + initialVelocity.y * elapsed - 0.5f * 9.81f * elapsed * elapsed; 
		return result;
	}
	
	private void AddCoin(){
		Events.instance.Raise (new GameEvent("AddCoins", numCoins.ToString ()));
		Animation anim = GameObject.FindGameObjectWithTag ("CoinsText").GetComponent<Animation> ();
		anim.Rewind ();
		anim.Play ();
		Destroy(gameObject);
	}

	public void SetNumCoins(int coins){
		numCoins = coins;
	}
}
