using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CalteTro.EventSystem;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// A fresh play session in the Unity stand-in: a clean world on a temporary folder, the game's
    /// serialized data pointing at a game-server stand-in on a free port, and the events raised.
    /// </summary>
    public sealed class GameWorld : IDisposable
    {
        public readonly GameServer.Server Server;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
        public readonly List<GameEvent> Raised = new List<GameEvent>();
        static bool warm;

        public GameWorld(params string[] serializedLines)
        {
            Host.Reset();
            // As entering play mode reloads the scripts: no quit flag or listener survives a session.
            foreach (FieldInfo f in typeof(GameManager).Assembly.GetTypes().SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)))
            {
                if (f.Name.TrimStart('_') == "applicationIsQuitting" || (f.DeclaringType == typeof(Events) && f.FieldType == typeof(Events)))
                    f.SetValue(null, f.FieldType == typeof(bool) ? (object)false : null);
            }
            FB.Logout();
            Directory.CreateDirectory(Folder);
            Host.SetFolders(Folder, Folder, Path.Combine(Folder, "cache"), Path.Combine(Folder, "StreamingAssets"));
            Server = GameServer.Server.Start(0);
            if (!warm)
            {
                // Mono's first web requests, made at once on pool threads, wait seconds for threads.
                new BelbeTia.Utils.WebServiceClient(Server.Url, "", "").GetData("/competitions/appId/rugbykick");
                warm = true;
            }
            string serialized = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "serialized.txt");
            foreach (string line in File.ReadAllLines(serialized))
                Host.AddSerializedLine(line.Replace("http://127.0.0.1:8090", Server.Url));
            foreach (string line in serializedLines)
                Host.AddSerializedLine(line);
            Events.instance.AddListener<GameEvent>(Raised.Add);
        }

        /// <summary>Loads a scene holding one object with GameLauncher, as the scene Frontend does.</summary>
        public void Start(string scene = "Frontend")
        {
            Host.LoadScene(scene);
            new GameObject("GameLauncher").AddComponent<GameLauncher>();
            Step();
        }

        public void Raise(string name, string parameter = null)
        {
            Events.instance.Raise(parameter == null ? new GameEvent(name) : new GameEvent(name, parameter));
        }

        public void Step(int frames = 1, float delta = 1f / 30)
        {
            for (int i = 0; i < frames; i++)
                Host.Step(delta);
        }

        /// <summary>Steps frames (letting the server answer) until the condition holds; false after 10 s.</summary>
        public bool StepUntil(Func<bool> condition, float delta = 1f / 30)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Host.Step(delta);
                Thread.Sleep(2);
            }
            return true;
        }

        public bool WasRaised(string name) { return Raised.Any(e => e.EventName == name); }

        public void Dispose()
        {
            Host.Reset();
            Server.Stop();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
