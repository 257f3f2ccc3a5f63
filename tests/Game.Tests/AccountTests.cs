/*
 * Drives the account, social, notification, location and analytics code through a GameWorld. Most
 * tests set a Facebook user and a location, start the world, raise game events by name and step
 * frames. They then check manager state, UI components and the records the world's server has
 * stored for each route. Server writes arrive over later frames, so checks on them poll with
 * StepUntil, while UI effects are checked right after Raise or Step. Console output is captured to
 * see calls that reached the SDK.
 */
using System.Collections.Generic;
using System.Linq;
using CalteTro;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class AccountTests
	{
		/// <summary>
		/// Sets the user and location before Start, then steps two frames; this location is what
		/// later asserts expect as "53.5,-6.25" in activity records.
		/// </summary>
		static GameWorld Started()
		{
			FBHost.SetUser("fb1", "Sean Kelly", "Sean");
			AndroidJavaClass.SetLocation("Dublin", 53.5, -6.25);
			var world = new GameWorld();
			world.Start();
			world.Step(2);
			return world;
		}

		/// <summary>
		/// True when any record on the route has key equal to value and, if key2 is given, key2
		/// equal to value2; with key2 null the second condition is skipped and value2 is ignored.
		/// </summary>
		static bool Has(GameWorld world, string route, string key, string value, string key2 = null, string value2 = null)
		{
			return world.Server.Records(route).Any(r => r[key].Value == value && (key2 == null || r[key2].Value == value2));
		}

		/// <summary>
		/// The login UI and the coins text are looked up by tag, so a name alone would not be
		/// found.
		/// </summary>
		static GameObject Tagged(string tag)
		{
			var go = new GameObject(tag);
			go.tag = tag;
			return go;
		}

		[Fact]
		public void FacebookLoginReachesTheServerAndSwitchesTheUiAndLogoutUndoesIt()
		{
			using (var world = Started())
			{
				// Both UI roots exist before login; logging in shows one by scaling it to one and
				// hides the other by scaling it to zero, and logout swaps them back.
				GameObject inUi = Tagged("LoggedInUI"), outUi = Tagged("LoggedOutUI");
				var profile = new GameObject("Name").AddComponent<ProfileText>();
				profile.Text = profile.gameObject.AddComponent<Text>();
				var am = AccountManagerUnity.Instance;
				// Read before login because after logout AccountId must fall back to this same
				// device id.
				string device = am.DeviceId;

				world.Raise("Login", "Facebook");

				Assert.True(am.IsLoggedIn);
				Assert.Equal("fb1", am.AccountId);
				Assert.True(world.WasRaised("LoggedIn"));
				Assert.Equal("Hi, Sean!", profile.Text.text);
				Assert.Equal(Vector3.one, inUi.transform.localScale);
				Assert.Equal(Vector3.zero, outUi.transform.localScale);
				// Keeps stepping until all five records are stored; the location check after it
				// needs no wait, because it reads the Login activity already found here.
				Assert.True(world.StepUntil(() => Has(world, "accounts", "account_id", "fb1", "full_name", "Sean Kelly")
					&& Has(world, "devices", "account_id", "fb1", "device_id", device)
					&& Has(world, "properties", "account_id", "fb1", "value", "Sean")
					&& Has(world, "properties", "account_id", "fb1", "name", "profile_picture")
					&& Has(world, "activities", "type", "Login", "description", "Facebook")));
				Assert.True(Has(world, "activities", "type", "Login", "location", "53.5,-6.25"));

				world.Raise("Logout");
				world.Step();

				Assert.False(am.IsLoggedIn);
				Assert.Equal(device, am.AccountId);
				Assert.True(world.WasRaised("LoggedOut"));
				Assert.Equal("Hi, Guest!", profile.Text.text);
				Assert.Equal(Vector3.zero, inUi.transform.localScale);
				Assert.Equal(Vector3.one, outUi.transform.localScale);
				Assert.True(world.StepUntil(() => Has(world, "activities", "type", "Logout", "description", "Facebook")));
				// Joining the errors makes a failing assert show every logged error.
				Assert.Equal("", string.Join("\n", Host.Errors));
			}
		}

		[Fact]
		public void AScenePlacedManagerIsKeptOnceReadAndStopsListeningWhenDestroyed()
		{
			using (var world = new GameWorld())
			{
				Host.LoadScene("Frontend");
				// This first manager belongs to Frontend; once Game is loaded, the "gone" update
				// raised here is never recorded as an activity, as the last assert checks.
				new GameObject("Accounts").AddComponent<AccountManagerUnity>();
				world.Step();
				Host.LoadScene("Game");
				world.Raise("DynamicResourceUpdate", "gone");

				// The manager placed in Game becomes Instance after one step and is still Instance
				// after the next scene load.
				var placed = new GameObject("Accounts").AddComponent<AccountManagerUnity>();
				world.Step();
				Assert.Same(placed, AccountManagerUnity.Instance);
				Host.LoadScene("Frontend");
				Assert.Same(placed, AccountManagerUnity.Instance);
				world.Raise("DynamicResourceUpdate", "kept");
				Assert.True(world.StepUntil(() => Has(world, "activities", "type", "Update", "description", "kept")));
				Assert.False(Has(world, "activities", "type", "Update", "description", "gone"));
			}
		}

		/// <summary>
		/// Swaps Console.Out for a StringWriter and restores it in finally, so an exception inside
		/// act does not leave output redirected for later tests.
		/// </summary>
		internal static string Captured(System.Action act)
		{
			var old = System.Console.Out;
			var log = new System.IO.StringWriter();
			System.Console.SetOut(log);
			try { act(); } finally { System.Console.SetOut(old); }
			return log.ToString();
		}

		[Fact]
		public void InviteShareAndSendReachTheSdkAndAreRecorded()
		{
			using (var world = Started())
			{
				world.Raise("Login", "Facebook");
				string log = Captured(() => { world.Raise("Invite"); world.Raise("Share"); world.Raise("Send"); });

				// Invite and Send each print an app request line and Share prints a feed post,
				// hence a count of two.
				Assert.Equal(2, log.Split('\n').Count(l => l.StartsWith("Facebook app request")));
				Assert.Contains("Facebook feed post", log);
				Assert.True(world.StepUntil(() => Has(world, "activities", "type", "Invite", "description", "Facebook")
					&& Has(world, "activities", "type", "Share", "description", "Facebook")
					&& Has(world, "activities", "type", "Share", "description", "Screenshot")
					&& Has(world, "activities", "action", "invite", "location", "53.5,-6.25")));

				world.Raise("Logout");
				world.Raise("Share");
				world.Raise("Send");
				world.Raise("DynamicResourceUpdate", "after");
				Assert.True(world.StepUntil(() => Has(world, "activities", "type", "Update", "description", "after")));
				// Stepping until the later "after" update is stored gives the Share and Send
				// raised after logout time to be posted before checking that no Share was recorded
				// under the device id.
				Assert.False(Has(world, "activities", "type", "Share", "account_id", AccountManagerUnity.Instance.DeviceId));
			}
		}

		[Fact]
		public void AnonymousLoginKeepsTheDeviceIdAndRaisesLoggedOut()
		{
			using (var world = Started())
			{
				var am = AccountManagerUnity.Instance;
				world.Raise("Login", "Facebook");
				// Clearing Raised lets the next asserts see only the events from the guest login.
				world.Raised.Clear();
				// A guest login while logged in with Facebook falls back to the device id and
				// raises LoggedOut, not LoggedIn.
				am.Login("Guest");

				Assert.Equal(am.DeviceId, am.AccountId);
				Assert.False(am.IsLoggedIn);
				Assert.True(world.WasRaised("LoggedOut") && !world.WasRaised("LoggedIn"));
				Assert.True(world.StepUntil(() => Has(world, "accounts", "account_id", am.DeviceId, "provider", "Guest")
					&& Has(world, "activities", "action_details", "anonymous user")));
			}
		}

		[Fact]
		public void CoinsChangeTheTextAndTheServerBalanceIsAppliedOnce()
		{
			using (var world = Started())
			{
				var text = Tagged("CoinsText").AddComponent<Text>();
				var am = AccountManagerUnity.Instance;
				// The text follows each change at once: 50, then 50 - 20 = 30.
				world.Raise("AddCoins", "50");
				Assert.Equal("50", text.text);
				world.Raise("SubstractCoins", "20");
				Assert.Equal("30", text.text);
				// Waits until the balance has been posted; the 5 added next exists only locally,
				// giving 35.
				Assert.True(world.StepUntil(() => world.Server.Requests.Contains("POST /properties/coins")));
				world.Raise("AddCoins", "5");
				// A non-numeric amount throws out of Raise and leaves the balance at 35.
				Assert.Throws<System.FormatException>(() => world.Raise("SubstractCoins", "x"));

				// Five one-second frames let the server reply; the expected 35 (50 - 20 + 5) shows
				// the reply neither replaces the later 5 nor adds to it.
				world.Step(5, 1f);

				Assert.Equal(35, am.Coins);
				Assert.Equal("35", text.text);
				Assert.Equal("", string.Join("\n", Host.Errors));
			}
		}

		[Fact]
		public void PushRegistrationReachesTheNotificationRegistry()
		{
			using (var world = Started())
			{
				// Registration is sent once during start-up, and its fields must match the
				// provider's token, server id and context.
				Assert.True(world.StepUntil(() => world.Server.Records("notification-registry").Count == 1));
				JSONNode record = world.Server.Records("notification-registry")[0];
				var provider = NotificationProvider.Instance;
				Assert.Equal(provider.TokenId, record["token_id"].Value);
				Assert.Equal(provider.ServerId, record["server_id"].Value);
				Assert.Equal("C2Dm", record["protocol"].Value);
				Assert.Equal(provider.Context, record["game"].Value);
				Assert.Equal("rugbykick", provider.Context);
			}
		}

		[Fact]
		public void LocalNotificationsShowAtOnceOrWhenDueAndCancel()
		{
			using (var world = Started())
			{
				var now = new GameObject("Now").AddComponent<LocalNotification>();
				now.Event = "Remind";
				var later = new GameObject("Later").AddComponent<LocalNotification>();
				later.Event = "RemindLater";
				later.Delay = 2000;
				later.Title = "Later";
				world.Step();
				var am = AccountManagerUnity.Instance;

				// The immediate notification prints within this frame; the one with Delay 2000
				// does not, but prints during three 1f steps.
				string log = Captured(() => { world.Raise("Remind"); world.Raise("RemindLater"); world.Step(); });
				Assert.Contains("Local notification: Local Notification: This is a local notification", log);
				Assert.DoesNotContain("Later:", log);
				Assert.Contains("Later:", Captured(() => world.Step(3, 1f)));

				// The returned id cancels only that notification: B, scheduled with the same
				// delay, still prints, while CancelAll drops C.
				int one = am.ScheduleLocalNotification("A", "a", 1000);
				am.ScheduleLocalNotification("B", "b", 1000);
				am.CancelScheduledLocalNotification(one);
				log = Captured(() => world.Step(2, 1f));
				Assert.DoesNotContain("A: a", log);
				Assert.Contains("B: b", log);
				am.ScheduleLocalNotification("C", "c", 1000);
				am.CancelAllScheduledLocalNotifications();
				Assert.DoesNotContain("C: c", Captured(() => world.Step(2, 1f)));
			}
		}

		[Fact]
		public void ParseNotificationNeedsTitleSubtitleAndAlert()
		{
			string title, subtitle, message;
			// The first string has all three fields inside braces and parses; the second has
			// braces but no subtitle and the third has all three fields but no braces, and both
			// fail.
			Assert.True(AccountManagerUnity.ParseNotification("aps {title=Hi, subtitle=Cup, alert=Kick now}", out title, out subtitle, out message));
			Assert.Equal(new[] { "Hi", "Cup", "Kick now" }, new[] { title, subtitle, message });
			Assert.False(AccountManagerUnity.ParseNotification("{title=Hi, alert=Kick now}", out title, out subtitle, out message));
			Assert.False(AccountManagerUnity.ParseNotification("title=Hi, subtitle=Cup, alert=Kick", out title, out subtitle, out message));
		}

		[Fact]
		public void TheAndroidProviderLocatesActivitiesAndTheIpAddressIsPosted()
		{
			using (var world = Started())
			{
				// The coordinates come from the location set in Started; the IP activity carries
				// them with a dotted four-number address.
				Assert.Equal("53.5,-6.25", LocationManagerUnity.Instance.GetLastCoordinates());
				LocationManagerUnity.Instance.SubmitIPAddress();
				Assert.True(world.StepUntil(() => Has(world, "activities", "type", "IPAddress", "location", "53.5,-6.25")));
				Assert.Matches(@"^\d+\.\d+\.\d+\.\d+$", world.Server.Records("activities").First(r => r["type"].Value == "IPAddress")["ip_address"].Value);
			}
		}

		[Fact]
		public void AppEventsReachTheSdkWithTheirSumsAndParameters()
		{
			// Logged keeps entries between tests, so it is cleared first to make indices 0 to 2
			// match these three calls.
			FB.AppEvents.Logged.Clear();
			SPFacebookAnalytics.Purchased(2.99f, 3, "ball", "x3");
			SPFacebookAnalytics.AddedPaymentInfo(true);
			SPFacebookAnalytics.Rated(4, "app", "rugby", 5);
			var e = FB.AppEvents.Logged;
			Assert.Equal(new[] { "fb_mobile_purchase", "fb_mobile_add_payment_info", "fb_mobile_rate" }, e.Select(x => x.Name));
			// Purchased sums its price and Rated its rating, while AddedPaymentInfo sums nothing
			// and logs true as 1.
			Assert.Equal(new float?[] { 2.99f, null, 4f }, e.Select(x => x.ValueToSum));
			Assert.Equal(3, e[0].Parameters["fb_num_items"]);
			Assert.Equal("USD", e[0].Parameters["fb_currency"]);
			Assert.Equal(1, e[1].Parameters["fb_payment_info_available"]);
			Assert.Equal(5, e[2].Parameters["fb_max_rating_value"]);
		}

		[Fact]
		public void AnApiResultSucceedsOnlyWithoutAnError()
		{
			// A result built without an error succeeds and exposes the response; any error passed,
			// even an empty one, makes it fail with an empty Responce.
			var ok = new FB_APIResult(new FBResult("{\"id\":\"1\"}"));
			Assert.True(ok.IsSucceeded);
			Assert.Equal("{\"id\":\"1\"}", ok.Responce);
			foreach (string error in new[] { "Not logged in", "" })
			{
				var failed = new FB_APIResult(new FBResult("text", error));
				Assert.False(failed.IsSucceeded);
				Assert.Equal("", failed.Responce);
				Assert.Equal(error, failed.Error);
			}
		}
	}
}
