/*
 * Shows a scored or missed image for a limited time in response to game events. The listener added
 * in Start and removed in OnDestroy swaps the sprite and makes the Image opaque. UpdateSprite
 * resets a millisecond timer, and Update hides the Image again once that timer passes Timeout.
 */
using CalteTro.EventSystem;
using System;
using UnityEngine;

public class ShotMessage : MonoBehaviour
{
    public string ScoredSprite;
    public string MissedSprite;
    /// <summary>
    /// In milliseconds, because Update adds Time.deltaTime * 1000 each frame; with 1500 the image
    /// hides about 1.5 s after the sprite change.
    /// </summary>
    public double Timeout;
       private float timeSinceLastRefresh;

    // Use this for initialization
    void Start()
    {
        Events.instance.AddListener<GameEvent>(OnGameEvent);
    }

    void OnDestroy()
    {
        Events.instance.RemoveListener<GameEvent>(OnGameEvent);
    }

    void OnGameEvent(GameEvent ev)
    {
        // Any exception in a handler is logged here instead of reaching the code that raised the
        // event.
        try
        {
            switch (ev.EventName)
            {
                case "PanningBegin":
                    GetComponent<UnityEngine.UI.Image>().color = new Color(1f, 1f, 1f, 0f);
				break;
                case "Goal":
                    UpdateSprite(ScoredSprite);
                    GetComponent<Animation>().Rewind();
                    GetComponent<Animation>().Play();
                    break;
                case "Missed":
                    UpdateSprite(MissedSprite);
                    GetComponent<Animation>().Rewind();
                    break;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
        }
    }

    private void UpdateSprite(string name)
    {
        // When the sprite is not found, nothing changes and the timer is not reset.
        Sprite sprite = SpriteRepository.GetSprite("Sprites/" + name);
        if (sprite != null)
        {
            GetComponent<UnityEngine.UI.Image>().sprite = sprite;
            GetComponent<UnityEngine.UI.Image>().color = new Color(1f, 1f, 1f, 1f);
		    timeSinceLastRefresh = 0.0f;
        }
    }

    // Update is called once per frame
    void Update()
    {
	    timeSinceLastRefresh += (Time.deltaTime * 1000);
	    if (timeSinceLastRefresh > Timeout)
	    {
		    GetComponent<UnityEngine.UI.Image>().color = new Color(1f, 1f, 1f, 0f);
	    }
    }
}
