/*
 * Shows the logged-in user's profile picture in this object's UI Image, or the default avatar when
 * there is no login or no picture. It refreshes at Start and again on login-UI, picture-updated
 * and logout events.
 */
using UnityEngine;
using CalteTro;
using CalteTro.EventSystem;

public class ProfilePicture : MonoBehaviour
{
	public static int Width = 50;
	public static int Height = 50;

	private void Start()
	{
		UpdatePicture();
		Events.instance.AddListener<GameEvent>(OnGameEvent);
	}

	private void OnDestroy()
	{
		Events.instance.RemoveListener<GameEvent>(OnGameEvent);
	}

	private void OnGameEvent(GameEvent e)
	{
		switch(e.EventName)
		{
			case "UpdateLoginUI":
			case "ProfilePictureUpdated":
			case "LoggedOut":
			{
				UpdatePicture();
			}
			break;
		}
	}

	public void UpdatePicture()
	{
		if(AccountManagerUnity.Instance.IsLoggedIn && AccountManagerUnity.Instance.HasUserProfilePicture)
		{
			// Cuts a Width by Height rect from the texture's bottom-left corner, so the texture
			// must be at least that size.
			this.GetComponent<UnityEngine.UI.Image>().sprite = Sprite.Create(AccountManagerUnity.Instance.UserProfilePicture, new Rect(0, 0, Width, Height), new Vector2(0, 0));
		}
		else
		{
			this.GetComponent<UnityEngine.UI.Image>().sprite = SpriteRepository.GetSprite("Buttons/default-avatar");
		}
	}

	public void UpdateData(Texture2D texture)
	{
		// A null or empty texture leaves the current sprite unchanged.
		if(texture != null && texture.width > 0 && texture.height > 0)
		{
			this.GetComponent<UnityEngine.UI.Image>().sprite = Sprite.Create(texture, new Rect(0, 0, Width, Height), new Vector2(0, 0));
		}
	}
}
