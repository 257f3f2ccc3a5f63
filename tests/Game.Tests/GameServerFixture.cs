using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Game.Tests
{
    /// <summary>Each test gets the game-server stand-in on a free loopback port and an empty folder.</summary>
    public abstract class GameServerFixture : IDisposable
    {
        protected const string AppId = "rugbykick";
        protected readonly GameServer.Server Server = GameServer.Server.Start(0);
        protected readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gs-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Server.Stop();
            Directory.Delete(Folder, true);
        }

        /// <summary>Polls a Process* method until it gives something (10 s at most).</summary>
        protected static T Poll<T>(Func<T> process) where T : ICollection
        {
            T result = default(T);
            WaitFor(() => (result = process()).Count > 0);
            return result;
        }

        protected static void WaitFor(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                if (clock.ElapsedMilliseconds > 10000)
                    throw new TimeoutException();
                Thread.Sleep(20);
            }
        }
    }
}
