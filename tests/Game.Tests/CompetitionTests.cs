/*
 * Tests the competition screens and scoring: ContestSelect cards, TeamSelect fixture pages, the
 * fixture header, the countdown clock and score submission after a session. Helpers start a
 * GameWorld in a scene, add a list with a HorizontalScrollSnap beside it, and step until
 * RefreshCompetitions has been raised. TorriTroManagerUnity.Instance holds the selected
 * competition, fixture, team and predictions that the screens read. Checks run on the built
 * components, PlayerPrefs, the registry and the world's server requests and records. Dispose
 * clears the user that Loaded sets, so it does not reach the next test.
 */
using System.Linq;
using CalteTro;
using GalmeVan.Server.Results;
using LorvoLor;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

namespace Game.Tests
{
	public class CompetitionTests : System.IDisposable
	{
		static TorriTroManagerUnity TorriTro { get { return TorriTroManagerUnity.Instance; } }

		/// <summary>
		/// The errors become the failure message, so a failing check lists them.
		/// </summary>
		static void NoErrors() { Assert.True(Host.Errors.Count == 0, string.Join("\n", Host.Errors)); }

		public void Dispose() { FBHost.SetUser(null, null, null); }

		static CompetitionList Cards(GameWorld world)
		{
			// With no ScrollRect, the snap's pages are the list object's own children, which is
			// where GetComponentsInChildren finds the cards; three extra steps let them be built.
			world.Start("ContestSelect");
			var list = new GameObject("Competitions").AddComponent<CompetitionList>();
			list.gameObject.AddComponent<HorizontalScrollSnap>();
			Assert.True(world.StepUntil(() => world.WasRaised("RefreshCompetitions")));
			world.Step(3);
			return list;
		}

		// Frontend with the server's competitions loaded, then the scene given.
		static void Loaded(GameWorld world, string scene, string fixture = null, bool login = false)
		{
			// The user is set before Start; with login, two frames run before the Facebook login.
			FBHost.SetUser("fb-7", "Ann Kick", "Ann");
			world.Start();
			if (login)
			{
				world.Step(2);
				world.Raise("Login", "Facebook");
			}
			Assert.True(world.StepUntil(() => world.WasRaised("RefreshCompetitions")));
			// The selection is made before LoadScene so the new scene sees this fixture and team.
			if (fixture != null)
			{
				TorriTro.SelectedCompetition = "worldcup";
				TorriTro.SelectedFixture = fixture;
				TorriTro.SelectedTeam = "teamA";
			}
			Host.LoadScene(scene);
		}

		[Fact]
		public void ContestSelectShowsTheServersCompetitionsAsCards()
		{
			using (var world = new GameWorld())
			{
				CompetitionList list = Cards(world);
				// Single fails unless exactly one card was built for the server's one competition.
				var card = list.GetComponentsInChildren<CompetitionInfo>().Single();
				Assert.Equal("worldcup", card.competition.competitionId);
				Assert.Equal("Kick for your team in the World Cup.", card.transform.Find("competitionDescription").GetComponent<Text>().text);
				Assert.Equal("worldcup", card.transform.Find("PlayButton").GetComponent<CompetitionButtonController>().competitionInfo);
				Image logo = card.transform.Find("competitionLogo").GetComponent<Image>();
				Sprite art = logo.sprite;
				// An update check for worldcup replaces the logo, so the test waits until the
				// sprite differs from the first one.
				ResourceManagerUnity.Instance.CheckForUpdates("worldcup");
				Assert.True(world.StepUntil(() => logo.sprite != art));
				NoErrors();
			}
		}

		[Fact]
		public void CardsFollowStartDatesAndARebuildReplacesThemAtTheStoredPage()
		{
			using (var world = new GameWorld())
			{
				CompetitionList list = Cards(world);
				TorriTro.Competitions.Add(new Competition { competitionId = "sevens", name = "Sevens", startDate = new System.DateTime(2014, 1, 1) });
				// Two refreshes in a row must still leave one card per competition, with the
				// earlier-starting "sevens" first.
				world.Raise("RefreshCompetitions");
				world.Raise("RefreshCompetitions");
				world.Step(8);
				Assert.Equal(new[] { "sevens", "worldcup" }, list.GetComponentsInChildren<CompetitionInfo>().Select(c => c.competition.competitionId));
				// A stored index of 1 makes the rebuild open on page 1, after which the stored
				// index reads 0.
				PlayerPrefs.SetInt("SelectedCompetitionIndex", 1);
				world.Raise("RefreshCompetitions");
				world.Step(5);
				Assert.Equal(1, list.GetComponent<HorizontalScrollSnap>().CurrentPage);
				Assert.Equal(0, PlayerPrefs.GetInt("SelectedCompetitionIndex", -1));
				NoErrors();
			}
		}

