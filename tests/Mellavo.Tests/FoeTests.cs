/*
 * Checks foe behaviour and how levels follow one another. The tests cover grunts waking and
 * striking, patrols that end at gaps, the three boss cycles, and the gate that opens only after
 * the boss dies. They also cover the move from a won level to the next level or back to the title,
 * and the level generator itself. A test chooses its level through the save string it hands to
 * Run, because the title starts on the saved level and Enter plays it. The last test calls
 * LevelGen.Make by reflection and compares two calls for each level.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Mellavo.Tests
{
    public class FoeTests
    {
        [Theory]
        [InlineData(0, 13)] // leaper: leaps onto the reaper
        [InlineData(1, 16)] // samurai: slashes
        [InlineData(2, 10)] // archer: shoots an arrow
        public void AGruntWakesNearTheReaperTelegraphsAndAttacks(int type, float damage)
        {
            using var run = new Run();
            // The reaper starts 700 to the foe's right, and ten frames there leave the foe
            // unaware, so whether it wakes depends on distance.
            var foe = run.Only(e => e["Type"] == type, 700);
            run.Frames(10);
            Assert.False(foe.Get<bool>("Aggro"));
            run.Place(foe["X"] + 450);
            bool warned = false;
            // The loop runs for up to 300 frames and stops as soon as the reaper's health falls.
            // Along the way it notes whether the foe ever showed State 1, its telegraph.
            for (int i = 0; i < 300 && run.P["Health"] == 100; i++) { run.Frames(1); warned |= foe["State"] == 1; }
            Assert.True(warned);
            // Each type's blow costs its own damage, for example 100 - 16 = 84 for the samurai,
            // and the hit leaves Inv above 0.
            Assert.Equal(100 - damage, run.P["Health"]);
            Assert.True(run.P["Inv"] > 0);
        }

        [Fact]
        public void AGruntNeverWalksPastTheGapThatEndsItsPatrol()
        {
            using var run = new Run();
            var foe = run.Only(e => e["Type"] == 1 && e["X"] > 5000, 0); // at 5906, patrol up to the gap at 6345
            run.Place(6500, 430); // on the log over the gap
            run.Seconds(4);
            // After four seconds the samurai is between 6250 and 6315, at least 30 short of the
            // gap edge, and the reaper held on the log is still alive.
            Assert.InRange(foe["X"], 6250, 6345 - 30);
            Assert.Equal("play", run.State);
        }

        [Theory]
        [InlineData("0", new[] { "wave" }, new[] { 0, 1, 2, 3 })]        // Oni Warlord: slams, and a leap every third attack
        [InlineData("1", new[] { "orb" }, new[] { 0, 1, 3, 4, 5 })]      // Wraith Lord: orb fans, and vanish and strike
        [InlineData("2", new[] { "pillar", "wave" }, new[] { 0, 1, 2, 3 })] // Fire Shogun: fire pillars, waves and a leap
        public void EachBossRunsItsOwnCycle(string save, string[] shots, int[] states)
        {
            using var run = new Run(save);
            var boss = run.Only(e => e.Get<bool>("Boss"), -500);
            run.P["Inv"] = 999;
            var seenShots = new SortedSet<string>(); var seenStates = new SortedSet<int>();
            // 660 frames is eleven seconds, enough for at least three attacks, as Cnt confirms.
            for (int i = 0; i < 660; i++)
            {
                run.Place(boss["X"] - 500); // the reaper keeps away, so that shots live long enough to be seen
                run.Frames(1);
                seenStates.Add((int)boss["State"]);
                foreach (var p in run.Proj) seenShots.Add(p.Get<string>("Key"));
            }
            Assert.Equal(int.Parse(save), boss["Kind"]);
            Assert.True(boss["Cnt"] >= 3);
            // SortedSet enumerates in order, so each expected array must be sorted for this
            // sequence comparison: "pillar" comes before "wave", and states are ascending.
            Assert.Equal(shots, seenShots);
            // The states must match exactly, so the Wraith Lord never enters state 2 and the other
            // two bosses never reach 4 or 5.
            Assert.Equal(states, seenStates);
        }

        [Fact]
        public void TheGateStaysShutUntilTheBossDiesThenTheReaperWins()
        {
            using var run = new Run();
            float gate = run.Lvl["GateX"];
            var boss = run.Only(e => e.Get<bool>("Boss"), -100);
            run.P["Inv"] = 99;
            run.Place(gate - 150);
            run.Seconds(1, Keys.D);
            // While the boss lives, the reaper walking right from 150 short of the gate stops 90
            // short of GateX.
            Assert.Equal(gate - 90, run.P["X"]);
            Assert.Equal("play", run.State);
            boss["Hp"] = 1;
            run.Place(boss["X"] - 100);
            run.Press(Keys.J);
            run.Frames(10);
            Assert.True(run.Me.Get<bool>("bossDead"));
            Assert.Equal("BOSS DEFEATED - THE SOUL GATE OPENS", run.Me.Get<string>("banS"));
            run.Place(gate - 150);
            run.Seconds(1, Keys.D);
            Assert.Equal("win", run.State);
            // Winning level 0 writes "1" to the save file, the index of the next level.
            Assert.Equal("1", File.ReadAllText(Run.SaveFile));
        }

        /// <summary>
        /// Skips the fight by clearing the foes and setting bossDead directly, then walks into the
        /// gate from 30 short. seconds also sets how long the win screen has been showing.
        /// </summary>
        static void ReachTheOpenGate(Run run, float seconds)
        {
            run.Foes.Clear();
            run.Me.Set("bossDead", true);
            run.Place(run.Lvl["GateX"] - 30);
            run.Seconds(seconds, Keys.D);
        }

        [Fact]
        public void AfterAWinEnterLoadsTheNextLevel()
        {
            using var run = new Run();
            ReachTheOpenGate(run, .2f);
            Assert.Equal("win", run.State);
            // Enter is ignored this soon after the win; one second later it loads level 1.
            run.Press(Keys.Enter); // too soon
            Assert.Equal("win", run.State);
            run.Seconds(1);
            run.Press(Keys.Enter);
            Assert.Equal("play", run.State);
            Assert.Equal(1, run.Me.Get<int>("lv"));
            Assert.Equal("HAUNTED GRAVEYARD", run.Lvl.Of("ThemeData").Get<string>("Name"));
        }

        [Fact]
        public void AfterTheLastLevelTheJourneyEndsAndStartsOver()
        {
            using var run = new Run("2");
            // 1.2 seconds is enough for Enter to be accepted at once. After the last level it
            // leads to the end screen and resets the save to "0".
            ReachTheOpenGate(run, 1.2f);
            run.Press(Keys.Enter);
            Assert.Equal("end", run.State);
            Assert.Equal("0", File.ReadAllText(Run.SaveFile));
            run.Press(Keys.Enter);
            Assert.Equal("title", run.State);
            Assert.Equal(0, run.Me.Get<int>("lv"));
            Assert.Equal("BLOOD MOON FOREST", run.Lvl.Of("ThemeData").Get<string>("Name"));
        }

        [Fact]
        public void LevelsAreSeededThemedAndPatrolsStopAtGaps()
        {
            var make = typeof(Game1).Assembly.GetType("Mellavo.LevelGen").GetMethod("Make");
            var themes = new[] { "BLOOD MOON FOREST", "HAUNTED GRAVEYARD", "BURNING TEMPLE" };
            for (int n = 0; n < 3; n++)
            {
                var a = new R(make.Invoke(null, new object[] { n }));
                // Two calls with the same number must give the same foe positions and the same
                // gaps.
                var b = new R(make.Invoke(null, new object[] { n }));
                var foes = a.List("Foes");
                var gaps = a.Get<List<Vector2>>("Gaps");
                Assert.Equal(foes.Select(f => f["X"]), b.List("Foes").Select(f => f["X"]));
                Assert.Equal(gaps, b.Get<List<Vector2>>("Gaps"));
                Assert.Equal(themes[n], a.Of("ThemeData").Get<string>("Name"));
                Assert.Equal(n, a["Num"]);
                // The first checkpoint lies before every foe, and the boss is last, furthest right
                // and short of the gate.
                Assert.True(a.Get<List<float>>("Checks")[0] < foes.Min(f => f["X"]));
                Assert.True(foes.Last().Get<bool>("Boss"));
                Assert.Equal(foes.Max(f => f["X"]), foes.Last()["X"]);
                Assert.True(foes.Last()["X"] < a["GateX"]);
                foreach (var f in foes)
                {
                    Assert.InRange(f["X"], f["MinGap"], f["MaxGap"]);
                    // Each gap runs from its X to its Y. Every foe stands within its MinGap to
                    // MaxGap span, and no gap overlaps that span.
                    Assert.All(gaps, g => Assert.True(g.Y <= f["MinGap"] || g.X >= f["MaxGap"]));
                }
                // Each gap's start is some foe's MaxGap and its end is some foe's MinGap, so
                // patrol bounds are the gap edges themselves.
                Assert.All(gaps, g => Assert.True(foes.Any(f => f["MaxGap"] == g.X) && foes.Any(f => f["MinGap"] == g.Y)));
            }
        }
    }
}
