using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Opens WebLink through Application.OpenURL on click, skipping empty links.
/// </summary>
public class WebLauncher : MonoBehaviour
{
	public string WebLink;

	public void OnClick() {
		if (!string.IsNullOrEmpty (WebLink))
			Application.OpenURL (WebLink);

	}
}
