/*
 * Writes a greeting built from FormatString into a UI Text, or the default text on reset.
 * UpdateData does nothing while the component is disabled.
 */
using UnityEngine;

public class ProfileText : MonoBehaviour
{
	public UnityEngine.UI.Text Text;
	public string Key = "first_name";
	public string DefaultValue = "Hi, Guest!";
	public string FormatString = "Hi, {0}!";

	public void UpdateData(string value)
	{
		if(this.enabled)
		{
			Text.text = string.Format(FormatString,value);
		}
	}

	public void ResetData()
	{
		Text.text = DefaultValue;
	}
}
