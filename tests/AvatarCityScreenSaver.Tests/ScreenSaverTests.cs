/*
 * Each test runs Game1 through GameTest.Play and then checks what the game printed (sound cues,
 * sprites, meshes, pad vibration, Guide calls) or private fields read by reflection. Pictures
 * holds one picture per pad line, so pictures[i] shows the screen after line i. The iterator tests
 * (Traffic, Meeting, Horn, RunOver, Rain) hand lines over one at a time, and their code between
 * yields runs while the game waits for its next line. That lets them look at Pictures and the
 * walkers mid-run. GameTest's constructor sets up trial mode, signing out and the odds, so a test
 * that needs other settings changes them before calling Play.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace AvatarCityScreenSaver.Tests
{
    /// <summary>
    /// One test a thing the screen saver does, through Game1 as the program runs it.
    /// </summary>
    public class ScreenSaverTests : GameTest
    {
        [Fact]
        public void Start_ProgramLoadsContentPlaysTheCityAndShowsTheTrialMenu()
        {
            // The assembly's entry point is invoked with no arguments, so startup runs the
            // program's own path, content loading included, and not a bare Game.Run.
            string printed = Play(new[] { "1" }, () => typeof(Game1).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }));

            Assert.Contains("frame 0: cue CitySounds plays", printed);
            Assert.Contains("sprite TrialMenu", Pictures.Last());
            // After the single line, LineReader returns null, and the last thing printed is "end
            // of input".
            Assert.EndsWith("end of input" + Environment.NewLine, printed);
        }

        [Fact]
        public void Start_FullVersionPoolsTwentyWalkersAndShowsTheFullMenu()
        {
            // This must come before Play, because the GameTest constructor has already switched
            // trial mode on.
            Guide.SimulateTrialMode = false;
            Play("1");

            Assert.Contains("sprite FullMenu", Pictures.Last());
            // After one frame all twenty walkers are still in the pool, so none has been taken out
            // yet.
            Assert.Equal(20, Get<Queue<Walker>>("walkerQueue").Count);
        }

        [Fact]
        public void Menu_AOrStartClosesItAndStartOrBackInTheStreetBringsItBack()
        {
            // The lines alternate between a button press and a plain frame, so the even pictures
            // (0, 2, 4, 6) follow the presses A, Start, Start and Back in turn.
            Play("1 A", "1", "1 Start", "1", "1 Start", "1", "1 Back");

            string[] pictures = Pictures;
            Assert.DoesNotContain("TrialMenu", pictures[0]);
            Assert.Contains("TrialMenu", pictures[2]);
            Assert.DoesNotContain("TrialMenu", pictures[4]);
            Assert.Contains("TrialMenu", pictures[6]);
            // Only the four presses ring the bell; the plain "1" lines between them add none.
            Assert.Equal(4, Regex.Matches(Printed, "cue Bell plays").Count);
        }

        [Fact]
        public void Walkers_ComeWalkOffScreenAndGoBackToThePool()
        {
            // With the runner odds at 1, every walker that comes runs, which speeds up how fast
            // walkers leave the screen.
            Game1.OddsOfRunner = 1;
            // Live is a static count that outlives any one game, so only its increase during this
            // run is compared.
            int renderers = AvatarRenderer.Live;
            // runners cross the screen in seven seconds; with none back in the pool, all twenty would be gone in a minute
            Play("1 A", "3600");

            Assert.Contains("avatar", Pictures.Last());
            Assert.NotEmpty(Get<List<Walker>>("walkers"));
            Assert.NotEmpty(Get<Queue<Walker>>("walkerQueue"));
            // a recycled walker's old avatar is let go: no more renderers are held than there are walkers
            Assert.InRange(AvatarRenderer.Live - renderers, 1, 20);
        }

        [Fact]
        public void Traffic_CarStopsBeforeTheCrosswalkWhileSomeoneCrossesThenDrivesOn()
        {
            // Every walker becomes a crosser, so cars meet someone in the crosswalk early on.
            Game1.OddsOfCrosser = 1;
            Play(Traffic(), Game.Run);
        }

        IEnumerable<string> Traffic()
        {
            yield return "1 A";
            // The wheel's up vector in two pictures one frame apart must differ, which shows that
            // the wheel turns between frames.
            string wheel = Regex.Match(Pictures.Last(), "FDWheel at .* up (.*)").Groups[1].Value;
            yield return "1";
            Assert.NotEqual(wheel, Regex.Match(Pictures.Last(), "FDWheel at .* up (.*)").Groups[1].Value);
            bool stopped = false;
            for (int second = 0; second < 120; second++)
            {
                yield return "60";
                // The captures are the car's x and z, read from a mesh line such as "mesh Car1 at
                // (1, 0, -3.3)".
                Match car = Regex.Match(Pictures.Last(), @"mesh Car\d at \((-?[\d.]+), 0, (-?[\d.]+)\)");
                if (!car.Success)
                {
                    continue;
                }
                // street 1 drives to -X and stops at x = 1, street 2 to +X and stops at x = -1
                float x = float.Parse(car.Groups[1].Value, CultureInfo.InvariantCulture);
                // A car at z = -3.3 gets its x negated, so the stop line reads -1 on both streets
                // and the value grows as the car passes it. For example, a street-1 car at x = 1
                // gives -1, and at x = 0.5 it gives -0.5.
                float beyondStop = car.Groups[2].Value == "-3.3" ? -x : x;
                // The check is exact equality, so it needs the car to sit exactly on the stop line
                // while the red lights show.
                if (!stopped && Pictures.Last().Contains("RedLights") && beyondStop == -1)
                {
                    stopped = true;
                    // Once a car waits, no new crossers come, so the crosswalk can empty and the
                    // lights can change.
                    Game1.OddsOfCrosser = 0;
                }
                if (stopped && Pictures.Last().Contains("GreenLights") && beyondStop > -1)
                {
                    // Ending the iterator makes ReadLine return null, which ends the run and so
                    // the test.
                    yield break;
                }
            }
            // All 120 seconds ran out without both stages being seen, and the message names the
            // stage that failed.
            Assert.Fail(stopped ? "the car never drove on under green lights" : "no car waited at the crosswalk under red lights");
        }

        [Fact]
        public void Meeting_WalkersFacingEachOtherStopEmoteAndTurnBack()
        {
            Play(Meeting(), Game.Run);
        }

        IEnumerable<string> Meeting()
        {
            yield return "1 A";
            // The two walkers start 0.9 apart on the same line and head toward each other, so they
            // meet at once.
            Walker a = AddWalker(new Vector3(-0.45f, 0, 0.5f), w => new MoveToAction(w, new Vector3(10, 0, 0.5f), false));
            Walker b = AddWalker(new Vector3(0.45f, 0, 0.5f), w => new MoveToAction(w, new Vector3(-10, 0, 0.5f), false));
            bool emoted = false;
            // emotes take at most six seconds, and then they are not yet off screen
            for (int i = 0; i < 480; i++)
            {
                yield return "1";
                // The flag records whether both walkers were in PlayAnimationAction in the same
                // frame at any point during the 480 frames.
                emoted |= a.CurrentAction is PlayAnimationAction && b.CurrentAction is PlayAnimationAction;
            }
            Assert.True(emoted, "they stop and emote");
            // The walkers started out heading toward each other, so facing the other way on X
            // means each has turned back.
            Assert.True(a.FacingVector.X < -0.99f && b.FacingVector.X > 0.99f, "then each walks back the way it came");
        }

        [Fact]
        public void Horn_PlaysWhileHeldAndWalkersInTheStreetTurnToTheCar()
        {
            Play(Horn(), Game.Run);

            // The horn cues must appear in this order: start on the press, mid while the button is
            // held, end on release.
            Assert.Matches("cue HornStart plays(.|\n)*cue HornMid plays(.|\n)*cue HornEnd plays", Printed);
        }

        IEnumerable<string> Horn()
        {
            yield return "1 A";
            yield return "1";
            // The walker is placed in the street and sent further away from the crosswalk, so the
            // horn below finds it there.
            Walker walker = AddWalker(new Vector3(0, 0, -3), w => new MoveToAction(w, new Vector3(0, 0, -10), false));
            yield return "1 A";
            // A or B below may be true: a walker that emotes must face the car to within a dot
            // product of 0.99, and otherwise it must be running.
            Vector3 toCar = CarOnScreen.Position - walker.Position;
            toCar.Normalize();
            Assert.True(walker.CurrentAction is PlayAnimationAction
                ? Vector3.Dot(walker.FacingVector, toCar) > 0.99f
                : walker.CurrentAnimation == AnimationID.Running, "the walker emotes at the car, or runs");
            // A is held for 59 more frames, then the plain line releases it, which is when HornEnd
            // should play.
            yield return "59 A";
            yield return "1";
        }

        [Fact]
        public void RunOver_FullVersionCarDrivesThroughAndTheWalkerFallsGetsUpAndWalksOn()
        {
            Guide.SimulateTrialMode = false;
            Play(RunOver(), Game.Run);

            Assert.Contains("cue Thud plays", Printed);
            Assert.Contains("pad One vibrates left 1", Printed);
        }

        IEnumerable<string> RunOver()
        {
            yield return "1 A";
            yield return "1";
            // a walker standing in the car's way, in the crosswalk
            Walker walker = AddWalker(new Vector3(0, 0, CarOnScreen.Position.Z), w => new PlayAnimationAction(w, AnimationID.Yawn), 5);
            // One animation is recorded per frame, so the distinct values keep the order in which
            // each animation first appeared.
            List<AnimationID> animations = new List<AnimationID>();
            for (int i = 0; i < 600; i++)
            {
                yield return "1 B";
                animations.Add(walker.CurrentAnimation);
                // Holding B keeps any car from stopping, so the car drives through the walker
                // instead of waiting.
                Assert.False(CarOnScreen != null && CarOnScreen.IsWaiting, "no car waits while B is held");
            }
            // The five queued yawns are dropped from the list, so what is left is the reaction to
            // being run over, which begins with the fall.
            List<AnimationID> order = animations.Distinct().Where(a => a != AnimationID.Yawn).ToList();
            Assert.Equal(new[] { AnimationID.Fall, AnimationID.Getup, AnimationID.Angry, AnimationID.Walking }, order.Take(4));
        }

        [Fact]
        public void RunOver_TrialPlaysDong()
        {
            // In the trial, B on a car gives the Dong cue in place of a run-over.
            Play("1 A", "1", "1 B");

            Assert.Contains("cue Dong plays", Printed);
        }

        [Fact]
        public void Rain_FullVersionTriggerBringsRainThunderAndRunnersThenBirdsAndCelebration()
        {
            Guide.SimulateTrialMode = false;
            Set("rand", new Random(1));  // some walkers celebrate with these dice; each does by even odds
            Play(Rain(), Game.Run);

            Assert.Matches("cue ThunderStart plays(.|\n)*cue BeginRain plays(.|\n)*cue HeavyRain plays(.|\n)*cue ThunderCrack plays", Printed);
            Assert.Contains("pad One vibrates left 1 right 1", Printed);
            Assert.Matches("cue BeginRain stops(.|\n)*cue Birds plays", Printed);
            Assert.Contains("cue HeavyRain stops", Printed);
        }

        IEnumerable<string> Rain()
        {
            yield return "1 A";
            // Ten seconds without input let walkers come into the street before the rain starts.
            yield return "600";
            List<Walker> walkers = Get<List<Walker>>("walkers");
            // After 20 frames holding the trigger, the Solid overlay has a non-zero alpha and some
            // walker shows surprise.
            yield return "20 RT=1";
            Assert.Matches("sprite Solid at .* alpha [1-9]", Pictures.Last());
            Assert.Contains(walkers, w => w.CurrentAnimation == AnimationID.Confused || w.CurrentAnimation == AnimationID.Shocked);
            // After 31 more frames holding the trigger, every walker in the street runs.
            yield return "31 RT=1";
            Assert.NotEmpty(walkers);
            Assert.All(walkers, w => Assert.Equal(AnimationID.Running, w.CurrentAnimation));
            // For the next 120 frames the rain is held, and the walker count is compared frame by
            // frame, so any walker arriving would fail the check.
            for (int i = 0; i < 120; i++)
            {
                int count = walkers.Count;
                yield return "1 RT=1";
                Assert.True(walkers.Count <= count, "no walker comes in heavy rain");
            }
            // Once the trigger is released, the walkers go back to walking, and at least one of
            // them celebrates or claps.
            yield return "60";
            Assert.All(walkers, w => Assert.Contains(w.CurrentAnimation, new[] { AnimationID.Walking, AnimationID.Celebrate, AnimationID.Clap }));
            // The 600 frames that follow with the trigger held cover the lightning and thunder
            // that the assertions after Play look for.
            Assert.Contains(walkers, w => w.CurrentAnimation != AnimationID.Walking);
            // lightning comes within five seconds of heavy rain, its thunder within two more
            yield return "600 RT=1";
        }

        [Fact]
        public void Rain_NeverComesInTheTrial()
        {
            Play("1 A", "120 RT=1");

            Assert.DoesNotContain("Thunder", Printed);
            // The overlay is printed at full screen with alpha 0, so the trigger had no effect in
            // the trial.
            Assert.Contains("sprite Solid at (0, 0) 1920x1080 alpha 0", Pictures.Last());
        }

        [Fact]
        public void Upsell_TrialBackClosesItStartOpensTheMarketplaceBQuits()
        {
            // The Back presses alternate: the first opens UpSell, the second returns to the menu,
            // and the third opens it again. Start on UpSell asks a signed-out player to sign in,
            // and B quits the game.
            Play("1 Back", "1", "1 Back", "1", "1 Back", "1", "1 Start", "1", "1 B");

            string[] pictures = Pictures;
            Assert.Contains("sprite UpSell", pictures[0]);
            Assert.Contains("sprite TrialMenu", pictures[2]);
            Assert.Contains("Guide shows sign-in", Printed);
            Assert.EndsWith("game exits" + Environment.NewLine, Printed);
        }

        [Fact]
        public void Upsell_FullVersionStartClosesItBackQuits()
        {
            Guide.SimulateTrialMode = false;
            // In the full version, Start closes the upsell, and the second of the two Back presses
            // quits.
            Play("1 Back", "1", "1 Start", "1", "1 Back", "1", "1 Back");

            string[] pictures = Pictures;
            Assert.Contains("sprite AAqUpsell", pictures[0]);
            Assert.Contains("sprite FullMenu", pictures[2]);
            Assert.EndsWith("game exits" + Environment.NewLine, Printed);
        }

        [Fact]
        public void Marketplace_YAsksToSignInThenOpensItPausingTheSoundsWhileTheGuideShows()
        {
            // The player starts signed out, so the first Y press asks them to sign in. The second
            // Y press opens the marketplace for player One.
            Play("1 Y", "1", "1 A", "1", "1 Y");

            // Carriage returns are removed so the "\n" in the pattern matches on every platform.
            // Since "." does not match a line break, the pause must be printed on the line right
            // after the sign-in prompt.
            Assert.Matches("Guide shows sign-in.*\n.*sound category Default pauses(.|\n)*Guide closes\n.*sound category Default resumes", Printed.Replace("\r", ""));
            Assert.Contains("Guide shows the marketplace to player One", Printed);
        }

        [Fact]
        public void LocalizedMenu_IsUsedWhenThereIsOneForTheCulture()
        {
            string localized = Path.Combine(AppContext.BaseDirectory, "Content", "TrialMenu.fr-FR.xnb");
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The French copy is made from the default menu and given the culture suffix, and it
            // is deleted again in the finally block so later tests do not load it.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Content", "TrialMenu.xnb"), localized, true);
            try
            {
                // The culture is set before Play, because the menu is chosen when content loads.
                CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
                Play("1");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                File.Delete(localized);
            }

            Assert.Contains("sprite TrialMenu.fr-FR", Pictures.Last());
        }

        [Fact]
        public void AvatarAnimations_CustomOnesComeFromContentStockOnesFromTheConsole()
        {
            Play("1");
            AvatarAnimationManager animations = Get<AvatarAnimationManager>("animMan");

            // Walking is a custom animator, and its length comes from the content data.
            Assert.Equal(TimeSpan.FromSeconds(1), Assert.IsType<CustomAvatarAnimator>(animations.GetAnimation(AnimationID.Walking, true)).Length);
            Assert.Equal(TimeSpan.FromSeconds(1), animations.GetAnimation(AnimationID.Fall, false).Length);
            Assert.Equal(TimeSpan.FromSeconds(1.5), animations.GetAnimation(AnimationID.Getup, true).Length);
            // Shocked comes from the console as a stock animator, not from content.
            Assert.IsType<StockAvatarAnimator>(animations.GetAnimation(AnimationID.Shocked, false));
        }
    }
}
