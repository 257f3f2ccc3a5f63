/*
 * Play-through tests build a Unity scene in code and drive the game through its event bus,
 * checking the raised events, the UI texts and sprites, object positions and stored stats. Scene
 * creates the Game world with a ballcount preset, lays out the stadium objects and wires the game
 * components to them, and Dispose tears the world down. Time advances only through W.Step and
 * Until, and input comes from Host.SetMouse, with Drag playing a scripted swipe frame by frame.
 * The last few tests use a bare GameWorld to exercise one component on its own. Every test ends by
 * asserting that Host.Errors is empty, except the malformed-event test, which expects exactly
 * three errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelbeTia.Utils;
using CalteTro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class SessionTests
    {
        // The Game scene's objects a session uses; a missing object field gets the scene object of its name or a new part.
        sealed class Scene : IDisposable
        {
            public readonly GameWorld W = new GameWorld();
            public readonly GameObject Root, Goal, BallAt;
            public readonly Ball Ball;
            /// <summary>
            /// The last path segment becomes both name and tag, and the parent is looked up under
            /// Root by the rest of the path, so a parent such as "BallRoot/BallPosition" must be
            /// added before its children.
            /// </summary>
            public GameObject Add(string path, Vector3 position, Vector3 scale, params Type[] types)
            {
                int slash = path.LastIndexOf('/');
                var go = new GameObject(path.Substring(slash + 1)) { tag = path.Substring(slash + 1) };
                go.transform.SetParent(slash < 0 ? Root.transform : Root.transform.Find(path.Substring(0, slash)));
                go.transform.position = position;
                go.transform.localScale = scale;
                foreach (Type t in types)
                    go.AddComponent(t);
                return go;
            }

            public GameObject Add(string path, params Type[] types) => Add(path, Vector3.zero, Vector3.one, types);
            /// <summary>
            /// Fills only the public UnityEngine.Object fields still null after AddComponent. It
            /// first looks for a direct child of go with the field's name, then for a direct child
            /// of Root, so a component should be wired after the objects it refers to exist.
            /// </summary>
            public T Wire<T>(GameObject go) where T : Component
            {
                var c = go.AddComponent<T>();
                foreach (var f in typeof(T).GetFields().Where(f => f.GetValue(c) == null && typeof(Object).IsAssignableFrom(f.FieldType)))
                {
                    var part = (go.transform.Find(f.Name) ?? Root.transform.Find(f.Name))?.gameObject;
                    if (part == null)
                    {
                        part = new GameObject(f.Name);
                        part.transform.SetParent(go.transform, false);
                        // A GameObject field gets a stand-alone child with mesh, sprite, animation
                        // and text-mesh components, so any of them can be read from it; a
                        // component field gets just that component.
                        foreach (Type t in f.FieldType == typeof(GameObject) ? new[] { typeof(MeshRenderer), typeof(SpriteRenderer), typeof(Animation), typeof(TextMesh) } : new[] { f.FieldType })
                            part.AddComponent(t);
                    }
                    f.SetValue(c, f.FieldType == typeof(GameObject) ? (object)part : part.GetComponent(f.FieldType));
                }
                return c;
            }

            public Scene(string balls = null)
            {
                var reg = new RegistryManager(null, null, null, W.Folder);
                // The ballcount string is saved to the registry before the world starts: the tests
                // see "2" as 2 lives and "many" as 10.
                reg.SetLocalProperty("GameScene", "BallCount", balls);
                reg.SaveSession();
                W.Start("Game");
                Root = new GameObject("Stadium");
                Add("Pitch", new Vector3(0, 0, 50), new Vector3(100, 0, 200), typeof(MeshRenderer), typeof(Pitch));
                Add("BallAnno", Vector3.zero, new Vector3(0, 1, 0), typeof(MeshRenderer));
                Goal = Add("Goal", new Vector3(0, 15, 40), new Vector3(5.6f, 24, 1), typeof(MeshRenderer), typeof(Goal));
                Add("CameraRig", typeof(CameraPath));
                Wire<TeeStand>(Add("TeeStand", Vector3.zero, Vector3.one * 0.3f, typeof(MeshRenderer)));
                Add("BallRoot");
                BallAt = Add("BallRoot/BallPosition");
                // Add tagged it "BallPosition", so the tag is reset to "Ball" here.
                BallAt.tag = "Ball";
                Add("BallRoot/BallPosition/BallMesh", Vector3.zero, Vector3.one * 0.3f, typeof(MeshRenderer));
                Add("BallRoot/BallTrail", typeof(TrailRenderer));
                // Each entry is a view name followed by its position; the text after the first
                // space is parsed as the vector, and the FlyCamView entry is nested under the ball
                // position.
                foreach (var view in new[] { "IntroCamView 0 30 -30", "IdleCamView 0 3 -6", "GoalCamView 0 10 60", "CoinsCamView 0 10 10", "BallRoot/BallPosition/FlyCamView 0 1 -3" })
                    Add(view.Split(' ')[0], Utilities.ParseVector3(view.Substring(view.IndexOf(' '))), Vector3.one);
                // Wired only after the ball's position, mesh and trail children exist, so those
                // fields find the real objects.
                Ball = Wire<Ball>(Root.transform.Find("BallRoot").gameObject);
                // No pause after a score by default; the goal-zone test sets it back to 200 to
                // measure that pause.
                Ball.StopDelayOnScore = 0;
                Wire<Points>(Goal);
                Add("Swipe", typeof(Swipe));
                Wire<Lives>(Add("Lives", typeof(Animation)));
                Wire<MyScore>(Add("MyScore", typeof(Animation)));
                Add("CoinsText", typeof(Text), typeof(Animation));
                Wire<ShotMessage>(Add("ShotMessage", typeof(Image), typeof(Animation)));
            }

            public void Dispose() => W.Dispose();
            /// <summary>
            /// Reads the Text component of the child named "Text" under the named object.
            /// </summary>
            public string Text(string name) => GameObject.Find(name + "/Text").GetComponent<Text>().text;
            public int Count(string name) => W.Raised.Count(e => e.EventName == name);
            public string Last(string name) => W.Raised.LastOrDefault(e => e.EventName == name)?.EventParameter;
            /// <summary>
            /// StepUntil's result is asserted true, so a wait that never succeeds fails the test.
            /// </summary>
            public void Until(Func<bool> done) => Assert.True(W.StepUntil(done));
            public void Until(string name, int count = 1) => Until(() => Count(name) >= count);
            public void Shoot(string shot, string until = "ShotEnd", string wind = "0 0 0")
            {
                // The count is taken before raising, so waiting for n + 1 needs an event from this
                // shot and not an earlier one.
                int n = Count(until);
                W.Raise("SetWind", wind);
                W.Raise("TakeShot", shot);
                Until(until, n + 1);
            }

            // Where the ball was before it stopped (the next shot resets it), and its top height.
            public Vector3 Fly(out float top)
            {
                int n = Count("BallStopped");
                Vector3 last = Vector3.zero;
                float high = 0;
                // high starts at 0 and only grows, so the "< 0" test is never true and the clause
                // only records the position and peak height on each step. Because || stops at a
                // new BallStopped, last keeps the position from the step before the stop.
                Until(() => Count("BallStopped") > n || (high = Math.Max(high, (last = BallAt.transform.position).y)) < 0);
                top = high;
                return last;
            }
        }

        static void Near(Vector3 a, Vector3 b) => Assert.True((a - b).magnitude < 0.01f, a + " " + b);

        /// <summary>
        /// Runs moves + 2 frames of 1/30 s at x = 360. Y moves by step up to the final value and
        /// then holds, and the button is released on the last frame; for example Drag(100, 30, 12)
        /// presses from 100 to 460 over 13 frames and releases at 460.
        /// </summary>
        static void Drag(float fromY, float step, int moves)
        {
            for (int i = 0; i <= moves + 1; i++)
            {
                Host.SetMouse(360, fromY + step * Math.Min(i, moves), i <= moves);
                Host.Step(1f / 30);
            }
        }

        [Fact]
        public void SessionPansInThenASwipedGoalAndAMissShowTheResultAndPlayAgainRestarts()
        {
            using (var s = new Scene("2"))
            {
                s.W.Step();
                Assert.Equal("2", s.Text("Lives"));
                s.Until("ShotBegin");
                Assert.Equal("IntroCamView", s.Last("SwitchCamera"));
                // The intro pan ends with the camera at the IdleCamView position, (0, 3, -6).
                Near(Camera.main.transform.position, new Vector3(0, 3, -6));
                var order = s.W.Raised.Select(e => e.EventName).ToList();
                Assert.True(order.IndexOf("PanningEnd") < order.IndexOf("SetWind") && order.IndexOf("SetWind") < order.IndexOf("ShotBegin"));
                s.W.Raise("SetWind", "0 0 0");
                s.W.Step(3);
                // A downward drag from 600 to 240 must not take a shot.
                Drag(600, -30, 12);
                Assert.False(s.W.WasRaised("TakeShot"));
                Drag(100, 30, 12);
                Drag(100, 30, 12);
                // After the two upward drags, exactly one shot is taken and a spin is set.
                Assert.True(s.Count("TakeShot") == 1 && s.W.WasRaised("SetSpin"));
                s.Until("ShotEnd");
                Assert.Equal("500", s.Last("AddScore"));
                s.Shoot("1 0.5 0.5");
                Assert.Equal("missed", GameObject.Find("ShotMessage").GetComponent<Image>().sprite.name);
                Assert.Equal("500 0", s.Text("MyScore") + " " + s.Text("Lives"));
                s.Until("SessionResultBegin");
                s.W.Step();
                var result = Object.FindObjectOfType<SessionDialogue>();
                // Worked numbers: one goal in two shots shows 1/2 and 50%, no target was hit
                // (0/0), and the score stays 500.
                Assert.Equal("500 1/2 0/0 50%", string.Join(" ", new[] { result.MyScore, result.ShotsScored, result.TargetHit, result.TotalAccuracy }.Select(t => t.text)));

                s.W.Raise("PlayAgain");
                s.W.Step();
                Assert.Null(Object.FindObjectOfType<SessionDialogue>());
                // Play again resets the score, restores the 2 lives and leaves the stored shot
                // total at "0".
                Assert.Equal("0 2 0", s.Text("MyScore") + " " + s.Text("Lives") + " " + RegistryManagerUnity.Instance.GetLocalProperty("stats", "shots-total"));
                // Three ShotBegin events in all: the two shots of the first session and the first
                // of the new one.
                s.Until("ShotBegin", 3);
                Assert.Empty(Host.Errors);
            }
        }

        [Fact]
        public void AShotFliesUnderGravityWindAndSpinAndBouncesToAStop()
        {
            using (var s = new Scene())
            {
                var tee = GameObject.Find("TeeStand").GetComponent<TeeStand>();
                s.Until("ShotBegin");
                float top;
                // Waits only for TakeShot, so the tee and the ball can be checked at the start of
                // the flight; the wind is "1 0 0".
                s.Shoot("0 0 0", "TakeShot", "1 0 0");
                s.W.Step(5);
                Assert.True(tee.transform.position.z > 0.1f && s.BallAt.transform.position.z > 1);
                Vector3 stop = s.Fly(out top);
                // The ball must carry past the goal line at z 40, drift to positive x with the
                // wind, rise above 3 and finish near the ground.
                Assert.True(stop.z > 40 && stop.x > 1 && top > 3 && stop.y < 1, stop + " " + top);
                Assert.False(s.W.WasRaised("Goal") || s.W.WasRaised("PitchExit"));

                s.Shoot("0 0 0", "TakeShot");
                // With no wind, spin raised after the shot has to curve the ball to negative x.
                s.W.Raise("SetSpin", "1");
                Assert.True(s.Fly(out top).x < -1);
                Assert.Empty(Host.Errors);
            }
        }

        [Fact]
        public void GoalZonesPostsBarMultiplierPanelsAndCoins()
        {
            using (var s = new Scene())
            {
                var p = s.Goal.GetComponent<Points>();
                // Restores a delay after a score, which the stopwatch check below times as at
                // least 150 ms for each goal.
                s.Ball.StopDelayOnScore = 200;
                s.Until("ShotBegin");
                int coins = AccountManagerUnity.Instance.Coins;
                var seen = new List<string>();
                foreach (var pan in new[] { "0", "-0.0477", "-0.0874", "bar", "0" })
                {
                    string hit = pan == "-0.0874" || pan == "bar" ? "DeflectBall" : "Goal";
                    // The "bar" case raises the goal to y 36.4 and shoots straight ahead, so the
                    // ball meets the bar and does not go in.
                    s.Goal.transform.position = new Vector3(0, pan == "bar" ? 36.4f : 15, 40);
                    s.Shoot((pan == "bar" ? "0" : pan) + " 0.5 0.5", hit);
                    var clock = System.Diagnostics.Stopwatch.StartNew();
                    // Records the hit's first ';'-separated field, the score text and the three
                    // Points sprite names; string.Join turns a null sprite name into an empty
                    // field, which gives the trailing spaces in the expected strings.
                    seen.Add(string.Join(" ", new[] { s.Last(hit).Split(';')[0], s.Text("MyScore") }.Concat(new[] { p.Panel, p.Score, p.Accumulator }.Select(go => go.GetComponent<SpriteRenderer>().sprite?.name))));
                    s.Until("ShotEnd", seen.Count);
                    Assert.True(hit == "DeflectBall" || clock.ElapsedMilliseconds >= 150);
                }
                // Worked numbers: 500, then +200 (a 100 score doubled) to 700, two deflections
                // leave 700, and a final 500 gives "1,200".
                Assert.Equal(new[] { "high_scoreX1 500 HighScorePanel 500_Score ", "low_scoreX2 700 LowScorePanel 100_Score x2", "1 1 -1 700   ", "1 1 -1 700   ", "high_scoreX1 1,200 HighScorePanel 500_Score " }, seen);
                Assert.Equal("2 3", s.Count("DeflectBall") + " " + s.Count("Goal"));
                Assert.Equal("Scored Scored Missed Missed Scored", string.Join(" ", s.W.Raised.Where(e => e.EventName == "Scored" || e.EventName == "Missed").Select(e => e.EventName)));
                s.Until("AddCoins", 3);
                // Three AddCoins events add 6 coins in all, and the CoinsText label shows the new
                // balance.
                Assert.Equal(coins + 6, AccountManagerUnity.Instance.Coins);
                Assert.Equal((coins + 6).ToString(), GameObject.FindWithTag("CoinsText").GetComponent<Text>().text);
                Assert.Empty(Host.Errors);
            }
        }

        [Fact]
        public void ABonusCrossedAddsItsScoreOrBallsAndCoins()
        {
            using (var s = new Scene("2"))
            {
                s.Add("Bonus", Vector3.zero, Vector3.one * 20, typeof(SpriteRenderer));
                var target = s.Wire<Target>(s.Add("Target", new Vector3(0, 10, 20), new Vector3(12.8f, 12.8f, 1), typeof(MeshRenderer)));
                s.Until("ShotBegin");
                foreach (var kind in new[] { target.PrecisionTarget, target.ShotTarget })
                {
                    // Raises ShotBegin again and again until the bonus sprite shows the wanted
                    // kind, so each kind is hit exactly once.
                    while (target.Bonus.GetComponent<SpriteRenderer>().sprite?.name != kind)
                        s.W.Raise("ShotBegin");
                    s.Shoot("0 0.5 0.5");
                }
                Assert.Equal(2, s.Count("TargetHit"));
                Assert.Contains(s.W.Raised, e => e.EventName == "AddScore" && e.EventParameter == "5000");
                // Lives shows 2 again after the hit that grants balls, matching the last AddBall
                // parameter.
                Assert.Equal("2 2", s.Last("AddBall") + " " + s.Text("Lives"));
                Assert.Equal("2", RegistryManagerUnity.Instance.GetLocalProperty("stats", "targets"));
                // Ten coin clones are counted across the whole scene.
                Assert.Equal(10, Object.FindObjectsOfType(typeof(Transform)).Count(t => ((Transform)t).name == "Coin(Clone)"));
                Assert.Empty(Host.Errors);
            }
        }

        [Fact]
        public void MetersShowWindAndDistanceAndAColliderOrThePitchEdgeEndsTheFlight()
        {
            using (var s = new Scene())
            {
                var wind3 = s.Wire<WindMeter3D>(s.Add("WindMeter3D"));
                var distance = s.Wire<DistanceMeter3D>(s.Add("DistanceMeter3D"));
                var arrow = s.Add("WindDirection");
                s.Add("WindStrength", typeof(Image));
                s.Wire<WindMeter2D>(s.Add("WindMeter2D"));
                // Collider here is the component with the Deflection setting; ForwardBack makes a
                // wall across the path at z 20.
                s.Add("Wall", new Vector3(0, 10, 20), new Vector3(40, 40, 1), typeof(MeshCollider)).AddComponent<Collider>().Deflection = Collider.DeflectionType.ForwardBack;
                var flash = s.Wire<Flash>(s.Add("Flash"));
                s.Until("ShotBegin");
                Assert.Equal("43m", distance.Meters.GetComponent<TextMesh>().text);
                s.W.Raise("SetWind", "0.5 0 0");
                // A wind of "0.5 0 0" has to read as 40 km/h and turn both direction arrows so
                // their up axis points along +x.
                Assert.Equal("40 km/h", wind3.Strength.GetComponent<TextMesh>().text);
                Near(wind3.Direction.transform.localRotation * Vector3.up, Vector3.right);
                Near(arrow.transform.rotation * Vector3.up, Vector3.right);
                Assert.Equal("wind2", GameObject.Find("WindStrength").GetComponent<Image>().sprite.name);

                s.Shoot("0 0.5 0.5", "ShotEnd", "0.5 0 0");
                Assert.True(s.Last("DeflectBall") == "1 1 -1" && s.W.WasRaised("PitchExit") && !s.W.WasRaised("Goal"));
                // The flash lands within 5 units of the centre line but off it.
                Assert.True(Math.Abs(flash.transform.position.x) <= 5 && flash.transform.position.x != 0);
                Assert.Empty(Host.Errors);
            }
        }

        [Fact]
        public void EachTutorialMessageAppearsOnceAtItsCount()
        {
            using (var s = new Scene("7"))
            {
                s.Ball.MaxBounceCount = 1;
                AccountManagerUnity.Instance.Coins = 10;
                var seen = new Dictionary<string, int>();
                var names = new[] { "ShopMessage", "ShotsMessage", "WindMessage", "CountDownMessage" };
                // The query is lazy, so each use re-reads the Canvas's current children, with any
                // "(Clone)" suffix removed.
                var canvas = GameObject.FindWithTag("Canvas").transform.Cast<Transform>().Select(t => t.name.Replace("(Clone)", ""));
                s.Until("ShotBegin");
                for (int shot = 1; shot <= 7; shot++)
                {
                    // Keeps the ShotBegin count at which each message is first seen and ignores
                    // later sightings.
                    foreach (var name in names.Where(n => canvas.Contains(n) && !seen.ContainsKey(n)))
                        seen[name] = s.Count("ShotBegin");
                    s.Shoot("1 0 0");
                }
                // The messages first appear before shots 1, 2, 4 and 6.
                Assert.Equal(new[] { 1, 2, 4, 6 }, names.Select(n => seen[n]));
                // Exactly four matching children remain, so each message was shown only once.
                Assert.Equal(4, canvas.Count(names.Contains));
                Assert.Empty(Host.Errors);
            }
        }

        [Fact]
        public void SwipeExHoldsThenSwipesAShotThenTweaksItsSpin()
        {
            using (var world = new GameWorld())
            {
                var ex = new GameObject("SwipeEx").AddComponent<SwipeEx>();
                ex.HoldMsec = 1;
                ex.SwipeMsec = ex.TweakMsec = 0;
                world.Step();
                world.Raise("SwipeOn");
                Host.SetMouse(360, 100, true);
                world.Step();
                // The 5 ms sleep is longer than the 1 ms hold, so the next step counts one hold.
                System.Threading.Thread.Sleep(5);
                world.Step();
                Assert.Equal(1, ex.Hold);
                Host.SetMouse(360, 740, true);
                world.Step();
                Assert.Equal("0 1 0.5", world.Raised.Last(e => e.EventName == "TakeShot").EventParameter);
                Host.SetMouse(500, 800, true);
                world.Step();
                // The move to (500, 800) after the shot has to raise a spin parameter below -0.9.
                Assert.True(float.Parse(world.Raised.Last().EventParameter) < -0.9f);
                Assert.Empty(Host.Errors);
            }
        }

        [Fact]
        public void APressOnTheFrameSwipeTurnsOnStillSwipesAShot()
        {
            using (var world = new GameWorld())
            {
                new GameObject("Swipe").AddComponent<Swipe>();
                world.Step();
                world.Raise("SwipeOn");
                // Drag presses on its first frame, right after SwipeOn is raised.
                Drag(100, 30, 12);
                Assert.Equal(1, world.Raised.Count(e => e.EventName == "TakeShot"));
                Assert.Empty(Host.Errors);
            }
        }

        [Fact]
        public void ACameraMoveGoesStraightAtTheSpeedItsEventGivesUnderACommaCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            using (var world = new GameWorld())
            {
                var camera = new GameObject("Main Camera") { tag = "MainCamera" };
                new GameObject("CameraRig").AddComponent<CameraPath>().transform.SetParent(new GameObject("Stadium").transform);
                new GameObject("From") { tag = "From" }.transform.position = new Vector3(0, 0, -10);
                new GameObject("To") { tag = "To" }.transform.position = new Vector3(10, 0, 0);
                world.Step();
                try
                {
                    // Under de-DE, a comma is the decimal separator, so the "0.25" speed must
                    // still be read as a quarter.
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                    world.Raise("SwitchCamera", "From");
                    world.Raise("SetCameraSpeed", "0.25");
                    world.Raise("MoveCamera", "To");
                    world.Step(2, 1f);
                }
                finally
                {
                    // Restored in finally so the culture does not leak into later code on this
                    // thread.
                    System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                }
                // Worked numbers: two steps of 1 second at 0.25 cover half the straight line from
                // (0, 0, -10) to (10, 0, 0), which is (5, 0, -5).
                Near(camera.transform.position, new Vector3(5, 0, -5));
                Assert.Empty(Host.Errors);
            }
        }

        [Fact]
        public void MalformedEventsAreLoggedAndPlayAgainWaitsForTheSessionEnd()
        {
            using (var s = new Scene("many"))
            {
                s.Until("ShotBegin");
                Assert.Equal("10", s.Text("Lives"));
                s.W.Raise("PlayAgain");
                s.W.Raise("TakeShot", "left");
                s.W.Raise("SetBall", "x");
                s.W.Raise("Goal", "high_scoreX1;1");
                // PlayAgain raised mid-session must not start a second setup.
                Assert.Equal(1, s.Count("SessionSetupBegin"));
                Assert.Equal("10", s.Text("Lives"));
                Assert.True(s.W.WasRaised("StopBall") && !s.W.WasRaised("AddScore"));
                // Each of the three malformed parameters is logged once as an error.
                Assert.Equal(3, Host.Errors.Count);
            }
        }
    }
}
