/*
 * Checks the reaper's movement on level 1 with every foe removed: running, jumping, landing on a
 * log, falling into a gap, the dash over spikes, spike damage, souls and shrines. Y grows
 * downward, with the ground at Run.G = 600 and the log at 430.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Mellavo.Tests
{
    // Level 1 (BLOOD MOON FOREST): spikes at 1800-2174 under a log at 1877-2097 (y 430) with a soul over it,
    // a gap at 6345-6683.
    public class MoveTests
    {
        [Fact]
        public void RunsAndFacesEitherWay()
        {
            using var run = new Run();
            run.Foes.Clear();
            run.Seconds(.5f, Keys.D);
            Assert.True(run.P["X"] > 400);
            Assert.Equal(1, run.P["Facing"]);
            float x = run.P["X"];
            // The Left arrow runs as D does: 30 frames carry the reaper more than 150 back and
            // turn Facing to -1.
            run.Seconds(.5f, Keys.Left);
            Assert.True(run.P["X"] < x - 150);
            Assert.Equal(-1, run.P["Facing"]);
        }

        [Fact]
        public void JumpsOnceMoreInTheAirButNotAThirdTimeAndLands()
        {
            using var run = new Run();
            run.Foes.Clear();
            run.Press(Keys.Space);
            Assert.True(run.P["VelocityY"] < -700);
            run.Frames(15);
            // Space and W both jump, each setting VelocityY below -700. The second jump comes in
            // mid-air, 15 frames after the first.
            run.Press(Keys.W);
            Assert.True(run.P["VelocityY"] < -700);
            run.Frames(5);
            float vy = run.P["VelocityY"];
            run.Press(Keys.Up);
            // A third jump is refused: after Up, VelocityY only rises under gravity.
            Assert.True(run.P["VelocityY"] > vy);
            run.Seconds(2);
            Assert.True(run.P.Get<bool>("Ground"));
            Assert.Equal(Run.G, run.P["Y"]);
            // Landing puts Y exactly at 600 and resets JumpCount for the next pair of jumps.
            Assert.Equal(0, run.P["JumpCount"]);
        }

        [Fact]
        public void LandsOnALogAndDiesInAGap()
        {
            using var run = new Run();
            run.Foes.Clear();
            run.Place(1980, 300);
            run.Seconds(1);
            Assert.True(run.P.Get<bool>("Ground"));
            Assert.Equal(430, run.P["Y"]);
            // 6500 lies inside the 6345 to 6683 gap. Placed at ground height, below the log, the
            // reaper falls and dies.
            run.Place(6500);
            run.Seconds(1);
            Assert.Equal("dead", run.State);
        }

        [Fact]
        public void ShadowStepDashesUnharmedOverSpikesAndWaitsForItsCooldown()
        {
            using var run = new Run();
            run.Foes.Clear();
            run.Place(1700);
            run.Press(Keys.LeftShift);
            run.Frames(9);
            // Nine frames carry the dash from 1700 past the spikes' start at 1800 without any
            // damage.
            Assert.True(run.P["X"] > 1860);
            Assert.Equal(100, run.P["Health"]);
            run.Press(Keys.RightShift);
            // A second dash with the other Shift key does not start while the cooldown runs.
            Assert.True(run.P["Dash"] <= 0);
        }

        [Fact]
        public void SpikesHurtAndBounceTheReaper()
        {
            using var run = new Run();
            run.Foes.Clear();
            run.Place(1850);
            run.Frames(1);
            // One frame on the spikes costs 30 health and bounces the reaper upward.
            Assert.Equal(70, run.P["Health"]);
            Assert.True(run.P["VelocityY"] < 0);
        }

        [Fact]
        public void ASoulGivesFifteenEnergyOnceUpToAHundred()
        {
            using var run = new Run();
            run.Foes.Clear();
            var souls = run.Lvl.List("Souls");
            run.Place(souls[0]["X"], 430);
            run.Frames(2);
            // A soul adds 15 to the starting 50, and Got stays set, so two more frames there add
            // nothing.
            Assert.Equal(65, run.P["Energy"]);
            Assert.True(souls[0].Get<bool>("Got"));
            run.Frames(2);
            Assert.Equal(65, run.P["Energy"]);
            run.P["Energy"] = 95;
            run.Place(souls[1]["X"], 430);
            run.Frames(2);
            Assert.Equal(100, run.P["Energy"]);
        }

        [Fact]
        public void AShrineHealsAndIsWhereTheReaperRisesAfterDeath()
        {
            using var run = new Run();
            run.Foes.Clear();
            var shrines = run.Lvl.Get<List<float>>("Checks");
            run.P["Health"] = 50;
            run.Place(shrines[1] - 20);
            run.Seconds(.3f, Keys.D);
            // A shrine heals 40, from 50 to 90, and lights its entry in lit. From 80 the next
            // shrine heals only to the cap of 100.
            Assert.Equal(90, run.P["Health"]);
            Assert.True(run.Me.Get<bool[]>("lit")[1]);
            run.P["Health"] = 80;
            run.Place(shrines[2] - 20);
            run.Seconds(.3f, Keys.D);
            Assert.Equal(100, run.P["Health"]);
            run.P["Health"] = 10;
            // With 10 health the 30 spike damage kills. Enter then revives the reaper at the last
            // shrine it lit, with full health.
            run.Place(1850);
            run.Frames(1);
            Assert.Equal("dead", run.State);
            run.Press(Keys.Enter);
            Assert.Equal("play", run.State);
            Assert.Equal(shrines[2], run.P["X"]);
            Assert.Equal(100, run.P["Health"]);
        }
    }
}
