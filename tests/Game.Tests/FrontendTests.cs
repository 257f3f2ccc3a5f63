/*
 * Drives the front-end scenes through GameWorld by raising named game events and stepping frames
 * so the launcher and its handlers react. Each test then checks the loaded scene, the children of
 * the tagged Canvas, the host's error list or its quit flag. Started registers a user with FBHost,
 * starts the Frontend scene and runs two frames. Go pairs each raised event with two frames, so
 * scene loads and dialogue spawns have settled before the assertions run. The audio test carries
 * saved settings into a second world by copying the first world's folder into it before that world
 * starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CalteTro.EventSystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class FrontendTests
	{
		/// <summary>
		/// Path below a dialogue prefab's root to its content panel; the XP test appends the list
		/// path to it to reach the list items.
		/// </summary>
		const string Modal = "ModalDialogue/DialogueContentPanel/CenterMiddleBackground/";

		static GameWorld Started(params string[] lines)
		{
			// GameWorld's constructor logs out, so this only sets the user that a later Login
			// event signs in as.
			FBHost.SetUser("fb1", "Sean Kelly", "Sean");
			var world = new GameWorld(lines);
			world.Start();
			// Two frames let GameLauncher's start-up run before the test acts.
			world.Step(2);
			return world;
		}

		/// <summary>
		/// Looked up by tag on every read rather than cached.
		/// </summary>
		static Transform Canvas { get { return GameObject.FindGameObjectWithTag("Canvas").transform; } }

		static GameObject Tagged(string tag)
		{
			var go = new GameObject(tag);
			go.tag = tag;
			return go;
		}

		static void Go(GameWorld world, string name, string parameter = null)
		{
			world.Raise(name, parameter);
			world.Step(2);
		}

		[Fact]
		public void PlayNeedsALoginPracticeDoesNotAndBackGoesBackAScene()
		{
			using (var world = Started())
			{
				// A new GameObject has scale one, so shrinking ActionUI to zero lets the checks
				// after Play show that Play swapped the two groups, showing ActionUI and hiding
				// DefaultUI.
				GameObject action = Tagged("ActionUI"), other = Tagged("DefaultUI");
				action.transform.localScale = Vector3.zero;
				// Play without a login stays in Frontend and only changes which UI group is
				// visible.
				Go(world, "Play");
				Assert.Equal("Frontend", Application.loadedLevelName);
				Assert.Equal(Vector3.one, action.transform.localScale);
				Assert.Equal(Vector3.zero, other.transform.localScale);

				// Practice needs no login and goes straight to ContestSelect.
				Go(world, "Practice");
				Assert.Equal("ContestSelect", Application.loadedLevelName);
				var button = new GameObject("Team").AddComponent<Button>();
				button.SceneToLaunch = "TeamSelect";
				// Clicking loads the button's SceneToLaunch; the manual Step lets the load happen.
				button.onClick();
				world.Step(2);
				Assert.Equal("TeamSelect", Application.loadedLevelName);
				// Each Back returns exactly one scene, TeamSelect to ContestSelect to Frontend, so
				// visited scenes are kept in order.
				Go(world, "Back");
				Assert.Equal("ContestSelect", Application.loadedLevelName);
				Go(world, "Back");
				Assert.Equal("Frontend", Application.loadedLevelName);

				// Once logged in, Play leads to ContestSelect just as Practice does.
				world.Raise("Login", "Facebook");
				Go(world, "Play");
				Assert.Equal("ContestSelect", Application.loadedLevelName);
				Assert.Empty(Host.Errors);
			}
		}

		[Fact]
		public void BackOpensOneExitDialogueResumeClosesItAndExitQuits()
		{
			using (var world = Started())
			{
				// Escape is held for three frames and Back is also raised, yet exactly one
				// ExitDialogue must exist, so repeated triggers must not stack dialogues.
				Host.SetKey(KeyCode.Escape, true);
				world.Step(3);
				world.Raise("Back");
				Host.SetKey(KeyCode.Escape, false);
				Assert.Single(Canvas.Cast<Transform>(), t => t.name == "ExitDialogue");

				Go(world, "Resume");
				Assert.Null(Canvas.Find("ExitDialogue"));
				Assert.False(Host.IsQuitting);
				Go(world, "Exit");
				Assert.True(Host.IsQuitting);
			}
		}

		[Fact]
		public void HoldingTheBackKeyInAGameOpensOnePauseDialogue()
		{
			using (var world = new GameWorld())
			{
				// Starts directly in the Game scene without Started, so no user is set.
				world.Start("Game");
				world.Step(2);
				// Holding Escape across three frames must give a single pause dialogue, not one
				// per frame.
				Host.SetKey(KeyCode.Escape, true);
				world.Step(3);
				Host.SetKey(KeyCode.Escape, false);
				world.Step();
				Assert.Single(Canvas.Cast<Transform>(), t => t.name.StartsWith("PauseDialogue"));
				Assert.Empty(Host.Errors);
			}
		}

		[Fact]
		public void OptionsOpenTheirDialoguesAndCloseDialogueClosesThemAll()
		{
			using (var world = Started())
			{
				// The options panel is put under the Canvas first so the final check can show that
				// it survives CloseDialogue.
				var options = new GameObject("Options").AddComponent<OptionsDialogue>();
				options.transform.SetParent(Canvas, false);
				world.Step();
				foreach (string e in new[] { GameEvents.TutorialsDialogue, GameEvents.AudioDialogue, GameEvents.NotificationsDialogue, GameEvents.HelpDialogue })
					world.Raise(e);
				// AboutDialogue is raised under capture because it goes through
				// Application.OpenURL, which is logged; it adds no Canvas child that the counts
				// below include.
				string log = AccountTests.Captured(() => world.Raise(GameEvents.AboutDialogue));
				world.Step();

				Assert.Contains("Application.OpenURL: http", log);
				// The four dialogue events leave three children whose names start with Dialogue
				// and one HelpDialogue.
				Assert.Equal(3, Canvas.Cast<Transform>().Count(t => t.name.StartsWith("Dialogue")));
				Assert.Single(Canvas.Cast<Transform>(), t => t.name.StartsWith("HelpDialogue"));
				Go(world, GameEvents.CloseDialogue);
				// A single CloseDialogue removes every open dialogue at once, leaving only
				// Options.
				Assert.Equal(new[] { "Options" }, Canvas.Cast<Transform>().Select(t => t.name));
				Assert.Empty(Host.Errors);
			}
		}

		[Fact]
		public void ADialogueButtonOpensTheXpDialogueWithItsList()
		{
			using (var world = Started())
			{
				var button = new GameObject("XP").AddComponent<DialogueButton>();
				button.dialoguePrefab = Resources.Load<GameObject>("Prefabs/XPDialogue").transform;
				button.dialogueParent = Canvas;
				button.onClick();
				world.Step();

				Transform xp = Canvas.Find("XPDialogue(Clone)");
				// The XP list is filled with 20 item rows under its viewport content.
				Assert.Equal(20, xp.Find(Modal + "XPDialogueItemList/Viewport/Content").childCount);
				Assert.Empty(Host.Errors);
				// An XPDialogue without its prefab hierarchy reports exactly this one error
				// instead of throwing.
				new GameObject("Bare").AddComponent<XPDialogue>();
				world.Step();
				Assert.Equal(new[] { "cannot find xp list" }, Host.Errors);
			}
		}

		[Fact]
		public void APopupShowsItsContentAloneAndDestroysItselfAfterItsDuration()
		{
			using (var world = Started())
			{
				// The second popup replaces the first, so only one PopupMessage child remains and
				// it shows the second text.
				GameManager.Instance.ShowPopupMessage("Goal", "Well kicked", "Sprites/none");
				world.Step();
				GameManager.Instance.ShowPopupMessage("Coins", "+50", "Sprites/none");
				world.Step();
				var popups = Canvas.GetComponentsInChildren<PopupMessage>();
				Assert.Single(Canvas.Cast<Transform>(), t => t.name.StartsWith("PopupMessage"));
				Assert.Equal("+50", popups[0].Message.text);

				// Duration is lowered to 50 and 80 ms pass before the next frame, after which the
				// Canvas is empty because the popup has destroyed itself.
				popups[0].Duration = 50;
				Thread.Sleep(80);
				world.Step();
				Assert.Empty(Canvas.Cast<Transform>());
			}
		}

		[Fact]
		public void AudioOffMutesTheSourcesAndIsReadBackOnTheNextStart()
		{
			// A temporary folder outside both worlds keeps the first world's files, because each
			// world deletes its own folder when disposed.
			string saved = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			using (var world = Started())
			{
				var ui = new GameObject("Audio").AddComponent<UnityEngine.UI.Toggle>();
				// The game's Toggle sits beside Unity's UI Toggle; turning isOn off and then
				// clicking mutes every AudioSource under AudioManager.
				var toggle = ui.gameObject.AddComponent<Toggle>();
				toggle.Property = "Audio";
				ui.isOn = false;
				toggle.onClick();
				Assert.True(AudioManager.Instance.GetComponentsInChildren<AudioSource>().All(s => s.mute));
				// Quitting and then stepping one frame gives the game a chance to write its
				// settings before the folder is copied.
				Application.Quit();
				world.Step();
				Copy(world.Folder, saved);
			}
			using (var world = new GameWorld())
			{
				// The files are copied before Start, so the second world reads the saved setting
				// on launch and all four sources come up muted.
				Copy(saved, world.Folder);
				world.Start();
				world.Step();
				var sources = AudioManager.Instance.GetComponentsInChildren<AudioSource>();
				Assert.Equal(4, sources.Length);
				Assert.True(sources.All(s => s.mute));
			}
			Directory.Delete(saved, true);
		}

		/// <summary>
		/// Recreates each file under to by replacing the from prefix, keeping subfolders and
		/// overwriting existing files; for example /a/x/y.txt copied from /a lands at to +
		/// /x/y.txt.
		/// </summary>
		static void Copy(string from, string to)
		{
			foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
			{
				string d = to + f.Substring(from.Length);
				Directory.CreateDirectory(Path.GetDirectoryName(d));
				File.Copy(f, d, true);
			}
		}
	}
}
