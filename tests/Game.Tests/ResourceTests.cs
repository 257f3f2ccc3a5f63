/*
 * Exercises ResourceManagerUnity through the events it raises and the requests the server logs.
 * The start-up lookup downloads and unpacks assets and reports each stage, and later scene changes
 * load the chosen competition's asset. A ready version is reused by a later session until its
 * cache folder is deleted. A changed or failed download raises AssetCorrupted once, and loads fall
 * back to built-in resources. The progress dialogue follows those events only when a local setting
 * is on. StepUntil is used wherever work finishes on other threads.
 */
using System.IO;
using System.Linq;
using System.Threading;
using CalteTro;
using LorvoLor;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ResourceTests
    {
        /// <summary>
        /// Counts raised events by name whatever their parameter; used where two assets each raise
        /// AssetReady.
        /// </summary>
        static int Count(GameWorld world, string name) { return world.Raised.Count(e => e.EventName == name); }

        [Fact]
        public void NewAssetsAreDownloadedUnpackedAndLoaded()
        {
            using (var world = new GameWorld())
            {
                world.Start();
                // Start-up makes two assets ready and refreshes the competitions.
                Assert.True(world.StepUntil(() => Count(world, "AssetReady") == 2 && world.WasRaised("RefreshCompetitions")));
                // The parameter holds two names, then a done count and a total: the download
                // reports 0 and 100 of 100, then unpacking reports each of its four entries.
                Assert.Equal(new[] { "DownloadStarted Rugby Kick,Flags,0,100", "DownloadCompleted Rugby Kick,Flags,100,100", "UnpackStarted Rugby Kick,Flags,0,4",
                    "UnpackProgress Rugby Kick,Flags,1,4", "UnpackProgress Rugby Kick,Flags,2,4", "UnpackProgress Rugby Kick,Flags,3,4", "UnpackCompleted Rugby Kick,Flags,4,4" },
                    world.Raised.Where(e => e.EventParameter.Contains(",Flags,")).Select(e => e.EventName + " " + e.EventParameter));
                // For the flags bundle the events come in this order: ready, then changed, then
                // update.
                Assert.Equal(new[] { "AssetReady", "DynamicResourceChanged", "DynamicResourceUpdate" }, world.Raised.Where(e => e.EventParameter == "flags_rugbykick").Select(e => e.EventName));

                // The chosen competition's asset is looked up at the scene change after its session.
                TorriTroManagerUnity.Instance.SelectedCompetition = "worldcup";
                // Selecting teamA in fixture worldcup-1 decides which flag and jersey are shown.
                new GameObject().AddComponent<FixtureInfo>().FixtureId = "worldcup-1";
                Object.FindObjectOfType<FixtureInfo>().SelectTeam("teamA");
                world.Step();
                // The flag and player mesh are created after the selection; the next frame fills
                // them with a flag four pixels wide and the built-in jersey_a on the third
                // material.
                var flag = new GameObject("SelectedTeamFlag").AddComponent<Image>();
                var player = new GameObject("PlayerMesh").AddComponent<MeshRenderer>();
                player.materials = new[] { new Material(), new Material(), new Material(), new Material() };
                world.Step();
                Assert.Equal(4, flag.sprite.texture.width);
                Assert.Same(Resources.Load<Texture2D>("Jerseys/jersey_a"), player.materials[2].mainTexture);

                // The scene change starts the worldcup lookup; once changed is raised, its title
                // sprite loads at eight pixels wide.
                Application.LoadLevel("ContestSelect");
                Assert.True(world.StepUntil(() => world.Raised.Any(e => e.EventName == "DynamicResourceChanged" && e.EventParameter == "worldcup")));
                Assert.Equal(8, ResourceManagerUnity.Instance.Load<Sprite>("worldcup", "Competition", "title", "title").texture.width);
                Assert.Empty(Host.Errors);
            }
        }

        [Fact]
        public void ReadyVersionIsNotDownloadedAgainUntilItsFilesAreGone()
        {
            using (var world = new GameWorld())
            {
                world.Start();
                Assert.True(world.StepUntil(() => Count(world, "AssetReady") == 2));
                Application.Quit();
                world.Step();
                using (var again = new GameWorld())
                {
                    // Pointing every folder of the second world at the first world's folder makes
                    // it see the first session's cache.
                    Host.SetFolders(world.Folder, world.Folder, world.Folder, world.Folder);
                    again.Start();
                    Assert.True(again.StepUntil(() => Count(again, "AssetReady") == 2));
                    // No DownloadStarted means the cached version was reused.
                    Assert.False(again.WasRaised("DownloadStarted"));
                    // Deleting the cached bundle folder and checking again makes exactly one zip
                    // request for version 1 of the bundle.
                    Directory.Delete(Path.Combine(world.Folder, "resourceCache", "flags_rugbykick"), true);
                    ResourceManagerUnity.Instance.CheckForUpdates("flags_rugbykick");
                    Assert.True(again.StepUntil(() => again.WasRaised("DynamicResourceChanged")));
                    Assert.Equal(new[] { "GET /flags_rugbykick/1/assets.zip" }, again.Server.Requests.Where(r => r.EndsWith(".zip")));
                }
            }
        }

        [Fact]
        public void CorruptedDownloadRaisesAssetCorruptedAndLoadKeepsTheDefault()
        {
            using (var world = new GameWorld())
            {
                // A private copy of the data files lets the zip change without touching
                // world.Server's data.
                string data = Directory.CreateDirectory(Path.Combine(world.Folder, "data")).FullName;
                foreach (string file in new[] { "seed.json", "assets.zip" })
                    File.Copy(Path.Combine(world.Server.DataFolder, file), Path.Combine(data, file));
                var server = GameServer.Server.Start(0, data);
                try
                {
                    // Redirects ResourceManagerUnity to the second server.
                    Host.AddSerializedLine("LorvoLor.ResourceManagerUnity.ServerURL=" + server.Url);
                    ResourceManagerUnity.Instance.CheckForUpdates("worldcup");
                    // No frame runs until the lookup has its hash; then the file changes under it.
                    Assert.True(SpinWait.SpinUntil(() => server.Requests.Count == 1, 5000));
                    // Replacing the zip with these bytes makes the download differ from what the
                    // lookup described.
                    File.WriteAllBytes(Path.Combine(data, "assets.zip"), new byte[] { 80, 75, 5, 6 });
                    Assert.True(world.StepUntil(() => world.WasRaised("AssetCorrupted")));
                    // Only one event in these families is raised, and it is for worldcup: there is
                    // no ready or changed event.
                    Assert.Equal(new[] { "worldcup" }, world.Raised.Where(e => e.EventName.StartsWith("Asset") || e.EventName.StartsWith("Dynamic")).Select(e => e.EventParameter));
                    // Load falls back to the built-in Competition/title sprite.
                    Assert.Same(Resources.Load<Sprite>("Competition/title"), ResourceManagerUnity.Instance.Load<Sprite>("worldcup", "Competition", "title", "title"));
                }
                finally
                {
                    server.Stop();
                }
            }
        }

        [Fact]
        public void ProgressDialogueShowsTheEventsProgressOnlyWhenTheSettingIsOn()
        {
            // An unreachable resource server: the lookups fail quietly and raise nothing.
            using (var world = new GameWorld("LorvoLor.ResourceManagerUnity.ServerURL=http://127.0.0.1:1"))
            {
                world.Start();
                // With the setting off, DownloadStarted opens no dialogue.
                world.Raise("DownloadStarted", "Rugby Kick,Flags,0,100");
                world.Step(2);
                Assert.Null(GameObject.Find("ProgressBarDialog"));
                // With UseProgressBar set and the Practice event raised, the next DownloadStarted
                // opens the dialogue.
                RegistryManagerUnity.Instance.SetLocalProperty("GameScene", "UseProgressBar", "True");
                world.Raise("Practice");
                world.Step(2);
                world.Raise("DownloadStarted", "Rugby Kick,Flags,0,100");
                world.Step(2);
                var bar = GameObject.Find("ProgressBarDialog").GetComponentInChildren<ProgressBar>();
                world.Raise("DownloadProgress", "Rugby Kick,Flags,25,100");
                world.Step();
                // A progress of 25 of 100 shows as "25%" and a bar 25 wide.
                Assert.Equal(new object[] { "Downloading package:\n> Flags", "25%", 25f }, new object[] { bar.Message.text, bar.Progress.text, bar.Bar.GetComponent<RectTransform>().sizeDelta.x });
                world.Raise("UnpackProgress", "Rugby Kick,Flags,3,4");
                world.Step();
                // Unpack progress shows as a count, here 3/4, instead of a percentage.
                Assert.Equal(new[] { "Importing asset:\n> Flags", "3/4" }, new[] { bar.Message.text, bar.Progress.text });
                world.Raise("UnpackProgress", "Rugby Kick,Flags,4,4");
                world.Step();
                world.Raise("UnpackCompleted", "Rugby Kick,Flags,4,4");
                world.Step();
                Assert.Equal("Package ready.", bar.Message.text);
                world.Raise("AssetReady", "flags_rugbykick");
                world.Step();
                // AssetReady closes the dialogue.
                Assert.Null(GameObject.Find("ProgressBarDialog"));
                // After 300 ms and one more frame, the only asset or resource event is the
                // AssetReady the test raised itself; the lookups on the unreachable server raised
                // nothing.
                Thread.Sleep(300);
                world.Step();
                Assert.Equal(new[] { "flags_rugbykick" }, world.Raised.Where(e => e.EventName.StartsWith("Asset") || e.EventName.StartsWith("Dynamic")).Select(e => e.EventParameter));
                Assert.Empty(Host.Errors);
            }
        }

        [Fact]
        public void FailedDownloadRaisesAssetCorruptedOnce()
        {
            using (var world = new GameWorld())
            {
                string data = Directory.CreateDirectory(Path.Combine(world.Folder, "data")).FullName;
                foreach (string file in new[] { "seed.json", "assets.zip" })
                    File.Copy(Path.Combine(world.Server.DataFolder, file), Path.Combine(data, file));
                var server = GameServer.Server.Start(0, data);
                try
                {
                    Host.AddSerializedLine("LorvoLor.ResourceManagerUnity.ServerURL=" + server.Url);
                    ResourceManagerUnity.Instance.CheckForUpdates("worldcup");
                    // After the lookup the server stops: the download finds no server.
                    Assert.True(SpinWait.SpinUntil(() => server.Requests.Count == 1, 5000));
                    // Stopping the server after the lookup makes the download find no server.
                    server.Stop();
                    Assert.True(world.StepUntil(() => world.WasRaised("AssetCorrupted")));
                    // Ten more frames confirm that AssetCorrupted is not raised again and no other
                    // Asset event follows.
                    world.Step(10);
                    Assert.Equal(new[] { "AssetCorrupted worldcup" }, world.Raised.Where(e => e.EventName.StartsWith("Asset")).Select(e => e.EventName + " " + e.EventParameter));
                }
                finally
                {
                    server.Stop();
                }
            }
        }
    }
}
