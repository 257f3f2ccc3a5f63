/*
 * Displays download and unpack progress reported through the event bus. Each event parameter is
 * comma-separated: field 1 is a name, field 2 the amount done, field 3 the total. OnGameEvent only
 * stores values, and OnGUI applies them, resizing the bar only when the fraction has changed.
 * Start records the bar's original width and x position, which every later resize is measured
 * from.
 */
using UnityEngine;
using CalteTro.EventSystem;

public class ProgressBar : MonoBehaviour
{
	// "$data":  "app_name,resource_name,resource_progress,resource_total"

	private float _lastProgress = 100;
	/// <summary>
	/// Fraction from 0 to 1 that the bar shows; OnGUI compares it with _lastProgress to skip
	/// unchanged frames.
	/// </summary>
	private float _progress;
	private string _message;
	private string _progressStr;

	public UnityEngine.UI.Image Bar;
	public UnityEngine.UI.Text Message;
	public UnityEngine.UI.Text Progress;

	private float _defaultWidth;
	private float _defaultX;

	private void OnGUI()
	{
		if(_lastProgress != _progress)
		{
			var rt = Bar.GetComponent<RectTransform>();
			// Width scales with the fraction, and x moves left by a quarter of the width lost.
			// Trace: default width 400 at 0.5 gives width 200 and x shifted by 0.5 * 100 = 50.
			rt.sizeDelta = new Vector2(_defaultWidth * _progress, rt.sizeDelta.y);
			rt.localPosition = new Vector2(_defaultX - (1f - _progress) * (_defaultWidth / 4f), rt.localPosition.y);	

			_lastProgress = _progress;
		}
		// The texts follow every event, also one that leaves the progress as it was.
		Progress.text = _progressStr;
		Message.text = _message;
	}

	private void Start()
	{
		Events.instance.AddListener<GameEvent>(OnGameEvent);

		var rt = Bar.GetComponent<RectTransform>();
		_defaultWidth = rt.sizeDelta.x;
		_defaultX = rt.localPosition.x;
	}

	private void OnDestroy()
	{
		Events.instance.RemoveListener<GameEvent>(OnGameEvent);
	}

	private void Update()
	{
	}

	private void OnGameEvent(GameEvent e)
	{
		switch(e.EventName)
		{
			case "DownloadStarted":
			{
				var p = e.EventParameter.Split(',');
				_progress = 0f;
				_progressStr = "0%";
				// Field 1 is the package name; fields 2 and 3 are not read here.
				_message = "Downloading package:\n" + "> " + p[1];
			}
				break;

			case "DownloadProgress":
			{
				var p = e.EventParameter.Split(',');
				// The bar uses done/total, but the label shows field 2 itself followed by "%", not
				// a computed percentage.
				_progress = float.Parse(p[2]) / float.Parse(p[3]);
				_progressStr = p[2] + "%";
				_message = "Downloading package:\n" + "> " + p[1];
			}
				break;

			case "DownloadCompleted":
			{
				var p = e.EventParameter.Split(',');
				_progress = 1f;
				_progressStr = "100%";
				_message = "Download completed.\n" + "> " + p[1];
			}
				break;

			case "UnpackStarted":
			{
				var p = e.EventParameter.Split(',');
				_progress = 0f;
				// Unpack progress is shown as item counts, "done/total", instead of a percentage.
				_progressStr = "0/" + p[3];
				_message = "Configuring package.";
			}
				break;

			case "UnpackProgress":
			{
				var p = e.EventParameter.Split(',');
				_progress = float.Parse(p[2]) / float.Parse(p[3]);
				_progressStr = p[2] + "/" + p[3];
				_message = "Importing asset:\n" + "> " + p[1];
			}
				break;

			case "UnpackCompleted":
			{
				var p = e.EventParameter.Split(',');
				_progress = 1f;
				_progressStr = p[3] + "/" + p[3];
				_message = "Package ready.";
			}
				break;
		}


	}
}
