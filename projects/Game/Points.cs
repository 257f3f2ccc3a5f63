/*
 * Shows a goal's score feedback (a panel, a score sprite, a multiplier badge and a burst, placed
 * over this object's mesh) and launches a flying coin widget worth the earned coins. Everything is
 * driven by events on the shared bus. Two flags set by purchase events, double score and perfect
 * zone, change which sprites a Goal event picks, and ShotResultEnd clears both. PanningBegin and
 * ShotBegin blank all four sprites so feedback from the last shot disappears. Start must run
 * before any Goal arrives, because that is where the camera used for the coin widget is found.
 */
using UnityEngine;
using CalteTro.EventSystem;
using System.Collections.Generic;

public class Points : MonoBehaviour
{
	/// <summary>
	/// Sprite names under "Sprites/", indexed by multiplier minus 2: multiplier 2 uses entry 0, and
	/// any multiplier past the end of the list reuses the last entry.
	/// </summary>
	public List<string> Accumulators;
	public GameObject Score;
	public GameObject Accumulator;
	public GameObject Panel;
	public GameObject Burst;
	public GameObject guiCoin;
	public GameObject coinsIcon;

	public Animation perfectPanelAnimation;

	/// <summary>
	/// These names are appended to "Sprites/" before lookup in SpriteRepository.
	/// </summary>
	public string LowScorePanel = "LowScorePanel";
	public string HighScorePanel = "HighScorePanel";
	public string Score100Text = "100_Score";
	public string Score200Text = "200_Score";
	public string Score500Text = "500_Score";
	public string Score1000Text = "1000_Score";
	public string Score2000Text = "2000_Score";
	public string BurstImage = "explosion-edge";

	private Camera mainCamera;

	private bool isDoubleScoreShot;
	private bool isPerfectZone;
	
	private void Start()
	{
		Events.instance.AddListener<GameEvent>(OnGameEvent);
		// This camera projects the goal's world position into screen space for the coin widget.
		mainCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
	}
	
	private void OnDestroy()
	{
		// Unsubscribing here stops the bus from calling into this component after it is destroyed.
		Events.instance.RemoveListener<GameEvent>(OnGameEvent);
	}
	
