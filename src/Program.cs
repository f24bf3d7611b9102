/*
 * Holds the game's data types (enemies, projectiles, particles, effects, the player, platforms,
 * souls, themes) and a generator that builds a Level from a level number. LevelGen.Make advances
 * an x cursor through randomly chosen segments, adding gaps, spikes, platforms, souls, checkpoints
 * and foes. It then places a boss and gate and gives each foe its patrol bounds. Main creates a
 * Game1, runs it and disposes it when Run returns.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Mellavo
{
    // ---- entities ----
    class Enemy { public int Type,Facing,State,Kind,Cnt; public bool Boss,Dead,HasActed,Aggro; public float X,Y,VelocityX,VelocityY,Hp,MaxHp,Speed,Scale,Timer,Flash,Walk,MoveSpeed,MinGap,MaxGap,Phase,Air; public float Alpha=1f; }
    class Proj { public string Key; public bool IsPlayerOwned,Spent; public float X,Y,VelocityX,VelocityY,Life,Radius,Damage,SpawnTime; }
    class Clone { public float X,Lifetime,Cooldown,Time,MoveSpeed; public int Facing;
        public float AttackTime=-1f; }
    class Part { public float X,Y,VelocityX,VelocityY,Life,MaxLife,Size,Gravity; public Color Color; public bool IsDark; }
    class Effect { public string Key; public float X,Y,Radius,Life,MaxLife,Angle; public int Facing; public Color Color; public bool IsFoe; }
    class Trail { public Vector2 Start,End; public float Life; public bool IsBroken; }

    class Player
    {
        public float X,Y,VelocityX,VelocityY,Health,Energy,ComboTimer,Inv,Dash,DashCooldown,Charge,KunaiCooldown,CoyoteTime,Attack=0,AttackTimer=0;
        public float MaxHealth=100;
        public int Facing, JumpCount, Combo;
        public bool Hit, Dead, Run, Ground;
    }

    class Plat { public float X,Y,Width; }
    class Soul { public float X,Y; public bool Got; }

    class Theme { public string Name; public int Style;
        public Color SkyTop,SkyMiddle,SkyBottom,Moon,Far,Mid,Near,Fog,Accent,Ground; }

    class Level
    {
        public Theme ThemeData; public int Num; public float GateX;
        public List<Vector2> Gaps=new List<Vector2>(), Spikes=new List<Vector2>();
        public List<Plat> Plats=new List<Plat>();
        public List<Soul> Souls=new List<Soul>();
        public List<float> Checks=new List<float>();
        public List<Enemy> Foes=new List<Enemy>();
    }

    static class LevelGen
    {
        /// <summary>
        /// Ground height used as the spawn Y of every enemy Mk creates.
        /// </summary>
        const float G = 600;
        public static readonly Theme[] Themes = {
          new Theme{ Name="BLOOD MOON FOREST", Style=0,
            SkyTop=new Color(8,2,10), SkyMiddle=new Color(60,10,32), SkyBottom=new Color(150,30,48),
            Moon=new Color(255,70,70), Far=new Color(30,8,26), Mid=new Color(18,5,20),
            Near=new Color(8,2,10), Fog=new Color(200,60,100), Accent=new Color(255,60,90),
            Ground=new Color(30,12,28) },
          new Theme{ Name="HAUNTED GRAVEYARD", Style=1,
            SkyTop=new Color(2,6,12), SkyMiddle=new Color(10,32,48), SkyBottom=new Color(40,90,110),
            Moon=new Color(190,235,255), Far=new Color(8,24,34), Mid=new Color(5,15,24),
            Near=new Color(2,6,10), Fog=new Color(120,200,220), Accent=new Color(95,243,255),
            Ground=new Color(10,26,34) },
          new Theme{ Name="BURNING TEMPLE", Style=2,
            SkyTop=new Color(10,2,0), SkyMiddle=new Color(70,18,4), SkyBottom=new Color(200,80,10),
            Moon=new Color(255,170,60), Far=new Color(36,10,4), Mid=new Color(22,6,3),
            Near=new Color(10,3,1), Fog=new Color(255,120,40), Accent=new Color(255,150,40),
            Ground=new Color(34,12,6) },
        };

        /// <summary>
        /// Health is scaled by level, so type 1 on level 2 gets 100 * (1 + 2 * 0.25) = 150. A boss
        /// ignores the table and gets 650 + lv * 450, so 1100 on level 1, with speed 150 + lv * 15
        /// and scale 1.9. Kind repeats every three levels, like the theme index.
        /// </summary>
        static Enemy Mk(int type, float x, int lv, bool boss=false)
        {
            float[] hp = {40, 100, 34}, sp = {250, 120, 130};
            float h = hp[type] * (1 + lv * 0.25f);
            if (boss) h = 650 + lv * 450;
            return new Enemy { Type=type, Boss=boss, Kind=lv%3, X=x, Y=G,
                Hp=h, MaxHp=h, Speed=boss?150+lv*15:sp[type],
                Scale=boss?1.9f:1f, Facing=-1, Timer=0.6f, Phase=x*0.013f };
        }

        public static Level Make(int lv)
        {
            // The seed depends only on lv, so each call with the same level number yields the same
            // layout.
            var R = new Random(1000 + lv * 77);
            var L = new Level { ThemeData = Themes[lv % 3], Num = lv };
            void Pack(float px, int q)
            {
                for (int i = 0; i < q; i++)
                {
                    int r = R.Next(10);
                    // level 1 is gentler: more Weaks early on
                    int type = r < 5 - lv ? 0 : (r < 8 ? 1 : 2);
                    if (lv == 0 && type == 1 && i == 0) type = 0;
                    // Foes in a pack are 140 apart plus a jitter of 0..59.
                    L.Foes.Add(Mk(type, px + i * 140 + R.Next(60), lv, false));
                }
            }
            // x is the running cursor for the next segment's left edge; each case advances it past
            // what it placed.
            float x = 700;
            L.Checks.Add(250);
            int seg = 6 + lv * 2;
            for (int i = 0; i < seg; i++)
            {
                // The first segment is always a fight. R.Next(5) gives 0..4, and 4 falls to the
                // default patrol.
                int k = i == 0 ? 0 : R.Next(5);
                switch (k)
                {
                case 0:                               // stand and fight
                    Pack(x + 350, 2 + R.Next(2) + lv);
                    x += 1100;
                    break;
                case 1:                               // gap over a high log
                {
                    float w = 240 + R.Next(130);
                    // A gap is stored as (start, end) in X and Y. The platform at x + w/2 - 90
                    // with width 180 is centred over it.
                    L.Gaps.Add(new Vector2(x, x + w));
                    L.Plats.Add(new Plat { X = x + w / 2 - 90, Y = 450, Width = 180 });
                    L.Souls.Add(new Soul { X = x + w / 2, Y = 380 });
                    x += w + 550;
                    L.Foes.Add(Mk(2, x - 100, lv));   // Air
                    break;
                }
                case 2:                               // gap with spikes
                {
                    float w = 240 + R.Next(140);
                    L.Spikes.Add(new Vector2(x, x + w));
                    L.Plats.Add(new Plat { X = x + w / 2 - 110, Y = 430, Width = 220 });
                    L.Souls.Add(new Soul { X = x + w / 2, Y = 360 });
                    x += w + 600;
                    L.Foes.Add(Mk(0, x - 150, lv));
                    break;
                }
                case 3:                               // stair of logs
                    L.Plats.Add(new Plat { X = x, Y = 480, Width = 150 });
                    L.Plats.Add(new Plat { X = x + 230, Y = 370, Width = 150 });
                    L.Plats.Add(new Plat { X = x + 460, Y = 300, Width = 170 });
                    L.Plats.Add(new Plat { X = x + 700, Y = 400, Width = 150 });
                    L.Souls.Add(new Soul { X = x + 545, Y = 230 });
                    L.Souls.Add(new Soul { X = x + 300, Y = 300 });
                    Pack(x + 300, 2 + lv);
                    x += 1000;
                    break;
                default:                              // a patrol
                    Pack(x + 300, 3 + lv + R.Next(2));
                    x += 1200;
                    break;
                }
                // After segments 2, 5, 8 and so on, a checkpoint goes 100 past the cursor and 400
                // more units are added.
                if (i % 3 == 2) { L.Checks.Add(x + 100); x += 400; }
            }
            L.Checks.Add(x + 100);
            // The boss stands 1200 past the cursor and the gate 900 beyond the boss.
            float bx = x + 1200; L.GateX = x + 2100;
            L.Foes.Add(Mk(0, bx, lv, true));
            // Each grunt's patrol is the stretch of ground they are walking on;
            // a gap is a wall and they turn around at it.
            foreach (var f in L.Foes)
            {
                // a ends as the largest gap end at or left of the foe, and b as the smallest gap
                // start at or right of it. Without such gaps they stay 0 and GateX + 600. Spikes
                // are not counted. A gap that straddles the foe's X changes neither bound.
                float a = 0f, b = L.GateX + 600;
                foreach (var gp in L.Gaps)
                    if (gp.Y <= f.X) a = Math.Max(a, gp.Y);
                    else if (gp.X >= f.X) b = Math.Min(b, gp.X);
                f.MinGap = a; f.MaxGap = b;
            }
            return L;
        }
    }

    public static class Program
    {
        [STAThread]
        static void Main()
        {
            // The using block disposes the game once Run returns.
            using (var game = new Game1())
                game.Run();
        }
    }
}
