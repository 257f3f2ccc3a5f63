using UnityEngine;
using System;

/// <summary>
/// Shared helpers of the game scripts: storage folder, vector and score texts, showing and hiding
/// tagged objects.
/// </summary>
public static class Utilities
{
	public static string StoragePath
	{
		get { return Application.persistentDataPath; }
	}

	/// <summary>
	/// Reads "x y z" as the scripts write vectors (x + " " + y + " " + z).
	/// </summary>
	public static Vector3 ParseVector3(string text)
	{
		string[] parts = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		return new Vector3(float.Parse(parts[0]), float.Parse(parts[1]), float.Parse(parts[2]));
	}

	public static string FormatVector(Vector3 v)
	{
		return v.x + " " + v.y + " " + v.z;
	}

	public static string FormatDistance(float meters)
	{
		return Mathf.RoundToInt(meters) + "m";
	}

	public static string FormatWind(float strength)
	{
		return Mathf.RoundToInt(strength) + " km/h";
	}

	public static string FormatSessionScore(uint score)
	{
		return score.ToString("N0");
	}

	public static string FormatFixtureScore(long score)
	{
		return score.ToString("N0");
	}

	/// <summary>
	/// Signed angle in degrees from v1 to v2 around the axis n.
	/// </summary>
	public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n)
	{
		return Mathf.Atan2(Vector3.Dot(n, Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2)) * Mathf.Rad2Deg;
	}

	/// <summary>
	/// Shows the objects with the tag by scale, as the scripts hide things (Find can't see an
	/// inactive object).
	/// </summary>
	public static void Show(string tag)
	{
		foreach (GameObject go in GameObject.FindGameObjectsWithTag(tag)) {
			go.transform.localScale = Vector3.one;
		}
	}

	public static void Hide(string tag)
	{
		foreach (GameObject go in GameObject.FindGameObjectsWithTag(tag)) {
			go.transform.localScale = Vector3.zero;
		}
	}

	public static void Destroy(string tag)
	{
		foreach (GameObject go in GameObject.FindGameObjectsWithTag(tag)) {
			UnityEngine.Object.Destroy(go);
		}
	}
}
