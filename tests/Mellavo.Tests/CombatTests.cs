/*
 * Drives the reaper's four attacks and their energy costs on level 1. Each test builds a fresh
 * game, cuts the foes down with Samurai or clears them, presses keys and reads fields back by
 * name. Press spends two frames, the first with the key held and the second without, and Seconds
 * rounds time to whole 60ths, so every wait is a frame count. Energy starts at 50, as the last
 * test shows, and the energy values asserted here follow from that.
 */
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Mellavo.Tests
{
    // On level 1, with one foe kept: a samurai (type 1, 100 health) unless said otherwise. The reaper faces right.
    public class CombatTests
    {
        /// <summary>
        /// dx places the reaper relative to the kept samurai, so a negative dx puts it on the foe's
        /// left, in front of the right-facing scythe.
        /// </summary>
        static R Samurai(Run run, float dx)
        {
            var foe = run.Only(e => e["Type"] == 1, dx);
            run.P["Inv"] = 99; // its blows must not break the reaper's moves
            return foe;
        }

        [Fact]
        public void TheScytheComboStepsThroughThreeBlowsThatHurtAndKnockBack()
        {
            using var run = new Run();
            var foe = Samurai(run, -120);
            var steps = new int[4];
            for (int i = 0; i < 3; i++)
            {
                run.Press(Keys.J);
                // Combo is read straight after the press, so it names the blow that press began:
                // 0, 1 and 2 for three quick presses.
                steps[i] = (int)run.P["Combo"];
                // Eight frames reach the blow's hit. The first blow takes 12 of the 100 health and
                // pushes the foe right, away from the reaper.
                run.Frames(8);
                if (i == 0)
                {
                    Assert.Equal(88, foe["Hp"]);
                    Assert.True(foe["VelocityX"] > 0);
                }
                run.Frames(10);
            }
            // The first blow is worth 12, so health under 74 means the second and third blows took
            // more than 14 between them.
            Assert.True(foe["Hp"] < 88 - 14);
            // A second with no input lets the chain lapse, so the fourth press starts again at 0
            // instead of going on to 3.
            run.Seconds(1);
            run.Press(Keys.J);
            steps[3] = (int)run.P["Combo"];
            Assert.Equal(new[] { 0, 1, 2, 0 }, steps);
        }

        [Fact]
        public void TheScytheCutsDownAnArrowForEnergy()
        {
            using var run = new Run();
            run.Foes.Clear();
            run.Place(1000);
            var arrow = run.Add("proj", "Proj");
            arrow.Set("Key", "arrow"); arrow["X"] = 1100; arrow["Y"] = Run.G - 70; arrow["Life"] = 3; arrow["Radius"] = 10; arrow["Damage"] = 10;
            run.Press(Keys.J);
            run.Frames(8);
            Assert.Empty(run.Proj);
            // From the starting 50, cutting the arrow pays 6 energy, and health stays at 100
            // because the arrow is gone before it lands.
            Assert.Equal(56, run.P["Energy"]);
            Assert.Equal(100, run.P["Health"]);
        }

        [Fact]
        public void KunaiFlyWhereTheReaperFacesAndHurt()
        {
            using var run = new Run();
            var foe = Samurai(run, -350);
            run.Press(Keys.K);
            Assert.Equal(3, run.Proj.Count(p => p.Get<string>("Key") == "kunai" && p["VelocityX"] > 0));
            run.Seconds(.4f);
            // 0.4 seconds is 24 frames, enough for a kunai to cover the 350 to the foe.
            Assert.True(foe["Hp"] < 100);
            // Facing is set directly, so it is the only thing that changes between the two
            // volleys.
            run.P["Facing"] = -1;
            run.Press(Keys.K);
            Assert.Equal(3, run.Proj.Count(p => p.Get<string>("Key") == "kunai" && p["VelocityX"] < 0));
        }

        [Fact]
        public void TheSoulRasenganCostsTwentyFiveAndExplodesOnAFoe()
        {
            using var run = new Run();
            var foe = Samurai(run, -400);
            run.Seconds(.5f, Keys.L);
            // The charge ends when Seconds clears the held keys, and this frame with L released
            // launches the orb.
            run.Frames(1);
            var orb = run.Proj.Single(p => p.Get<string>("Key") == "ras");
            Assert.Equal(25, run.P["Energy"]);
            run.Seconds(.8f);
            // orb still wraps the projectile after it has left the list, so its Damage can be read
            // once it has exploded.
            Assert.Equal(100 - orb["Damage"], foe["Hp"]);
            Assert.True(orb.Get<bool>("Spent"));
            Assert.Empty(run.Proj);
        }

        [Fact]
        public void TheSoulRasenganBurstsWhenItsFuseRunsOut()
        {
            using var run = new Run();
            var foe = Samurai(run, -1000); // out of the orb's path, but inside the blast where its fuse runs out
            run.Seconds(.5f, Keys.L);
            run.Seconds(1.7f);
            Assert.Empty(run.Proj);
            Assert.True(foe["Hp"] < 100);
        }

        [Fact]
        public void ShadowClonesHuntTheNearestFoeAndVanishAfterSevenSeconds()
        {
            using var run = new Run();
            var foe = Samurai(run, -500);
            run.P["Energy"] = 40;
            run.Press(Keys.E);
            Assert.Equal(2, run.Me.List("clones").Count);
            Assert.Equal(0, run.P["Energy"]);
            run.Seconds(2);
            Assert.True(foe["Hp"] < 100);
            run.Foes.Clear(); // no more hits, whose pauses would slow time down
            // 2 seconds, plus the press's two frames, plus 4.5 seconds is about 6.5 seconds, so
            // both clones remain. One more second passes seven, and both are gone.
            run.Seconds(4.5f);
            Assert.Equal(2, run.Me.List("clones").Count);
            run.Seconds(1);
            Assert.Empty(run.Me.List("clones"));
        }

        [Fact]
        public void DeathsEclipseFreezesThenHitsEveryFoeInReach()
        {
            using var run = new Run();
            var foes = run.Foes.Cast<object>().Select(o => new R(o)).ToList();
            var archer = foes.First(e => e["Type"] == 2); // at 7133, across the gap
            var far = foes.Last(e => e["Type"] == 1);    // at 5906
            var boss = foes.Last();                      // at 8833
            run.Foes.Clear(); run.Foes.Add(archer.O); run.Foes.Add(far.O); run.Foes.Add(boss.O);
            // From 7800 the archer is 667 away and the boss 1033, while the far samurai is 1894
            // away, so the eclipse's reach lies between 1033 and 1894.
            run.Place(7800);
            run.P["Energy"] = 100;
            run.Frames(1);
            float x = archer["X"];
            run.Press(Keys.Q);
            Assert.Equal(0, run.P["Energy"]);
            run.Frames(20);
            // Twenty frames after Q the archer has not moved, so the freeze comes before any
            // damage.
            Assert.Equal(x, archer["X"]);
            run.Seconds(.5f);
            Assert.True(archer.Get<bool>("Dead"));
            Assert.Equal(boss["MaxHp"] - 120, boss["Hp"]);
            Assert.Equal(far["MaxHp"], far["Hp"]);
        }

        [Fact]
        public void SkillsDoNothingWithoutTheirEnergyOrCharge()
        {
            using var run = new Run();
            run.Foes.Clear();
            run.Seconds(.2f, Keys.L); // too short a charge
            run.Frames(1);
            Assert.Equal(50, run.P["Energy"]);
            // Each case sets energy one short of the skill's cost: 24 for the orb, 39 for the
            // clones, 99 for the eclipse.
            run.P["Energy"] = 24;
            run.Seconds(.5f, Keys.L);
            run.Frames(1);
            Assert.Empty(run.Proj);
            run.P["Energy"] = 39;
            run.Press(Keys.E);
            Assert.Empty(run.Me.List("clones"));
            run.P["Energy"] = 99;
            run.Press(Keys.Q);
            Assert.Equal(0, run.Me["ult"]);
            Assert.Equal(99, run.P["Energy"]);
        }
    }
}
