using System;
using UnityEngine.UI;
using UnityEngine;

/*
 * This component handles a popup message instance.
 * It contains references to UI elements in order to display the content passed when its instantiated (SetContent method) 
 * It automatically gets destroyed after a number of seconds
 */
public class PopupMessage : MonoBehaviour 
{
	/// <summary>
	/// Measured in milliseconds against wall-clock time, so 5000 is five seconds and game pause or
	/// time scale has no effect.
	/// </summary>
	public float Duration = 5000f;
	public Text Title;
	public Text Message;
	public Image Icon;

	private DateTime _popupTime;

	void Start ()
	{
		_popupTime = DateTime.Now;
	}
	
	void Update ()
	{
		if ((DateTime.Now - _popupTime).TotalMilliseconds > Duration) 
		{
			Destroy (gameObject);
		}
	}

	public void SetContent(string title, string message, string icon)
	{
		var sprite = SpriteRepository.GetSprite (icon);
		// A missing icon keeps the prefab's default sprite instead of blanking it.
		if (sprite != null) Icon.sprite = sprite;

		Title.text = title;
		Message.text = message;
	}

	public void OnClose()
	{
		Destroy (gameObject);
	}
}