	private void OnGameEvent(GameEvent ge)
	{
		switch(ge.EventName)
		{
			case "PanningBegin":
			case "ShotBegin":
			{
				Debug.Log("Received game event: " + ge.EventName);
				Panel.GetComponent<SpriteRenderer>().sprite = null;
				Score.GetComponent<SpriteRenderer>().sprite = null;
				Accumulator.GetComponent<SpriteRenderer>().sprite = null;
				Burst.GetComponent<SpriteRenderer>().sprite = null;
			}
			break;

			case "PerfectZonePurchase":
			{
				// Rewind before Play restarts the animation from its start even if it is still
				// running.
				perfectPanelAnimation.Rewind();
				perfectPanelAnimation.Play();
				isPerfectZone = true;
			}
			break;

			case "DoubleScorePurchase":
			{
				isDoubleScoreShot = true;
			}
			break;

			case "ShotResultEnd":
			{
				isDoubleScoreShot = false;
				isPerfectZone = false;
			}
			break;

			case "Goal":
			{
				Debug.Log("Received game event: " + ge.EventName);

				// The parameter needs exactly three ';'-separated fields, "<type>X<multiplier>",
				// band, and world position, for example "high_scoreX3;2;<vector>". Any other field
				// count ignores the whole event.
				string[] parts = ge.EventParameter.Split(';');
				if(parts.Length == 3)
				{
					string pointsDefinition = parts[0].Trim();
					Debug.Log ("Points: " + pointsDefinition);

					int numCoins = 0;
					// If the first field does not split into exactly two parts on 'X', no sprite
					// is set and numCoins stays 0. The panel is still placed and a coin widget
					// worth zero is still created.
					string[] defParams = pointsDefinition.Split('X');
					if(defParams.Length == 2)
					{
						// int.Parse throws on a non-numeric multiplier, which ends the handler
						// before anything is positioned.
						int multiplier = int.Parse(defParams[1]);
						Debug.Log (string.Format("Points invention: type={0} multiplier={1}", defParams[0], multiplier));

						if(!isPerfectZone)
						{
							// A type other than low_score or high_score changes no sprite and
							// leaves numCoins at 0.
							switch(defParams[0])
							{
								case "low_score":
								{
									Panel.GetComponent<SpriteRenderer>().sprite = SpriteRepository.GetSprite("Sprites/" + LowScorePanel);
									Score.GetComponent<SpriteRenderer>().sprite = SpriteRepository.GetSprite("Sprites/" + (isDoubleScoreShot ? Score200Text : Score100Text));
									Burst.GetComponent<SpriteRenderer>().sprite = SpriteRepository.GetSprite("Sprites/" + BurstImage);

									Score.GetComponent<Animation>().Rewind();
									Score.GetComponent<Animation>().Play();
									Accumulator.GetComponent<Animation>().Rewind();
									Accumulator.GetComponent<Animation>().Play();
									Burst.GetComponent<Animation>().Rewind();
									Burst.GetComponent<Animation>().Play();
									numCoins = 1;
								}
								break;
								
								case "high_score":
								{
									Panel.GetComponent<SpriteRenderer>().sprite = SpriteRepository.GetSprite("Sprites/" + HighScorePanel);
									Score.GetComponent<SpriteRenderer>().sprite = SpriteRepository.GetSprite("Sprites/" + (isDoubleScoreShot ? Score1000Text : Score500Text));
									Burst.GetComponent<SpriteRenderer>().sprite = SpriteRepository.GetSprite("Sprites/" + BurstImage);
									
									Score.GetComponent<Animation>().Rewind();
									Score.GetComponent<Animation>().Play();
									Accumulator.GetComponent<Animation>().Rewind();
									Accumulator.GetComponent<Animation>().Play();
									Burst.GetComponent<Animation>().Rewind();
									Burst.GetComponent<Animation>().Play();
									numCoins = 2;
								}
								break;
							}
						}
						else
						{
							// Perfect zone ignores the type and always gives the high panel, the
							// 1000 score (2000 with double score) and 2 coins. Clearing the flag
							// here limits it to one goal.
							Panel.GetComponent<SpriteRenderer>().sprite = SpriteRepository.GetSprite("Sprites/" + HighScorePanel);
							Score.GetComponent<SpriteRenderer>().sprite = SpriteRepository.GetSprite("Sprites/" + (isDoubleScoreShot ? Score2000Text : Score1000Text));
							Burst.GetComponent<SpriteRenderer>().sprite = SpriteRepository.GetSprite("Sprites/" + BurstImage);
							
							Score.GetComponent<Animation>().Rewind();
							Score.GetComponent<Animation>().Play();
							Accumulator.GetComponent<Animation>().Rewind();
							Accumulator.GetComponent<Animation>().Play();
							Burst.GetComponent<Animation>().Rewind();
							Burst.GetComponent<Animation>().Play();
							numCoins = 2;
							isPerfectZone = false;
						}

						// Trace: multiplier 1 clears the badge. Multiplier 3 gives i = 1, so
						// Accumulators[1] is used; with a one-entry list it falls back to
						// Accumulators[0]. An empty list leaves the badge's previous sprite in
						// place.
						if(multiplier < 2)
						{
							Accumulator.GetComponent<SpriteRenderer>().sprite = null;
						}
						else
						{
							int i = multiplier - 2;
							if(i < Accumulators.Count)
							{
								Accumulator.GetComponent<SpriteRenderer>().sprite = SpriteRepository.GetSprite("Sprites/" + Accumulators[i]);
							}
							else if(Accumulators.Count > 0)
							{
								Accumulator.GetComponent<SpriteRenderer>().sprite = SpriteRepository.GetSprite("Sprites/" + Accumulators[Accumulators.Count - 1]);
							}
						}
						// Any multiplier of 2 or more adds one coin, so "high_scoreX3" pays 2 + 1
						// = 3 coins.
						if(multiplier >= 2)
						{
							numCoins++;
						}
					}

					string pointsBand = parts[1].Trim();
					Debug.Log ("Points band: " + pointsBand);

					// Band 0 aligns the panel with the left edge of this object's mesh bounds,
					// band 2 with the right edge, and any other number centres it. A non-numeric
					// band throws.
					int band = int.Parse(pointsBand);
					var goalBounds = this.GetComponent<MeshRenderer>().bounds;
					switch(band)
					{
						case 0:
						{
							Vector3 panelPosition = new Vector3(goalBounds.min.x, goalBounds.center.y, goalBounds.center.z);
							// Shifting by half the panel sprite's width lines its left edge up
							// with the goal's left edge. This uses the sprite chosen above, so
							// sprite selection has to come first.
							panelPosition.x += Panel.GetComponent<SpriteRenderer>().bounds.size.x / 2f;
							Panel.transform.position = panelPosition;
							Burst.GetComponent<Animation>().transform.position = panelPosition;
						}
						break;
						
						case 2:
						{
							Vector3 panelPosition = new Vector3(goalBounds.max.x, goalBounds.center.y, goalBounds.center.z);
							panelPosition.x -= Panel.GetComponent<SpriteRenderer>().bounds.size.x / 2f;
							Panel.transform.position = panelPosition;
							Burst.GetComponent<Animation>().transform.position = panelPosition;
						}
						break;

						default:
						{
							Vector3 panelPosition = new Vector3(goalBounds.center.x, goalBounds.center.y, goalBounds.center.z);
							Panel.transform.position = panelPosition;
							Burst.GetComponent<Animation>().transform.position = panelPosition;
						}
						break;
					}

					// The coin is placed at the goal's screen point before it is parented under
					// coinsIcon, which then drives its movement with numCoins.
					GameObject coins = Object.Instantiate(guiCoin);
					Vector3 position = Utilities.ParseVector3(parts[2]);
					coins.transform.position = mainCamera.WorldToScreenPoint(position);
					coins.transform.SetParent(coinsIcon.transform);
					coins.GetComponent<GUICoinMovement>().SetNumCoins(numCoins);
					// Double score applies to a single goal; the perfect-zone flag is cleared only
					// in its own branch above.
					isDoubleScoreShot = false;
				}				
			}
			break;
		}
	}
	
	private void Update()
	{
	}
}