		[Fact]
		public void ChoosingACompetitionKeepsAndPostsItAndOpensTeamSelect()
		{
			using (var world = new GameWorld())
			{
				world.Start("ContestSelect");
				var button = new GameObject("PlayButton").AddComponent<CompetitionButtonController>();
				button.competitionInfo = "worldcup";
				// The selector image is expected to turn red once the button is clicked.
				button.Selector = new GameObject("Selector").AddComponent<Image>().gameObject;
				button.onClick();
				world.Step();
				// One step after the click the scene is TeamSelect; the choice is kept in the
				// manager and the registry and posted as an activity.
				Assert.Equal("TeamSelect", Application.loadedLevelName);
				Assert.Equal("worldcup", TorriTro.SelectedCompetition);
				Assert.Equal("worldcup", RegistryManagerUnity.Instance.GetLocalProperty("competitions", "selectedCompetition"));
				Assert.Equal(Color.red, button.Selector.GetComponent<Image>().color);
				Assert.True(world.StepUntil(() => world.Server.Records("activities").Any(a => a["selected_competition"].Value == "worldcup")));
				NoErrors();
			}
		}

		static FixtureInfo[] Pages(GameWorld world)
		{
			// The stored competition is what TeamSelect's fixture list asks the server for;
			// without one nothing is asked, as a later test checks.
			RegistryManagerUnity.Instance.SetLocalProperty("competitions", "selectedCompetition", "worldcup");
			Loaded(world, "TeamSelect");
			var list = new GameObject("Fixtures").AddComponent<FixtureList>();
			list.gameObject.AddComponent<HorizontalScrollSnap>();
			// A refresh while the first pages are built, as when the server answers at once.
			world.Raise("RefreshCompetition", "worldcup");
			// Waits until RefreshCompetition has been raised again beyond the test's own, then
			// eight steps let the pages settle.
			Assert.True(world.StepUntil(() => world.Raised.Count(e => e.EventName == "RefreshCompetition") > 1));
			world.Step(8);
			return list.GetComponentsInChildren<FixtureInfo>();
		}

		/// <summary>
		/// Joins fixture id, team A name, both guess scores and team B name with spaces, giving
		/// strings such as "worldcup-1 IRELAND 0 0 FRANCE".
		/// </summary>
		static string Shown(FixtureInfo p) { return string.Join(" ", p.FixtureId, p.TeamNameA.text, p.TeamAGuessScore.text, p.TeamBGuessScore.text, p.TeamNameB.text); }

		[Fact]
		public void TeamSelectShowsAPagePerFixtureAndATeamChoiceStartsTheGame()
		{
			using (var world = new GameWorld())
			{
				TorriTro.SelectedFixture = "worldcup-2";
				// Selecting worldcup-2 with a teamA prediction makes page 1 current and shows its
				// trophy (scale x 1) while page 0's stays at 0.
				TorriTro.Predictions["worldcup-2"] = "teamA";
				FixtureInfo[] pages = Pages(world);
				Assert.Equal(new[] { "worldcup-1 IRELAND 0 0 FRANCE", "worldcup-2 FRANCE 120 95 IRELAND" }, pages.Select(Shown));
				Assert.NotNull(pages[1].FlagB.sprite);
				Assert.Equal(1, pages[0].transform.parent.GetComponent<HorizontalScrollSnap>().CurrentPage);
				Assert.Equal(new[] { 0f, 1f }, pages.Select(p => p.GetComponentInChildren<Trophy>().transform.localScale.x));
				NoErrors();
				// Choosing teamB on the first page opens Game and stores worldcup-1 as fixture,
				// teamB as team and as its prediction.
				pages[0].SelectTeam("teamB");
				world.Step();
				Assert.Equal("Game", Application.loadedLevelName);
				Assert.Equal("worldcup-1 teamB teamB", TorriTro.SelectedFixture + " " + TorriTro.SelectedTeam + " " + TorriTro.Predictions["worldcup-1"]);
			}
		}

		[Fact]
		public void FixturePagesAreReusedAndHiddenOnARefreshAndNothingIsAskedWithoutACompetition()
		{
			using (var world = new GameWorld())
			{
				FixtureInfo[] pages = Pages(world);
				int built = pages[0].transform.parent.childCount;
				// Two pages are built; after the fixtures are reversed and refreshed, each page
				// keeps its fixture id, so pages are reused in place.
				Assert.Equal(2, built);
				var fixtures = TorriTro.Competitions["worldcup"].fixtures;
				fixtures.Reverse();
				world.Raise("RefreshCompetition", "worldcup");
				world.Step(5);
				Assert.Equal(new[] { "worldcup-1", "worldcup-2" }, pages.Select(p => p.FixtureId));
				// With one fixture removed the child count stays the same and the spare page is
				// only deactivated.
				fixtures.RemoveAt(0);
				world.Raise("RefreshCompetition", "worldcup");
				world.Step(5);
				Assert.Equal(built, pages[0].transform.parent.childCount);
				Assert.Equal(new[] { true, false }, pages.Select(p => p.gameObject.activeSelf));
				NoErrors();
			}
			using (var world = new GameWorld())
			{
				// With no stored competition, thirty frames pass with no request under
				// /competitions/.
				world.Start("TeamSelect");
				new GameObject("Fixtures").AddComponent<FixtureList>().gameObject.AddComponent<HorizontalScrollSnap>();
				world.Step(30);
				Assert.DoesNotContain(world.Server.Requests, r => r.Contains("/competitions/"));
				NoErrors();
			}
		}

