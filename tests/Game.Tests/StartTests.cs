/*
 * Starts a world on its default scene and checks that the four manager singletons exist, that an
 * Audio setting saved beforehand is read as disabled, and that the app's asset lookup reaches the
 * test server.
 */
using BelbeTia.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void FrontendStartsTheGameWithItsManagersAndChecksTheAppsAsset()
        {
            using (var world = new GameWorld())
            {
                // The registry saves into the world's folder before Start, so GameManager loads
                // Audio as False.
                var registry = new RegistryManager(null, null, null, world.Folder);
                registry.SetLocalProperty("Settings", "Audio", "False");
                registry.SaveSession();

                world.Start();

                Assert.NotNull(GameObject.Find("(singleton) GameManager"));
                Assert.NotNull(GameObject.Find("(singleton) AudioManager"));
                Assert.NotNull(GameObject.Find("(singleton) FacebookProvider"));
                Assert.NotNull(GameObject.Find("(singleton) NotificationProvider"));
                Assert.False(GameManager.Instance.IsToggleEnabled("Audio"));
                Assert.True(world.StepUntil(() => world.Server.Requests.Contains("GET /lookup?app_id=rugbykick&asset_id=rugbykick")));
                Assert.Empty(Host.Errors);
            }
        }
    }
}
