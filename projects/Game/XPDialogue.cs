/*
 * At start, finds the list content along a fixed child path and fills it with 20 items loaded from
 * resources. If the path is missing, it logs an error and adds nothing.
 */
using UnityEngine;

public class XPDialogue : MonoBehaviour
{
	
	// Use this for initialization
	void Start ()
	{
		Transform content = transform.Find ("ModalDialogue/DialogueContentPanel/CenterMiddleBackground/XPDialogueItemList/Viewport/Content");
		if (content == null) {
			Debug.LogError ("cannot find xp list");
			return;
		}

		for (int i = 0; i < 20; ++i) {
			GameObject go = (GameObject)Instantiate (
				                Resources.Load ("prefabs/XPDialogue/XPDialogueItem"));
			go.transform.SetParent (content, false);
		}
	}

	// Update is called once per frame
	void Update ()
	{
	}
}
