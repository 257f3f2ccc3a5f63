// Stand-in for the host's part (the Unity player): sets the data folders and the serialized data,
// starts the game-server stand-in, loads the scene Frontend with one object carrying GameLauncher,
// steps frames at 30 per second and raises each typed line "EventName [parameter]" as a GameEvent.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CalteTro.EventSystem;
using UnityEngine;

static class Program
{
	static int Main()
	{
		string home = AppDomain.CurrentDomain.BaseDirectory;
		Dictionary<string, string> settings = File.ReadAllLines(Path.Combine(home, "settings.txt"))
			.Where(l => l.Contains("=") && !l.StartsWith("#"))
			.ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));

		string data = Path.Combine(home, "PlayerData");
		Directory.CreateDirectory(data);
		Host.SetFolders(data, home, Path.Combine(data, "cache"), Path.Combine(home, "StreamingAssets"));
		Host.LoadSerializedData(Path.Combine(home, "serialized.txt"));
		ApplySettings(settings);

		var server = GameServer.Server.Start(int.Parse(settings["server_port"]));
		Debug.Log("Game-server stand-in at " + server.Url);

		var lines = new ConcurrentQueue<string>();
		var reader = new Thread(() => { string line; while ((line = Console.ReadLine()) != null) lines.Enqueue(line); lines.Enqueue("quit"); });
		reader.IsBackground = true;
		reader.Start();

		Host.LoadScene("Frontend");
		new GameObject("GameLauncher").AddComponent<GameLauncher>();
		Debug.Log("Type an event (e.g. Practice, Login Facebook, Back) or quit.");
		// What the player would see, printed: the events the game raises, the requests the servers
		// answered and the objects on the Canvas.
		Events.instance.AddListener<GameEvent>(e => Debug.Log("  event " + e.EventName + (e.EventParameter.Length > 0 ? " " + e.EventParameter : "")));
		int answered = 0;
		string shown = "";
		Host.RunUntilQuit(30, () =>
		{
			List<string> requests = server.Requests;
			for (; answered < requests.Count; answered++)
				Debug.Log("  server " + requests[answered]);
			GameObject canvas = GameObject.FindGameObjectWithTag("Canvas");
			string onCanvas = canvas == null ? "" : string.Join(", ", canvas.transform.Cast<Transform>().Select(t => t.name).ToArray());
			if (onCanvas != shown)
				Debug.Log("  canvas: " + (shown = onCanvas));
			string line;
			while (lines.TryDequeue(out line))
			{
				line = line.Trim();
				if (line.Length == 0)
					continue;
				if (line == "quit")
				{
					Application.Quit();
					return;
				}
				int space = line.IndexOf(' ');
				GameEvent e = space < 0 ? new GameEvent(line) : new GameEvent(line.Substring(0, space), line.Substring(space + 1).Trim());
				Debug.Log("> " + e.EventName + (e.EventParameter.Length > 0 ? " " + e.EventParameter : ""));
				Events.instance.Raise(e);
			}
		});
		server.Stop();
		return 0;
	}

	static void ApplySettings(Dictionary<string, string> settings)
	{
		FBHost.SetUser(settings["fb_user_id"], settings["fb_name"], settings["fb_first_name"]);
		AndroidJavaClass.SetLocation(settings["location_name"], double.Parse(settings["latitude"], System.Globalization.CultureInfo.InvariantCulture), double.Parse(settings["longitude"], System.Globalization.CultureInfo.InvariantCulture));
	}
}
