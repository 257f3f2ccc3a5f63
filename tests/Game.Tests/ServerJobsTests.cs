/*
 * Integration tests run the account, ad, analytics, competition, resource and file managers
 * against the fixture's server. Each test checks two sides: the results a manager parses, read
 * through Poll over its process method, and what the server logged in Server.Records and
 * Server.Requests. Each test builds fresh managers over the shared Folder and AppId, so whatever
 * one manager saves there is seen by the next manager in the same test. Where a read must follow a
 * write, the test first hands WaitFor a condition on the server's records or request log, so the
 * read is sent only once the server shows the write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using BelbeTia.AccountServer;
using BelbeTia.AdServer;
using BelbeTia.AnalyticsServer;
using GalmeVan.Server;
using GalmeVan.Server.Results;
using SimpleJSON;
using Xunit;
using Model = BelbeTia.AccountServer.AccountServerManager.UserPropertyType;

namespace Game.Tests
{
    public class ServerJobsTests : GameServerFixture
    {
        /// <summary>
        /// Builds a fresh account manager for the "player"/"secret" credentials on device
        /// "device-1", storing under the fixture's Folder.
        /// </summary>
        AccountServerManager Account()
        {
            return new AccountServerManager(Server.Url, "/account", "player", "secret", Folder, "device-1", AppId);
        }

        /// <summary>
        /// AccountId is set to the same device id that Account() uses, and the news test expects
        /// that id back as the player name of a submitted score.
        /// </summary>
        TorriTroManager TorriTro()
        {
            return new TorriTroManager(Server.Url, "/torritro", "player", "secret", AppId) { AccountId = "device-1" };
        }

        [Fact]
        public void CloudPropertyIsReadBackAndFound()
        {
            var account = Account();
            account.SetCloudData(Model.user_properties, "team", "Ireland");
            // The read is sent only once the server holds exactly one properties record, so it
            // cannot reach the server before the write.
            WaitFor(() => Server.Records("properties").Count == 1);
            account.GetCloudData(Model.user_properties, "team");
            Assert.Equal("Ireland", Poll(account.ProcessGetResponses)[0].Value);
            account.SearchData(new[] { "device-1" }, new[] { "team" });
            // The search reply arrives as JSON text in Value, so it is parsed and the first
            // match's value is read from data[0].
            Assert.Equal("Ireland", JSON.Parse(Poll(account.ProcessPostResponses)[0].Value)["data"][0]["value"].Value);
        }

        [Fact]
        public void CoinUpdatesReportBalanceAndChange()
        {
            var account = Account();
            // The change is passed as a raw "coins_change=N" query fragment.
            account.UpdateCoins("coins_change=50");
            var first = Poll(account.ProcessCoinsResponses)[0];
            account.UpdateCoins("coins_change=-20");
            var second = Poll(account.ProcessCoinsResponses)[0];
            // Worked numbers: +50 from 0 reports balance 50 and change 50, then -20 reports
            // balance 30 and change -20, and the manager's own Coins property ends at 30.
            Assert.Equal(new[] { 50, 50, 30, -20, 30 }, new[] { first.Coins, first.CoinsChange, second.Coins, second.CoinsChange, account.Coins });
        }

        [Fact]
        public void PushRegistrationReachesTheServer()
        {
            var account = Account();
            account.RegisterForNotifications("token-1", "sender-1", "C2Dm", "rugby", "news");
            Assert.Equal("token-1", Poll(account.ProcessNotificationResponses)[0].TokenId);
            Assert.Equal("device-1", Server.Records("notification-registry")[0]["device_id"].Value);
        }

        [Fact]
        public void AdMediaIsAssignedDownloadedAndThenServedFromCache()
        {
            byte[] media = File.ReadAllBytes(Path.Combine(Server.DataFolder, "media", "billboard.png"));
            // The ad manager is given empty credentials and an explicit UserId, and it stores
            // media and session under the shared Folder.
            var ads = new AdServerManager(Server.Url, "/ads", "", "", Folder, AppId) { UserId = "device-1" };
            ads.GetAssignment("pitch", new List<string> { "billboard" });
            Assert.Equal("pitch", Poll(ads.processResponses).Single());
            Assert.Equal(media, ads.GetMediaForInventory("pitch"));
            Assert.Equal("assignment-1", ads.GetAssignmentForInventory("pitch"));
            // Saves the assignment and downloaded media to Folder, so the second manager below can
            // serve them without a new download.
            ads.SaveSession();

            // This second manager has no UserId, and its tag list adds "rugby" ahead of
            // "billboard", yet it must still resolve "pitch" to the same media.
            var again = new AdServerManager(Server.Url, "/ads", "", "", Folder, AppId);
            again.GetAssignment("pitch", new List<string> { "rugby", "billboard" });
            Assert.Equal("pitch", Poll(again.processResponses).Single());
            Assert.Equal(media, again.GetMediaForInventory("pitch"));
            // Exactly one request to a "/media/" path across both managers shows that the second
            // manager served the image from the saved cache.
            Assert.Single(Server.Requests, r => r.Contains("/media/"));

            again.GetAssignment("sky", new List<string> { "airship" });
            // Waits for the third "/assignments" request, then sleeps 200 ms so a late reply would
            // have time to arrive before the test checks that no response and no media exist for
            // "sky".
            WaitFor(() => Server.Requests.Count(r => r.Contains("/assignments")) == 3);
            Thread.Sleep(200);
            Assert.Empty(again.processResponses());
            Assert.Null(again.GetMediaForInventory("sky"));
        }

        /// <summary>
        /// Implements the measured-ad interface with plain settable properties, so the test can
        /// switch visibility between exposure ticks.
        /// </summary>
        class Board : IMeasuredAd
        {
            public string InventoryId { get; set; }
            public string AssignmentId { get; set; }
            public float ExposureTime { get; set; }
            public bool IsVisible { get; set; }
            public bool PreviouslyVisible { get; set; }
            public bool ContentUpdated { get; set; }
        }

        [Fact]
        public void AdViewWithItsExposureReachesTheServer()
        {
            var analytics = new AnalyticsServerManager(Server.Url, "/analytics", "", "", AppId) { AccountId = "device-1", DeviceId = "device-1" };
            var board = new Board { InventoryId = "pitch", AssignmentId = "assignment-1", IsVisible = true };
            analytics.RegisterMeasuredAd(board);
            analytics.MeasureAdsExposure(1.5f);
            analytics.MeasureAdsExposure(1.5f);
            board.IsVisible = false;
            // Worked numbers: two visible ticks of 1.5 add up to the expected T of 3, and the
            // third tick comes after IsVisible is false, so the single record sent holds only 3.
            analytics.MeasureAdsExposure(1.5f);
            WaitFor(() => Server.Records("inventoryviews").Count == 1);
            JSONNode view = Server.Records("inventoryviews")[0]["inventoryViews"][0];
            Assert.Equal(new object[] { "pitch", "assignment-1", 3f }, new object[] { view["inventoryId"].Value, view["assignmentId"].Value, view["viewabilityComponents"]["T"].AsFloat });
        }

        [Fact]
        public void SubmittedScoreAddsToTheRunningFixture()
        {
            var torriTro = TorriTro();
            torriTro.RequestGetAllCompetitions();
            Assert.Equal(2, Poll(torriTro.processCompetitionsResponses).Single().fixtures.Count);
            torriTro.RequestGetCompetition("worldcup");
            Competition competition = Poll(torriTro.processCompetitionResponses).Single();
            // The server's own current time has to lie within the competition's start and end
            // dates.
            Assert.InRange(competition.currentServerDateTime, competition.startDate, competition.endDate);

            torriTro.RequestSubmitScore("worldcup-1", "teamA", 7);
            // The fixture is read only after a PUT appears in the request log, so the submitted
            // score is already stored.
            WaitFor(() => Server.Requests.Any(r => r.StartsWith("PUT")));
            torriTro.RequestGetFixture("worldcup-1");
            Fixture fixture = Poll(torriTro.processFixtureResponses).Single();
            // The scores compare as long values, and "teamA" resolves to "Ireland", so the 7 lands
            // on Ireland and France stays at 0.
            Assert.Equal(new object[] { "Ireland", "France", 7L, 0L }, new object[] { fixture.teamAName, fixture.teamBName, fixture.teamAScore, fixture.teamBScore });
            Assert.InRange(DateTime.Now, fixture.startDate, fixture.endDate);
        }

        [Fact]
        public void NewsHoldsTextAndSubmittedScores()
        {
            var torriTro = TorriTro();
            torriTro.RequestSubmitScore("worldcup-1", "teamB", 12);
            WaitFor(() => Server.Requests.Any(r => r.StartsWith("PUT")));
            torriTro.RequestGetNews("worldcup", "worldcup-1");
            News news = Poll(torriTro.processNewsResponses).Single();
            ScoreNewsItem score = news.OfType<ScoreNewsItem>().Single();
            // "teamB" resolves to "France" in the news item, matching the team names in the
            // fixture test.
            Assert.Equal(new object[] { "device-1", "France", 12 }, new object[] { score.playerName, score.team, score.score });
            Assert.NotEmpty(news.OfType<TextNewsItem>().Single().message);
        }

        [Fact]
        public void ShopSearchGivesTheItemsWithTheTags()
        {
            var torriTro = TorriTro();
            torriTro.RequestGetShop(new List<string> { Shop.ID_SHOP_ONLINE });
            Shop shop = Poll(torriTro.processShopResponses).Single();
            // Items come back in server order, so index 1 is "ball" and carries the price 300.
            Assert.Equal(new[] { "jersey", "ball" }, shop.Select(i => i.itemKey));
            Assert.Equal(300, shop[1].price);
        }

        [Fact]
        public void SubmittedShopActivityComesBackParsed()
        {
            var torriTro = TorriTro();
            torriTro.RequestSubmitShopActivity(new ShopActivity("ball", ShopActivity.ShopActivityType.purchased));
            ShopActivity activity = Poll(torriTro.processShopActivitySubmissionResponses).Single();
            Assert.Equal(new object[] { "ball", ShopActivity.ShopActivityType.purchased }, new object[] { activity.itemKey, activity.activityType });
        }

        /// <summary>
        /// Runs one lookup for the "flags_rugbykick" asset and returns the single asset info parsed
        /// from the reply.
        /// </summary>
        ResourceServerManager.AssetInfo LookUpFlags()
        {
            var resources = new ResourceServerManager(Server.Url, "/resources", "", "", Folder);
            resources.Lookup(AppId, "flags_rugbykick");
            return Poll(resources.ProcessResponses).Single();
        }

        /// <summary>
        /// Downloads into a "cache" subfolder of Folder and keeps the latest info from FileUpdated;
        /// it calls Update each time the wait condition is checked until the state is Completed or
        /// Corrupted.
        /// </summary>
        FileServerManager.FileInfo Fetch(ResourceServerManager.AssetInfo asset)
        {
            var files = new FileServerManager(Server.Url, "/files", "", "", Path.Combine(Folder, "cache"));
            FileServerManager.FileInfo last = null;
            files.FileUpdated += info => last = info;
            // Download has to accept the asset before any updates arrive.
            Assert.True(files.Download(asset));
            WaitFor(() =>
            {
                files.Update();
                return last.State == FileServerManager.FileState.Completed || last.State == FileServerManager.FileState.Corrupted;
            });
            return last;
        }

        [Fact]
        public void AssetIsLookedUpDownloadedAndUnpacked()
        {
            byte[] zip = File.ReadAllBytes(Path.Combine(Server.DataFolder, "assets.zip"));
            var asset = LookUpFlags();
            Assert.Equal(new object[] { "Rugby Kick", "Flags", "1", "assets.zip", (long)zip.Length, ResourceServerManager.FileType.Bundle },
                new object[] { asset.AppName, asset.AssetName, asset.Version, asset.FileName, asset.Size, asset.Type });
            // BitConverter gives dash-separated uppercase hex such as "AB-CD", so stripping the
            // dashes yields the 32-character uppercase MD5 form that the lookup is expected to
            // return.
            Assert.Equal(BitConverter.ToString(MD5.Create().ComputeHash(zip)).Replace("-", ""), asset.Hash);

            var file = Fetch(asset);
            Assert.Equal(FileServerManager.FileState.Completed, file.State);
            // The unpacked bundle keeps its folder layout, with Flags and Competition as
            // subfolders of UnpackPath.
            Assert.True(File.Exists(Path.Combine(file.UnpackPath, "Flags", "ireland.png")));
            Assert.True(File.Exists(Path.Combine(file.UnpackPath, "Competition", "logo.png")));
        }

        [Fact]
        public void DownloadWithAnotherHashEndsCorrupted()
        {
            var asset = LookUpFlags();
            // Any hash other than the zip's MD5 has to make the finished download fail its check.
            asset.Hash = "00000000000000000000000000000000";
            var file = Fetch(asset);
            Assert.Equal(FileServerManager.FileState.Corrupted, file.State);
            // A corrupted download leaves no unpack folder behind.
            Assert.False(Directory.Exists(file.UnpackPath));
        }

        [Fact]
        public void PropertyWithTheLettersNullAndATrailingSemicolonIsStoredAndReadBack()
        {
            var account = Account();
            // Uses the single-string form, where key and value are joined by "=" in one argument.
            account.SetCloudData(Model.user_properties, "motto=annulled;");
            WaitFor(() => Server.Records("properties").Count == 1);
            account.GetCloudData(Model.user_properties, "motto");
            // The trailing semicolon does not become part of the value, and the letters "null"
            // inside the word survive both the direct read and the search.
            Assert.Equal("annulled", Poll(account.ProcessGetResponses)[0].Value);
            account.SearchData(new[] { "device-1" }, new[] { "motto" });
            Assert.Equal("annulled", JSON.Parse(Poll(account.ProcessPostResponses)[0].Value)["data"][0]["value"].Value);
        }
    }
}
