/*
 * Checks the JSON model types in Results. toJSON followed by parseJSON restores every field of a
 * competition and its fixtures. The array-backed Competitions and Shop replace their content on
 * each parse. An unknown activity type falls back to dismissed, and news items of unknown types
 * are skipped. Bad dates take defaults relative to now, and text that does not parse leaves an
 * object unchanged.
 */
using System;
using GalmeVan.Server.Results;
using SimpleJSON;
using Xunit;

namespace Game.Tests
{
    public class ResultJsonTests
    {
        /// <summary>
        /// A fixed instant shared by the tests; the news test's createdWhen string spells this same
        /// instant.
        /// </summary>
        static readonly DateTime T = new DateTime(2024, 3, 1, 18, 30, 0);

        [Fact]
        public void CompetitionWithFixturesRoundTrips()
        {
            var c = new Competition { competitionId = "c1", name = "Cup", description = "d", status = "live", startDate = T, endDate = T.AddDays(9), currentServerDateTime = T.AddHours(1) };
            c.fixtures.Add(new Fixture { fixtureId = "f1", competitionId = "c1", startDate = T, endDate = T.AddHours(2), teamAId = "a", teamBId = "b", teamAName = "Reds", teamBName = "Blues", teamAScore = 12, teamBScore = 3, notification = "n", status = "end", deviceId = "d1" });
            // A fixture with only its id set must come back second, so order and defaults survive.
            c.fixtures.Add(new Fixture { fixtureId = "f2" });
            var back = new Competition();
            back.parseJSON(c.toJSON());
            Assert.Equal(new object[] { "c1", "Cup", "d", "live", T, T.AddDays(9), T.AddHours(1) },
                new object[] { back.competitionId, back.name, back.description, back.status, back.startDate, back.endDate, back.currentServerDateTime });
            Assert.Equal(2, back.fixtures.Count);
            var f = back.fixtures[0];
            // Scores come back as long, so they are compared with 12L and 3L; a boxed int would
            // not be equal.
            Assert.Equal(new object[] { "f1", "c1", T, T.AddHours(2), "a", "b", "Reds", "Blues", 12L, 3L, "n", "end", "d1" },
                new object[] { f.fixtureId, f.competitionId, f.startDate, f.endDate, f.teamAId, f.teamBId, f.teamAName, f.teamBName, f.teamAScore, f.teamBScore, f.notification, f.status, f.deviceId });
            Assert.Equal("f2", back.fixtures[1].fixtureId);
        }

        // Competitions and Shop read the server's bare array and write the same form.
        [Fact]
        public void CompetitionsAndShopParseTheServersArrays()
        {
            var cs = new Competitions();
            string json = "[" + new Competition { competitionId = "c1" }.toJSON() + "," + new Competition { competitionId = "c2" }.toJSON() + "]";
            cs.parseJSON(json);
            // Parsing the same text twice still gives two items, so parse replaces the list
            // instead of appending to it.
            cs.parseJSON(json);
            Assert.Equal(new[] { "c1", "c2" }, cs.ConvertAll(c => c.competitionId));
            // The collection's own output parses back to the same ids.
            cs.parseJSON(cs.toJSON());
            Assert.Equal(new[] { "c1", "c2" }, cs.ConvertAll(c => c.competitionId));

            var shop = new Shop();
            // The constructor takes the key, name and price; the description is set separately.
            shop.parseJSON("[" + new ShopItem("k1", "Ball", 50) { description = "gold" }.toJSON() + "," + new ShopItem("k2", "Tee", 7).toJSON() + "]");
            Assert.Equal(2, shop.Count);
            Assert.Equal(new object[] { "k1", "Ball", "gold", 50 }, new object[] { shop[0].itemKey, shop[0].name, shop[0].description, shop[0].price });
            Assert.Equal(7, shop[1].price);
            shop.parseJSON(shop.toJSON());
            Assert.Equal(new object[] { "k1", "k2" }, shop.ConvertAll(i => (object)i.itemKey));
        }

        [Fact]
        public void ShopActivityRoundTripsAndAnUnknownTypeIsDismissed()
        {
            var a = new ShopActivity();
            a.parseJSON(new ShopActivity("k1", ShopActivity.ShopActivityType.purchased).toJSON());
            Assert.Equal("k1", a.itemKey);
            Assert.Equal(ShopActivity.ShopActivityType.purchased, a.activityType);
            // "sold" is not a member of the enum, so parsing sets the type to dismissed.
            a.parseJSON("{\"shop_item_id\":\"k2\",\"activity_type\":\"sold\"}");
            Assert.Equal(ShopActivity.ShopActivityType.dismissed, a.activityType);
        }

        [Fact]
        public void NewsParsesScoreAndTextItemsAndSkipsOthers()
        {
            var news = new News();
            // The video item is skipped, leaving the score item and the text item in their source
            // order.
            news.parseJSON("{\"createdWhen\":\"2024-03-01 18:30:00\",\"items\":[{\"itemType\":\"score\",\"playerName\":\"Ann\",\"team\":\"Reds\",\"score\":40},"
                + "{\"itemType\":\"video\",\"message\":\"x\"},{\"itemType\":\"text\",\"message\":\"Kick off\"}]}");
            Assert.Equal(T, news.createdWhen);
            Assert.Equal(2, news.Count);
            var s = Assert.IsType<ScoreNewsItem>(news[0]);
            Assert.Equal(new object[] { "Ann", "Reds", 40 }, new object[] { s.playerName, s.team, s.score });
            Assert.Equal("Kick off", Assert.IsType<TextNewsItem>(news[1]).message);
        }

        [Fact]
        public void BadDatesFallBack()
        {
            var c = new Competition();
            c.parseJSON("{\"competitionId\":\"c1\",\"startDate\":\"bad\"}");
            // For a competition a bad start date becomes about a year from now, while its server
            // time, missing from the text, becomes about now.
            Assert.InRange(c.startDate, DateTime.Now.AddYears(1).AddMinutes(-1), DateTime.Now.AddYears(1));
            Assert.InRange(c.currentServerDateTime, DateTime.Now.AddMinutes(-1), DateTime.Now);
            var f = new Fixture();
            f.parseJSON("{\"fixtureId\":\"f1\",\"startDate\":\"bad\"}");
            // Fixture defaults differ: the bad start and the missing end both become about now.
            Assert.InRange(f.startDate, DateTime.Now.AddMinutes(-1), DateTime.Now);
            Assert.InRange(f.endDate, DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        [Fact]
        public void TextThatDoesNotParseLeavesCompetitionAndShopItemAsTheyWere()
        {
            var c = new Competition { competitionId = "c1", startDate = T };
            c.fixtures.Add(new Fixture());
            // The cut-off JSON leaves the id, the start date and the one-entry fixture list
            // untouched.
            c.parseJSON("{\"competitionId\":");
            Assert.Equal(new object[] { "c1", T, 1 }, new object[] { c.competitionId, c.startDate, c.fixtures.Count });
            var i = new ShopItem("k1", "Ball", 50);
            // Text that is not JSON at all leaves the item's key, name and price as the
            // constructor set them.
            i.parseJSON("not json");
            Assert.Equal(new object[] { "k1", "Ball", 50 }, new object[] { i.itemKey, i.name, i.price });
        }
    }
}
