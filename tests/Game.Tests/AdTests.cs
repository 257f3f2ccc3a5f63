/*
 * Tests ad boards in the Game scene. GameWithBoard starts the world, selects a competition,
 * fixture and team, and adds an AdObject whose inventory id is also its name. Each test then steps
 * until the world's server has stored an assignment request or view report. It checks the tags
 * sent, the texture applied and the media cache kept after quit, and that only a long enough view
 * is reported.
 */
using System.IO;
using System.Linq;
using System.Threading;
using BelbeTia.Utils;
using CalteTro;
using LorvoLor;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AdTests
    {
        /// <summary>Enters the Game scene for worldcup-1, team A, with an ad object out of view.</summary>
        static AdObject GameWithBoard(GameWorld world, string inventory = "billboard")
        {
            world.Start();
            // Competitions must be loaded before one is selected, so this waits for
            // RefreshCompetitions.
            Assert.True(world.StepUntil(() => world.WasRaised("RefreshCompetitions")));
            TorriTroManagerUnity.Instance.SelectedCompetition = "worldcup";
            new GameObject().AddComponent<FixtureInfo>().FixtureId = "worldcup-1";
            // These selections become the tags later expected in requests: competition_worldcup,
            // fixture_worldcup-1 and team_teamA.
            Object.FindObjectOfType<FixtureInfo>().SelectTeam("teamA");
            world.Step();
            var board = new GameObject(inventory).AddComponent<MeshRenderer>().gameObject.AddComponent<AdObject>();
            board.inventoryId = inventory;
            board.transform.position = new Vector3(0, 0, -10);
            return board;
        }

        [Fact]
        public void GameSceneAdShowsTheMediaAssignedForItsInventoryAndTags()
        {
            using (var world = new GameWorld())
            {
                AdObject board = GameWithBoard(world);
                Assert.True(world.StepUntil(() => board.AssignmentId != null));
                JSONNode request = world.Server.Records("assignments").Single();
                Assert.Equal(new[] { "billboard", AccountManagerUnity.Instance.AccountId, "competition_worldcup", "fixture_worldcup-1", "team_teamA" },
                    new[] { request["inventoryId"].Value, request["userId"].Value }.Concat(request["tags"].Children.Select(t => t.Value)));
                Assert.Equal(8, board.GetComponent<Renderer>().material.mainTexture.width);
                // After quit and one step, a RegistryManager opened on the adCache folder finds
                // cached media under "billboard-1".
                Application.Quit();
                world.Step();
                Assert.NotNull(new RegistryManager(null, null, null, Path.Combine(world.Folder, "adCache")).GetLocalProperty("adMediaCache", "billboard-1"));
                Assert.Empty(Host.Errors);
            }
        }

        [Fact]
        public void InventoryWithoutMediaKeepsItsLookAndASceneLoadForgetsTheAds()
        {
            using (var world = new GameWorld())
            {
                AdObject board = GameWithBoard(world, "sky");
                // The "sky" inventory is requested, but no assignment is stored, no assignment id
                // is set and the material gets no texture.
                Assert.True(world.StepUntil(() => world.Server.Requests.Contains("POST /assignments")));
                world.Step(5);
                Assert.Empty(world.Server.Records("assignments"));
                Assert.Null(board.AssignmentId);
                Assert.Null(board.GetComponent<Renderer>().material.mainTexture);
                // The board survives the load; after PollAdServer, the 300 ms sleep gives any new
                // request time to appear before the test counts exactly one POST.
                Object.DontDestroyOnLoad(board.gameObject);
                Application.LoadLevel("ContestSelect");
                world.Step(2);
                world.Raise("PollAdServer");
                Thread.Sleep(300);
                Assert.Single(world.Server.Requests, "POST /assignments");
                Assert.Empty(Host.Errors);
            }
        }

        /// <summary>Shows the ad for the frames, then takes it off screen.</summary>
        static void View(GameWorld world, AdObject board, int frames, float delta)
        {
            // One frame back at z = -10 ends the view, which is what lets its exposure be sent.
            board.transform.position = new Vector3(0, 0, 10);
            world.Step(frames, delta);
            board.transform.position = new Vector3(0, 0, -10);
            world.Step(1, delta);
        }

        [Fact]
        public void AdOnThenOffScreenSendsItsExposureUnlessTheViewWasShort()
        {
            using (var world = new GameWorld())
            {
                AdObject board = GameWithBoard(world);
                Assert.True(world.StepUntil(() => board.AssignmentId != null));
                // The first view lasts 2 × 0.25 = 0.5 s and is not reported; the second lasts 4 ×
                // 0.5 = 2 s, the T in the single report.
                View(world, board, 2, 0.25f);
                View(world, board, 4, 0.5f);
                Assert.True(world.StepUntil(() => world.Server.Records("inventoryviews").Count == 1));
                JSONNode sent = world.Server.Records("inventoryviews")[0], view = sent["inventoryViews"][0];
                Assert.Equal(new[] { "rugbykick", AccountManagerUnity.Instance.AccountId, AccountManagerUnity.Instance.DeviceId, "billboard", "assignment-1", "competition_worldcup", "fixture_worldcup-1", "team_teamA" },
                    new[] { sent["appId"].Value, sent["accountId"].Value, sent["deviceId"].Value, view["inventoryId"].Value, view["assignmentId"].Value }.Concat(view["viewabilityComponents"]["extra"].Children.Select(t => t.Value)));
                Assert.Equal(2f, view["viewabilityComponents"]["T"].AsFloat);
            }
        }
    }
}
