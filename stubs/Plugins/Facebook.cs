// Stands in for the Facebook SDK for Unity (the FB class, FBResult and the delegates). Sign-in is
// not rebuilt: a login answers with the user the host sets (FBHost), dialogs are printed.
using System;
using System.Collections.Generic;
using UnityEngine;

public delegate void InitDelegate();
public delegate void FacebookDelegate(FBResult result);

public enum HttpMethod { GET, POST, DELETE }

public class FBResult
{
	public FBResult(string text, string error = null, Texture2D texture = null)
	{
		Text = text;
		Error = error;
		Texture = texture;
	}

	public string Text { get; private set; }
	/// <summary>Null on success.</summary>
	public string Error { get; private set; }
	public Texture2D Texture { get; private set; }
}

/// <summary>Host settings of the stand-in: the user a login answers with.</summary>
public static class FBHost
{
	public static string Id, Name, FirstName;

	/// <summary>Sets the phone's Facebook user (a null id makes logins cancelled) and signs out.</summary>
	public static void SetUser(string id, string name, string firstName)
	{
		Id = id;
		Name = name;
		FirstName = firstName;
		FB.Logout();
	}
}

/// <summary>Callbacks are answered at once.</summary>
public static class FB
{
	static int _dialogs;

	public static bool IsLoggedIn { get; private set; }
	public static string UserId { get; private set; }

	public static void Init(InitDelegate onInitComplete)
	{
		if (onInitComplete != null) onInitComplete();
	}

	public static void ActivateApp()
	{
		AppEvents.LogEvent("fb_mobile_activate_app");
	}

	/// <summary>Signs in as FBHost's user; without one the login is cancelled (no error, not logged in).</summary>
	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		if (FBHost.Id != null)
		{
			IsLoggedIn = true;
			UserId = FBHost.Id;
		}
		Answer(callback, IsLoggedIn ? "{\"is_logged_in\":true,\"user_id\":\"" + Json(UserId) + "\"}" : "{\"is_logged_in\":false}", null);
	}

	public static void Logout()
	{
		IsLoggedIn = false;
		UserId = null;
	}

	/// <summary>Answers "/me" (the requested fields of id, name, first_name) and "/me/picture" (a blank image).</summary>
	public static void API(string query, HttpMethod method, FacebookDelegate callback = null)
	{
		if (!IsLoggedIn) { Answer(callback, "", "Not logged in"); return; }
		string[] parts = query.Split(new[] { '?' }, 2);
		Dictionary<string, string> args = new Dictionary<string, string>();
		if (parts.Length > 1)
			foreach (string pair in parts[1].Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0) args[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1));
			}
		string path = parts[0].Trim('/');
		string value;
		if (path == "me")
		{
			Dictionary<string, string> user = new Dictionary<string, string> { { "id", FBHost.Id }, { "name", FBHost.Name }, { "first_name", FBHost.FirstName } };
			List<string> fields = new List<string>();
			foreach (string field in (args.TryGetValue("fields", out value) ? value : "id,name").Split(','))
				if (user.ContainsKey(field)) fields.Add("\"" + field + "\":\"" + Json(user[field]) + "\"");
			Answer(callback, "{" + string.Join(",", fields.ToArray()) + "}", null);
		}
		else if (path == "me/picture")
		{
			int w = args.TryGetValue("width", out value) ? int.Parse(value) : Resources.ImageSize;
			int h = args.TryGetValue("height", out value) ? int.Parse(value) : w;
			if (callback != null) callback(new FBResult("", null, new Texture2D(w, h) { name = "picture" }));
		}
		else Answer(callback, "", "Unsupported request: " + query);
	}

	public static void AppRequest(string message, string[] to = null, List<object> filters = null, string title = "", FacebookDelegate callback = null)
	{
		if (!IsLoggedIn) { Answer(callback, "", "Not logged in"); return; }
		Debug.Log("Facebook app request \"" + title + "\": " + message + (to != null ? " to " + string.Join(",", to) : ""));
		List<string> ids = new List<string>();
		foreach (string id in to ?? new string[0]) ids.Add("\"" + Json(id) + "\"");
		Answer(callback, "{\"request\":\"" + ++_dialogs + "\",\"to\":[" + string.Join(",", ids.ToArray()) + "]}", null);
	}

	public static void Feed(string link = "", string linkName = "", string linkDescription = "", FacebookDelegate callback = null)
	{
		if (!IsLoggedIn) { Answer(callback, "", "Not logged in"); return; }
		Debug.Log("Facebook feed post: " + linkName + " " + link + " " + linkDescription);
		Answer(callback, "{\"id\":\"" + Json(UserId) + "_" + ++_dialogs + "\"}", null);
	}

	static void Answer(FacebookDelegate callback, string text, string error)
	{
		if (callback != null) callback(new FBResult(text, error));
	}

	static string Json(string s) { return (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\""); }

	public static class AppEvents
	{
		public sealed class Entry
		{
			public string Name;
			public float? ValueToSum;
			public Dictionary<string, object> Parameters;
		}

		/// <summary>Every event logged, oldest first (stand-in: tests read it).</summary>
		public static readonly List<Entry> Logged = new List<Entry>();

		public static void LogEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			Logged.Add(new Entry { Name = logEvent, ValueToSum = valueToSum, Parameters = parameters });
			Debug.Log("Facebook app event: " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : ""));
		}
	}
}