		[Fact]
		public void AStoredCompetitionThatIsNotLoadedStillHidesTheLoadingDialog()
		{
			using (var world = new GameWorld())
			{
				// "sevens" is not among the loaded competitions, yet the loading dialog still
				// disappears within sixty frames.
				RegistryManagerUnity.Instance.SetLocalProperty("competitions", "selectedCompetition", "sevens");
				world.Start("TeamSelect");
				new GameObject("Fixtures").AddComponent<FixtureList>().gameObject.AddComponent<HorizontalScrollSnap>();
				world.Step();
				Assert.NotNull(GameObject.FindWithTag("LoadingDialog"));
				world.Step(60);
				Assert.Null(GameObject.FindWithTag("LoadingDialog"));
			}
		}

		[Fact]
		public void FixtureHeaderShowsTheSelectedFixtureRefreshedAndHidesInPractice()
		{
			using (var world = new GameWorld())
			{
				Loaded(world, "TeamSelect", "worldcup-1");
				var header = Object.Instantiate(Resources.Load<FixtureScore>("Prefabs/FixtureScore"));
				world.Step();
				// The header shows the selected fixture's names and both scores as 0.
				Assert.Equal("IRELAND 0 0 FRANCE", string.Join(" ", header.TeamNameA.text, header.TeamScoreA.text, header.TeamScoreB.text, header.TeamNameB.text));
				TorriTro.SubmitScore("worldcup-1", "teamB", 1500);
				Assert.True(world.StepUntil(() => world.Server.Requests.Any(r => r.StartsWith("PUT"))));
				TorriTro.RefreshFixture("worldcup-1");
				// After teamB's 1500 is submitted and the fixture refreshed, team B's score shows
				// 1500 formatted with "N0", whose separators follow the current culture.
				Assert.True(world.StepUntil(() => header.TeamScoreB.text == 1500.ToString("N0")));
				world.Raise("PractiseMode");
				Assert.Equal(Vector3.zero, header.transform.localScale);
				NoErrors();
			}
		}

		static CountdownClock Clock()
		{
			// The clock gets its own Text and ticks in seconds.
			var clock = new GameObject("CountDownClock").AddComponent<CountdownClock>();
			clock.ClockText = clock.gameObject.AddComponent<Text>();
			clock.TickMode = CountdownClock.TickModeEnum.Seconds;
			return clock;
		}

		[Fact]
		public void ARunningFixtureCountsDownTheTimeLeftElsePracticeAndTheCurtainSaysWhich()
		{
			using (var world = new GameWorld())
			{
				Loaded(world, "Game", "worldcup-1");
				CountdownClock clock = Clock();
				Assert.True(world.StepUntil(() => world.WasRaised("FixtureDataUpdateCompleted")));
				var registry = RegistryManagerUnity.Instance;
				// left is the fixture's end date minus the server's current time, both read from
				// the registry; SetCountdownTime must carry its total seconds as a string.
				var left = System.DateTime.Parse(registry.GetLocalProperty("fixture_worldcup-1", "endDate")) - System.DateTime.Parse(registry.GetLocalProperty("competition_worldcup", "currentServerDateTime"));
				Assert.Equal(left.TotalSeconds.ToString(), world.Raised.Last(e => e.EventName == "SetCountdownTime").EventParameter);
				world.Step();
				// After one step the parsed clock text lies between left minus two seconds and
				// left.
				Assert.InRange(CountdownClock.StringToTimespan(clock.ClockText.text, ':'), left.Add(System.TimeSpan.FromSeconds(-2)), left);
				Assert.False(world.WasRaised("PractiseMode"));
				world.Raise("OpenCurtain");
				world.Step();
				// A running fixture with a guest gives a GUEST MODE popup; worldcup-2 below is not
				// running, so it goes to practice: no countdown time, the clock scaled to zero and
				// a PRACTICE MODE popup.
				Assert.Equal("GUEST MODE", Object.FindObjectOfType<PopupMessage>().Title.text);
				NoErrors();
			}
			using (var world = new GameWorld())
			{
				Loaded(world, "Game", "worldcup-2");
				CountdownClock clock = Clock();
				world.Step(2);
				Assert.True(world.WasRaised("PractiseMode") && world.WasRaised("StopCountdown") && !world.WasRaised("SetCountdownTime"));
				Assert.Equal(Vector3.zero, clock.transform.localScale);
				world.Raise("OpenCurtain");
				Assert.Equal("PRACTICE MODE", Object.FindObjectOfType<PopupMessage>().Title.text);
				NoErrors();
			}
		}

