using UnityEngine;
using System.Collections.Generic;
using CalteTro;
using SimpleJSON;

/// <summary>
/// Facebook sign-in, invites and sharing through the Facebook SDK, registered as "Facebook" with
/// AccountManagerUnity. Fills the ProfileText components from the signed-in user.
/// </summary>
public class FacebookProvider : MonoBehaviour, IAuthenticationProvider
{
	public const string ProviderName = "Facebook";

	public string Scope = "public_profile,user_friends";
	public string InviteTitle = "Join me";
	public string InviteMessage = "Come and kick goals for your team!";
	public string FriendsMessage = "Can you beat my score?";
	public string ShareLink = "";
	public string ShareName = "";
	public string ShareDescription = "";

	// id, name and first_name of the signed-in user; null when signed out
	private Dictionary<string, string> _user;

	private void Awake()
	{
		FB.Init(OnInitComplete);
	}

	private void Start()
	{
		AccountManagerUnity.Instance.AddAuthenticationProvider(ProviderName, this);
	}

	private void OnLevelWasLoaded(int level)
	{
		UpdateProfileTexts();
	}

	private void OnInitComplete()
	{
		// A session kept by the SDK signs the user in again.
		if (FB.IsLoggedIn)
		{
			ReadUser();
		}
	}

	public bool IsLoggedIn
	{
		get { return FB.IsLoggedIn; }
	}

	public bool Login()
	{
		FB.Login(Scope, OnLoginResult);
		return true;
	}

	public bool Logout()
	{
		FB.Logout();
		_user = null;
		UpdateProfileTexts();
		AccountManagerUnity.Instance.Logout();
		return true;
	}

	// Invite, share and send return whether the SDK opened its dialogue: only for a signed-in user.
	public bool InviteFriends()
	{
		FB.AppRequest(InviteMessage, filters: new List<object> { "app_non_users" }, title: InviteTitle, callback: OnDialogResult);
		return FB.IsLoggedIn;
	}

	public bool ShareWithFriends()
	{
		FB.Feed(link: ShareLink, linkName: ShareName, linkDescription: ShareDescription, callback: OnDialogResult);
		return FB.IsLoggedIn;
	}

	public bool SendToFriends()
	{
		FB.AppRequest(FriendsMessage, filters: new List<object> { "app_users" }, title: InviteTitle, callback: OnDialogResult);
		return FB.IsLoggedIn;
	}

	private void OnLoginResult(FBResult result)
	{
		if (result.Error != null)
		{
			Debug.LogError("Facebook login: " + result.Error);
		}
		else if (FB.IsLoggedIn)
		{
			ReadUser();
		}
	}

	private void ReadUser()
	{
		FB.API("/me?fields=id,name,first_name", HttpMethod.GET, OnUserResult);
	}

	private void OnUserResult(FBResult result)
	{
		if (result.Error != null)
		{
			Debug.LogError("Facebook user: " + result.Error);
			return;
		}
		JSONNode user = JSON.Parse(result.Text);
		_user = new Dictionary<string, string>();
		_user["id"] = user["id"].Value;
		_user["name"] = user["name"].Value;
		_user["first_name"] = user["first_name"].Value;

		var profile = new Dictionary<string, string>();
		profile["name"] = _user["name"];
		profile["first_name"] = _user["first_name"];
		AccountManagerUnity.Instance.Login(ProviderName, _user["id"], _user["name"], profile);
		UpdateProfileTexts();

		FB.API("/me/picture?type=square&width=128&height=128", HttpMethod.GET, OnPictureResult);
	}

	private void OnPictureResult(FBResult result)
	{
		if (result.Error == null && result.Texture != null)
		{
			AccountManagerUnity.Instance.OnProfilePictureUpdated(result.Texture);
		}
	}

	private void OnDialogResult(FBResult result)
	{
		Debug.Log("Facebook dialog: " + (result.Error ?? result.Text));
	}

	/// <summary>
	/// Shows the user's value of each ProfileText's key, or its default when signed out.
	/// </summary>
	private void UpdateProfileTexts()
	{
		foreach (ProfileText text in FindObjectsOfType(typeof(ProfileText)))
		{
			string value;
			if (_user != null && _user.TryGetValue(text.Key, out value))
			{
				text.UpdateData(value);
			}
			else
			{
				text.ResetData();
			}
		}
	}
}
