/*
 * Drives the Game scene through GameWorld to check the shop's in-game power-ups and its real-life
 * offers. Game builds a world from the HUD, ball and points prefab descriptions plus any extra
 * lines, starts the Game scene, spawns the HUD icons and can log a user in. The other helpers
 * spawn shop dialogues under the Canvas and read their cards or offers. Tests raise named events,
 * step frames, and then assert on raised events, coins, sprites and icon state, ending with no
 * host errors. Singletons such as AccountManagerUnity.Instance carry login and coins across helper
 * calls within one test.
 */
using System.Linq;
using CalteTro;
using LorvoLor;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ShopTests
    {
        // The HUD's power-up icons, as the Game scene holds them.
        const string Hud = "prefab Prefabs/ActivePurchases: tag=ActivePurchases; components=ActivePurchases; children=doubleScoreImage:Animation,extraBallImage:Animation,perfectZoneImage:Animation,perfectPositionImage:Animation";

        /// <summary>
        /// Ball prefab with mesh, trail, pitch and tee parts; the extra-ball test spawns it to see
        /// where PerfectPositionPurchase moves it.
        /// </summary>
        const string BallPrefab = "prefab Prefabs/Ball: components=Ball; children=BallPosition/BallMesh:MeshRenderer,BallTrail:TrailRenderer,Pitch:MeshRenderer,TeeStand:MeshRenderer";

        /// <summary>
        /// Points prefab whose Score and Panel sprite renderers the goal tests read to see which
        /// score sprites a goal produced.
        /// </summary>
        const string PointsPrefab = "prefab Prefabs/Points: components=Points+MeshRenderer; children=Score:SpriteRenderer+Animation,Accumulator:SpriteRenderer+Animation,Panel:SpriteRenderer+Animation,Burst:SpriteRenderer+Animation";

        /// <summary>
        /// A null user leaves the player logged out and skips Login; extra lines are appended after
        /// the three prefab descriptions.
        /// </summary>
        static GameWorld Game(string user = null, params string[] lines)
        {
            // FBHost gets the user before Start, so even a null user is set here.
            FBHost.SetUser(user, user, user);
            var world = new GameWorld(new[] { Hud, BallPrefab, PointsPrefab }.Concat(lines).ToArray());
            world.Start("Game");
            Spawn("Prefabs/ActivePurchases");
            // Two frames after spawning the HUD pass before the caller acts.
            world.Step(2);
            if (user != null)
                Login(world, user);
            return world;
        }

        /// <summary>
        /// Asserts the login took before adding coins; with the default 0, AddCoins is still raised
        /// with "0".
        /// </summary>
        static void Login(GameWorld world, string user, int coins = 0)
        {
            FBHost.SetUser(user, user, user);
            world.Raise("Login", FacebookProvider.ProviderName);
            Assert.True(AccountManagerUnity.Instance.IsLoggedIn);
            world.Raise("AddCoins", coins.ToString());
        }

        static GameObject Spawn(string prefab)
        {
            var go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>(prefab));
            // worldPositionStays false keeps the prefab's local transform values under the Canvas.
            go.transform.SetParent(GameObject.FindWithTag("Canvas").transform, false);
            return go;
        }

        static ShopList OpenShop(GameWorld world)
        {
            // Each call spawns a new dialogue, so repeated Cards calls read cards rebuilt from the
            // current coins and purchase state.
            var shop = Spawn("Prefabs/ShopDialogue").GetComponent<ShopList>();
            world.Step(2);
            return shop;
        }

        static ShopInfo[] Cards(GameWorld world)
        {
            // Cards come back in hierarchy order, indexed by the tests as 0 double score, 1 extra
            // ball and 2 perfect zone.
            return OpenShop(world).content.GetComponentsInChildren<ShopInfo>();
        }

        static OfferInfo[] Offers(GameWorld world, out ShopList shop)
        {
            world.Raise("UpdateCompetitionData");
            // Answers wait while the scene's first burst of server calls is served.
            Assert.True(world.StepUntil(() => TorriTroManagerUnity.Instance.Competitions.ContainsKey("worldcup")) || world.StepUntil(() => TorriTroManagerUnity.Instance.Competitions.ContainsKey("worldcup")));
            // The competition is selected before the shop opens so that its offers fill the
            // real-life tab, where exactly two OfferInfo entries are awaited.
            TorriTroManagerUnity.Instance.SelectedCompetition = "worldcup";
            shop = OpenShop(world);
            shop.OnRealLifeTabClicked();
            // A local copy, because a lambda cannot capture an out parameter.
            ShopList list = shop;
            Assert.True(world.StepUntil(() => list.content.GetComponentsInChildren<OfferInfo>().Length == 2));
            return list.content.GetComponentsInChildren<OfferInfo>();
        }

        /// <summary>
        /// Raises SessionSetupBegin then TrackEnd with IdleCamView; the goal and ball tests call it
        /// before using power-ups.
        /// </summary>
        static void Session(GameWorld world)
        {
            world.Raise("SessionSetupBegin");
            world.Raise("TrackEnd", "IdleCamView");
        }

        static int Count(GameWorld world, string name) { return world.Raised.Count(e => e.EventName == name); }

        static ActivePurchases Icons() { return GameObject.FindWithTag("ActivePurchases").GetComponent<ActivePurchases>(); }

        [Fact]
        public void InGameTabOffersThreeTrialsThatActivateWithoutCoinsUntilTheShotEnds()
        {
            using (var world = Game())
            {
                ShopInfo[] cards = Cards(world);
                // Before any trial, every card offers Try at a cost of 10 and hides Buy.
                Assert.Equal(new[] { "SCORE X2", "EXTRA BALL X3", "PERFECT ZONE" }, cards.Select(c => c.titleText.text));
                Assert.All(cards, c => Assert.True(c.tryButton.activeSelf && !c.buyButton.activeSelf && c.costText.text == "10"
                    && c.descriptionText.text.Length > 0 && c.itemImage.sprite != null));

                // The trial opens no dialog even though the player is logged out with no coins.
                cards[0].applyPurchase();
                world.Step();
                Assert.Null(GameObject.FindWithTag("Dialog"));
                Cards(world)[1].applyPurchase();
                Assert.True(world.WasRaised("DoubleScorePurchase") && world.WasRaised("ExtraBallPurchase"));
                // No SubstractCoins means both trials were free.
                Assert.False(world.WasRaised("SubstractCoins"));
                Assert.True(Icons().doubleScoreImage.activeSelf && Icons().isPurchaseActive(ShopList.TPurchase.DOUBLE_SCORE));

                // ShotResultEnd plus 40 frames ends double score and hides its icon, while the
                // extra-ball icon stays visible after this one shot end.
                world.Raise("ShotResultEnd");
                world.Step(40);
                Assert.False(Icons().doubleScoreImage.activeSelf || Icons().isPurchaseActive(ShopList.TPurchase.DOUBLE_SCORE));
                Assert.True(Icons().extraBallImage.activeSelf);
                Assert.Empty(Host.Errors);
            }
        }

        [Fact]
        public void AfterItsTrialAPowerUpIsBoughtOnlyLoggedInWithEnoughCoinsAndWhenNotActive()
        {
            using (var world = Game())
            {
                Cards(world)[0].applyPurchase();
                world.Raise("ShotResultEnd");
                world.Step(40);
                ShopInfo card = Cards(world)[0];
                // Once its trial is used, the card swaps Try for Buy.
                Assert.True(card.buyButton.activeSelf && !card.tryButton.activeSelf);
                Assert.Same(card.notActiveButton, card.buyButton.GetComponent<Image>().sprite);
                // Pressing Buy logged out raises nothing; then with 9 coins, one below the cost of
                // 10, the button keeps the not-active sprite and pressing it still raises nothing,
                // so the count stays at 1 from the trial.
                card.applyPurchase();
                Login(world, "ann", 9);
                card = Cards(world)[0];
                Assert.Same(card.notActiveButton, card.buyButton.GetComponent<Image>().sprite);
                card.applyPurchase();
                Assert.Equal(1, Count(world, "DoubleScorePurchase"));

                world.Raise("AddCoins", "1");
                // Extra ball still has its trial, so using it leaves the 10 coins untouched.
                Cards(world)[1].applyPurchase();
                Assert.Equal(10, AccountManagerUnity.Instance.Coins);
                card = Cards(world)[0];
                Assert.Same(card.activeButton, card.buyButton.GetComponent<Image>().sprite);
                // With 10 coins the purchase goes through: count 2, coins 0, and exactly one
                // SubstractCoins carrying 10.
                card.applyPurchase();
                Assert.Equal(new[] { 2, 0 }, new[] { Count(world, "DoubleScorePurchase"), AccountManagerUnity.Instance.Coins });
                Assert.Equal("10", world.Raised.Single(e => e.EventName == "SubstractCoins").EventParameter);

                // Coins are refilled while double score is still active, so the button shows
                // not-active and the purchase is refused, keeping 10 coins.
                world.Raise("AddCoins", "10");
                card = Cards(world)[0];
                Assert.Same(card.notActiveButton, card.buyButton.GetComponent<Image>().sprite);
                card.applyPurchase();
                Assert.Equal(new[] { 2, 10 }, new[] { Count(world, "DoubleScorePurchase"), AccountManagerUnity.Instance.Coins });
                Assert.Empty(Host.Errors);
            }
        }

        [Fact]
        public void DoubleScoreAndPerfectZoneScoreTheNextGoal()
        {
            using (var world = Game())
            {
                Points points = Spawn("Prefabs/Points").GetComponent<Points>();
                Session(world);
                Cards(world)[0].applyPurchase();
                // Under double score this goal adds 1000 and shows the 1000 sprite; AddScore later
                // reads 1000, 3000, 100 for the three goals.
                world.Raise("Goal", "high_scoreX1;1;0 0 0");
                Assert.Same(Resources.Load<Sprite>("Sprites/1000_Score"), points.Score.GetComponent<SpriteRenderer>().sprite);
                // BallStopped ends the shot, so double score no longer applies to later goals.
                world.Raise("BallStopped");
                Cards(world)[2].applyPurchase();
                // Perfect zone turns this low-score X3 goal into the high-score panel with the
                // 1000 sprite, adding 3000.
                world.Raise("Goal", "low_scoreX3;1;0 0 0");
                Assert.Same(Resources.Load<Sprite>("Sprites/HighScorePanel"), points.Panel.GetComponent<SpriteRenderer>().sprite);
                Assert.Same(Resources.Load<Sprite>("Sprites/1000_Score"), points.Score.GetComponent<SpriteRenderer>().sprite);
                world.Raise("BallStopped");
                // With no power-up left, this goal adds 100 and shows the 100 sprite.
                world.Raise("Goal", "low_scoreX1;1;0 0 0");
                Assert.Equal(new[] { "1000", "3000", "100" }, world.Raised.Where(e => e.EventName == "AddScore").Select(e => e.EventParameter));
                Assert.Same(Resources.Load<Sprite>("Sprites/100_Score"), points.Score.GetComponent<SpriteRenderer>().sprite);
                Assert.Empty(Host.Errors);
            }
        }

        [Fact]
        public void ExtraBallSavesThreeBallsAndPerfectPositionPutsTheBallOnTheMarker()
        {
            using (var world = Game())
            {
                // A PerfectPosition-tagged marker at z -22 for the purchase to move the ball onto.
                var marker = new GameObject("PerfectPosition") { tag = "PerfectPosition" };
                marker.AddComponent<SpriteRenderer>();
                marker.AddComponent<Animation>();
                marker.transform.position = new Vector3(0, 0, -22);
                Ball ball = Spawn("Prefabs/Ball").GetComponent<Ball>();
                world.Step();
                Session(world);
                Cards(world)[1].applyPurchase();
                // The extra ball absorbs each of the three stops: no RemoveBall, and ExtraBallOver
                // is raised once after the third.
                for (int shot = 1; shot <= 3; shot++)
                {
                    Assert.False(world.WasRaised("ExtraBallOver"));
                    world.Raise("BallStopped");
                }
                Assert.Equal(new[] { 0, 1 }, new[] { Count(world, "RemoveBall"), Count(world, "ExtraBallOver") });
                // After the icon hides, a fourth stop removes a ball.
                world.Step(40);
                Assert.False(Icons().extraBallImage.activeSelf);
                world.Raise("BallStopped");
                Assert.Equal(1, Count(world, "RemoveBall"));

                world.Raise("PerfectPositionPurchase");
                // The ball takes the marker's x and z.
                Assert.Equal(new[] { 0f, -22f }, new[] { ball.transform.position.x, ball.transform.position.z });
                Assert.Empty(Host.Errors);
            }
        }

        [Fact]
        public void RealLifeTabShowsTheOnlineOffersAndBuysWithCoins()
        {
            // With 400 coins the 500 jersey shows no buy button but the 300 ball does, and buying
            // it leaves 100 and closes the dialogue.
            using (var world = Game("ann"))
            {
                world.Raise("AddCoins", "400");
                ShopList shop;
                OfferInfo[] offers = Offers(world, out shop);
                Assert.Equal(new[] { "Team jersey", "500", "Signed ball", "300" }, offers.SelectMany(o => new[] { o.titleText.text, o.priceText.text }));
                Assert.Equal("A ball signed by the team.", offers[1].descriptionText.text);
                Assert.Equal(new[] { false, true }, offers.Select(o => o.buyButton.activeSelf));
                Assert.Equal("YOUR BALANCE: 400", shop.coinsText.text);

                offers[1].Purchase();
                Assert.Equal(100, AccountManagerUnity.Instance.Coins);
                Assert.True(world.WasRaised("CloseDialogue"));
                Assert.Empty(Host.Errors);
            }
        }

        [Fact]
        public void LoggedOutOffersHaveNoBuyButtonAndTakeNoCoins()
        {
            using (var world = Game())
            {
                ShopList shop;
                OfferInfo[] offers = Offers(world, out shop);
                // Logged out, no offer is buyable; Purchase and Dismiss each raise CloseDialogue,
                // and neither subtracts coins.
                Assert.All(offers, o => Assert.False(o.buyButton.activeSelf));
                Assert.Equal("YOUR BALANCE: 0", shop.coinsText.text);
                offers[1].Purchase();
                offers[0].Dismiss();
                Assert.Equal(new[] { 0, 2 }, new[] { Count(world, "SubstractCoins"), Count(world, "CloseDialogue") });
                Assert.Empty(Host.Errors);
            }
        }

        [Fact]
        public void WithoutAShopAnswerTheRealLifeTabShowsOnlyTheBalance()
        {
            // The extra line overrides the manager's server URL, and the test expects the
            // real-life tab to show only the balance.
            using (var world = Game("ann", "LorvoLor.TorriTroManagerUnity.ServerURL=http://127.0.0.1:1"))
            {
                world.Raise("AddCoins", "40");
                var shop = OpenShop(world);
                shop.OnRealLifeTabClicked();
                Assert.True(world.StepUntil(() => shop.coinsText.text.Length > 0));
                Assert.Equal("YOUR BALANCE: 40", shop.coinsText.text);
                // Skip(1) drops content's own transform, which GetComponentsInChildren includes,
                // so this asserts that no offers were added.
                Assert.Empty(shop.content.GetComponentsInChildren<Transform>().Skip(1));
            }
        }

        [Fact]
        public void PowerUpsLastOneShotEvenWhenItMisses()
        {
            using (var world = Game())
            {
                Session(world);
                // Both power-ups are bought, but BallStopped ends them before the goal, which adds
                // a plain 100.
                Cards(world)[0].applyPurchase();
                Cards(world)[2].applyPurchase();
                world.Raise("BallStopped");
                world.Raise("Goal", "low_scoreX1;1;0 0 0");
                Assert.Equal("100", world.Raised.Single(e => e.EventName == "AddScore").EventParameter);
                Assert.Empty(Host.Errors);
            }
        }
    }
}