		[Fact]
		public void TheClockTicksAndEndsOnce()
		{
			using (var world = new GameWorld())
			{
				world.Start("Game");
				CountdownClock clock = Clock();
				world.Step();
				// A one-second countdown ends once; five more steps must not raise CountdownEnd
				// again.
				world.Raise("SetCountdownTime", "1");
				world.Raise("StartCountdown");
				Assert.True(world.StepUntil(() => world.WasRaised("CountdownEnd")));
				world.Step(5);
				Assert.Equal(1, world.Raised.Count(e => e.EventName == "CountdownEnd"));
				Assert.True(world.WasRaised("tick"));
				Assert.Equal("00:00:00:00", clock.ClockText.text);
				world.Raise("StopCountdown");
				// StopCountdown changes the text from 00:00:00:00 to 00:00:00:01.
				Assert.Equal("00:00:00:01", clock.ClockText.text);
			}
		}

		// The session's one ball: a goal, then the ball stops.
		static void Kick(GameWorld world)
		{
			// The events run in this order, ending the session on its one ball; two steps then let
			// SessionResultBegin be raised.
			world.Step(2);
			world.Raise("TrackEnd", "IdleCamView");
			world.Raise("Goal", "high_scoreX1;0;0");
			world.Raise("BallStopped");
			world.Step(2);
			Assert.True(world.WasRaised("SessionResultBegin"));
		}

		[Fact]
		public void ALoggedInSessionOnARunningFixtureAddsItsScoreToTheTeam()
		{
			// The constructor string sets the initial ball count to 1, so a single Kick ends the
			// session.
			using (var world = new GameWorld("GameLauncher.InitialBallCount=1"))
			{
				Loaded(world, "Game", "worldcup-1", true);
				Kick(world);
				Assert.True(world.StepUntil(() => world.Server.Requests.Contains("PUT /fixtures/worldcup-1?alt=scoreIncrement")));
				TorriTro.RefreshFixture("worldcup-1");
				// After the refresh, team A's score on the first fixture is expected to reach 500.
				Assert.True(world.StepUntil(() => TorriTro.Competitions["worldcup"].fixtures[0].teamAScore == 500));
				// The news record carries the logged-in user's full name and the chosen team's
				// name.
				Assert.Contains(world.Server.Records("news"), n => n["playerName"].Value == "Ann Kick" && n["team"].Value == "Ireland");
				NoErrors();
			}
		}

		[Fact]
		public void AnEndedCountdownStopsItsFixturesScoreButNotAnotherRunningFixtures()
		{
			using (var world = new GameWorld("GameLauncher.InitialBallCount=1"))
			{
				Loaded(world, "Game", "worldcup-1", true);
				world.Step(2);
				// CountdownEnd on worldcup-1 makes the next session, after PlayAgain, a practice
				// one; after worldcup-2 is made running and selected, only its score is submitted.
				world.Raise("CountdownEnd");
				Kick(world);
				world.Raise("PlayAgain");
				world.Step(2);
				Assert.True(world.WasRaised("PractiseMode"));
				Kick(world);
				TorriTro.Competitions["worldcup"].fixtures.Find(f => f.fixtureId == "worldcup-2").status = "running";
				TorriTro.SelectedFixture = "worldcup-2";
				world.Raise("PlayAgain");
				Kick(world);
				Assert.True(world.StepUntil(() => world.Server.Requests.Contains("PUT /fixtures/worldcup-2?alt=scoreIncrement")));
				Assert.DoesNotContain("PUT /fixtures/worldcup-1?alt=scoreIncrement", world.Server.Requests);
			}
		}

		[Fact]
		public void NoScoreIsSubmittedAsAGuestOrInPractice()
		{
			// Two runs: a guest on running worldcup-1, then a logged-in user on worldcup-2, which
			// is not running; neither sends any PUT within thirty frames.
			foreach (var practice in new[] { false, true })
				using (var world = new GameWorld("GameLauncher.InitialBallCount=1"))
				{
					Loaded(world, "Game", practice ? "worldcup-2" : "worldcup-1", practice);
					Kick(world);
					world.Step(30);
					Assert.DoesNotContain(world.Server.Requests, r => r.StartsWith("PUT"));
					NoErrors();
				}
		}
	}
}
