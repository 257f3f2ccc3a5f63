using UnityEngine;

/// <summary>
/// The trophy of a fixture page that has a prediction; FixtureList hides it by scale on other pages.
/// </summary>
public class Trophy : MonoBehaviour
{
	private Vector3 _scale = Vector3.one;

	private void Awake()
	{
		_scale = transform.localScale;
	}

	public void UpdateTrophy()
	{
		transform.localScale = _scale;
	}
}
