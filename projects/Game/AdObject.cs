using UnityEngine;
using CalteTro;
using BelbeTia.AnalyticsServer;

/// <summary>
/// A billboard showing, on its renderer, the ad server's media for its inventory; its views are
/// measured by AnalyticsManagerUnity.
/// </summary>
public class AdObject : MonoBehaviour, IAdObject, IMeasuredAd
{
	public string inventoryId = "";

	public string InventoryId { get { return inventoryId; } set { inventoryId = value; } }
	public string AssignmentId { get; set; }
	public float ExposureTime { get; set; }
	public bool PreviouslyVisible { get; set; }
	public bool ContentUpdated { get; set; }

	public bool IsVisible
	{
		get { return GetComponent<Renderer>().isVisible; }
	}

	private void Start()
	{
		AdManagerUnity.Instance.RegisterAdObject(this);
		AnalyticsManagerUnity.Instance.RegisterAdObject(this);
	}

	private void OnDestroy()
	{
		// The managers are gone (null) once the application quits.
		if (AdManagerUnity.Instance != null) {
			AdManagerUnity.Instance.UnregisterAdObject(this);
		}
		if (AnalyticsManagerUnity.Instance != null) {
			AnalyticsManagerUnity.Instance.UnregisterAdObject(this);
		}
	}

	public void SetMedia(byte[] media, string assignmentId)
	{
		Texture2D texture = new Texture2D(2, 2);
		texture.LoadImage(media);
		GetComponent<Renderer>().material.mainTexture = texture;
		AssignmentId = assignmentId;
		ContentUpdated = true;
	}
}
