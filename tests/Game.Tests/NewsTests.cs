/*
 * Checks the news ticker end to end. In the first test a logged-in user submits a score, and a
 * TickerBar fills its content from the server's news, scrolls it left and asks for the news again.
 * In the second test the ticker still shows active items after the shared news list was emptied
 * and then refilled around a resource change.
 */
using System.Linq;
using LorvoLor;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class NewsTests
	{
		[Fact]
		public void TheTickerScrollsTheServersNewsAndAsksAgainEvery10Seconds()
		{
			using (var world = new GameWorld())
			{
				FBHost.SetUser("fb-8", "Ann Kick", "Ann");
				world.Start();
				world.Step(2);
				world.Raise("Login", "Facebook");
				// Waits until the login has created the server-side account, so the score
				// submitted next is stored against it.
				Assert.True(world.StepUntil(() => world.Server.Records("accounts").Any(a => a["full_name"].Value == "Ann Kick")));
				world.Step();
				TorriTroManagerUnity.Instance.SubmitScore("worldcup-1", "teamA", 700);
				// A PUT request shows the score went out; only then is the ticker built, and its
				// item is checked against the submitted name and score.
				Assert.True(world.StepUntil(() => world.Server.Requests.Any(r => r.StartsWith("PUT"))));
				var content = new GameObject("Content").AddComponent<HorizontalLayoutGroup>().transform;
				var ticker = new GameObject("Ticker").AddComponent<TickerBar>();
				content.SetParent(ticker.transform, false);
				ticker.content = (RectTransform)content;
				((RectTransform)ticker.transform).sizeDelta = new Vector2(720, 60);
				// Waits for the ticker's first fill; the checks below need both a score item and a
				// text item among its children.
				Assert.True(world.StepUntil(() => content.childCount >= 3));
				Transform score = content.Cast<Transform>().First(t => t.Find("Score") != null);
				Assert.Equal("Ann Kick 700", score.Find("PlayerName").GetComponent<Text>().text + " " + score.Find("Score").GetComponent<Text>().text);
				Assert.NotNull(score.Find("PlayerFlag").GetComponent<Image>().sprite);
				Assert.Contains(content.Cast<Transform>(), t => t.GetComponent<Text>() != null && t.GetComponent<Text>().text.StartsWith("The World Cup kicking challenge"));
				float x = content.localPosition.x;
				int asked = world.Server.Requests.Count(r => r == "POST /news/search");
				// Eleven one-second frames pass the ten-second interval, so the content has moved
				// left and one more news search follows.
				world.Step(11, 1f);
				Assert.True(content.localPosition.x < x);
				Assert.True(world.StepUntil(() => world.Server.Requests.Count(r => r == "POST /news/search") == asked + 1));
				Assert.Empty(Host.Errors);
				// Clears the static user so it does not carry into other tests.
				FBHost.SetUser(null, null, null);
			}
		}

		[Fact]
		public void TheTickerGoesOnAfterTheNewsWasBrieflyEmpty()
		{
			using (var world = new GameWorld())
			{
				world.Start();
				var content = new GameObject("Content").AddComponent<HorizontalLayoutGroup>().transform;
				var ticker = new GameObject("Ticker").AddComponent<TickerBar>();
				content.SetParent(ticker.transform, false);
				ticker.content = (RectTransform)content;
				((RectTransform)ticker.transform).sizeDelta = new Vector2(720, 60);
				Assert.True(world.StepUntil(() => content.childCount >= 2));
				var news = TorriTroManagerUnity.Instance.News;
				var items = news.ToList();
				// Empties the ticker's shared list in place so the redraw below sees no items,
				// then refills it from the saved copy.
				news.Clear();
				// A new flags bundle redraws the ticker's items while it has none.
				world.Raise("DynamicResourceChanged", "flags_rugbykick");
				world.Step(2);
				news.AddRange(items);
				world.Raise("RefreshNews");
				world.Step(3);
				Assert.Empty(Host.Errors);
				// After RefreshNews at least one item is active again, so the empty redraw did not
				// leave the ticker hidden.
				Assert.Contains(content.Cast<Transform>(), t => t.gameObject.activeSelf);
			}
		}
	}
}
