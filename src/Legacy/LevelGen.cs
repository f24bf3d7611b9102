/*
 * Builds one of three fixed levels from its index n. The generator is seeded from n, so every call
 * for the same level gives the same layout, which respawning depends on. Higher n moves the gap
 * earlier, adds tougher filler foes, and gives the boss more health and speed.
 */
using Microsoft.Xna.Framework;
using System;
namespace Mellavo.Legacy
{
    static class LevelGen
    {
        public static Level Make(int n)
        {
            // Seeds from the level, for example 908 for n = 1.
            var rng = new Random(777 + n * 131);
            // The theme array is indexed by n, so only 0 to 2 are valid.
            var th = new[] {
                new Theme { Name="BAMBOO FOREST", SkyTop=new Color(6,16,15), SkyMiddle=new Color(10,34,30), SkyBottom=new Color(21,72,58), Far=new Color(7,26,24), Mid=new Color(13,52,46), Near=new Color(7,18,16), Ground=new Color(4,8,8), Accent=new Color(143,251,106), Fog=new Color(72,160,112), Moon=new Color(247,251,233), Style=0 },
                new Theme { Name="THE GRAVEYARD", SkyTop=new Color(9,9,21), SkyMiddle=new Color(21,27,52), SkyBottom=new Color(46,59,107), Far=new Color(13,17,38), Mid=new Color(22,31,58), Near=new Color(10,12,26), Ground=new Color(5,6,13), Accent=new Color(122,216,255), Fog=new Color(95,120,186), Moon=new Color(216,234,255), Style=1 },
                new Theme { Name="THE INFERNO GATES", SkyTop=new Color(14,4,10), SkyMiddle=new Color(42,13,20), SkyBottom=new Color(122,40,28), Far=new Color(20,6,13), Mid=new Color(38,13,18), Near=new Color(13,4,10), Ground=new Color(5,2,5), Accent=new Color(255,123,43), Fog=new Color(186,74,46), Moon=new Color(255,224,162), Style=2 },
            }[n];
            // The gap sits at 2900, 2400 or 1900.
            float gapAt = 2900 - n * 500;
            var lvl = new Level { ThemeData = th, GateX = 6500 };
            void Plat(float x, float y, float w) => lvl.Plats.Add(new Plat { X = x, Y = y, Width = w });
            // Each slot rolls 0 to n+1: 0 gives a kunai foe, 1 an archer, 2 a samurai, and the top
            // value leaves the slot empty. Level 0 is half kunai foes and half empty; level 2 adds
            // samurai. Slots are 26 px apart.
            void Filler(float x, float y, int n2)
            {
                for (int i = 0; i < n2; i++)
                {
                    int k = rng.Next(n + 2);
                    if (k <= n) lvl.Foes.Add(NewFoe(x + i * 26, k == 0 ? 0 : k == 1 ? 2 : 1, y));
                }
            }
            // The gap is 96 px wide.
            lvl.Gaps.Add(new Vector2(gapAt, gapAt + 96));
            lvl.Foes.Add(NewFoe(700 + n * 50, 2, 600));
            lvl.Foes.Add(NewFoe(1150 + n * 60, 1, 600));
            for (int i = 0; i < 3; i++) lvl.Foes.Add(NewFoe(1600 + i * 15, 0, 600));
            for (int i = 0; i < 4; i++) lvl.Souls.Add(new Soul { X = 1750 + i * 70, Y = 540 + (i % 2) * 30 });
            // These foes start at y 300 and drop to the ground once they notice the player.
            Filler(1500, 300, 2); Filler(1700, 300, 2); Filler(1900, 300, 2);
            for (int i = 0; i < 3; i++) lvl.Foes.Add(NewFoe(2150 + i * 40, i % 2 == 0 ? 0 : 2, 300));
            lvl.Foes.Add(NewFoe(gapAt - 200, 1, 600)); lvl.Foes.Add(NewFoe(gapAt - 320, 2, 600));
            // Platforming section: abyss across the gap, floating platforms, soul trails over the void
            Plat(gapAt + 80, 464, 205); Plat(gapAt + 380, 538, 185); Plat(gapAt + 680, 464, 235);
            // Two samurai stand on the platforms over the void.
            for (int i = 0; i < 2; i++) lvl.Foes.Add(NewFoe(gapAt + 490 + i * 220, 1, 464));
            // Souls alternate high and low across the gap, tempting risky jumps.
            for (int i = 0; i < 5; i++) lvl.Souls.Add(new Soul { X = gapAt + 140 + i * 90, Y = i % 2 == 0 ? 392 : 570 });
            // Later levels push these groups 150 px further per level.
            Filler(3400 + n * 150, 600, 3); Filler(4150 + n * 150, 600, 3); Filler(4750 + n * 150, 600, 3);
            lvl.Foes.Add(NewFoe(3500 + n * 150, 1, 600)); lvl.Foes.Add(NewFoe(4300 + n * 150, 2, 600)); lvl.Foes.Add(NewFoe(4950 + n * 150, 0, 600));
            for (int i = 0; i < 5; i++) lvl.Souls.Add(new Soul { X = 5050 + i * 60, Y = 540 });
            // Checkpoints at 5000 and 5600 on every level.
            lvl.Checks.Add(5000); lvl.Checks.Add(5600);
            lvl.Foes.Add(NewFoe(5350, 2, 600)); lvl.Foes.Add(NewFoe(5500, 1, 600)); lvl.Foes.Add(NewFoe(5650, 0, 600));
            // The boss starts past the gate. It has no MinGap, and MaxGap 6300 clamps it to 6270
            // once it moves. Kind = n picks its attack set; health is 600/700/800 and speed
            // 230/250/270.
            var boss = new Enemy { Type = 2, Boss = true, Kind = n, X = 6750, Y = 600, MaxGap = 6300, MaxHp = 600f + n * 100f, Hp = 600f + n * 100f, Speed = 230 + n * 20 };
            lvl.Foes.Add(boss);
            for (int y = 110; y <= 560; y += 90) lvl.Spikes.Add(new Vector2(6060, 6061));
            // The first three spans start at 2200, 2500 and 2800 and are 90 wide; the last three
            // start at 5200, 5460 and 5720 and are 120 wide.
            for (int s = 0; s < 6; s++) { float x0 = s < 3 ? 2200 + s * 300 : 5200 + (s - 3) * 260; float x1 = s < 3 ? x0 + 90 : x0 + 120; lvl.Spikes.Add(new Vector2(x0, x1)); }
            for (int s = 0; s < 7; s++) lvl.Souls.Add(new Soul { X = 5750 + s * 75, Y = 540 });
            return lvl;
        }
        static Enemy NewFoe(float x, int t, float y)
        {
            // Kunai foes start 100 px left of x; each type's range centres on x at ±180, ±240 or
            // ±260. Any type above 1 gives an archer.
            return t switch
            {
                0 => new Enemy { Type = 0, X = x - 100, Y = y, MinGap = x - 180, MaxGap = x + 180, MaxHp = 28, Hp = 28, Speed = 120 },
                1 => new Enemy { Type = 1, X = x, Y = y, MinGap = x - 240, MaxGap = x + 240, MaxHp = 48, Hp = 48, Speed = 80 },
                _ => new Enemy { Type = 2, X = x, Y = y, MinGap = x - 260, MaxGap = x + 260, MaxHp = 20, Hp = 20, Speed = 140 },
            };
        }
    }
}
