using UnityEngine;

/// <summary>
/// This has no behaviour, because both Unity callbacks are empty.
/// </summary>
public class LoadingDialog : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
