/*
 * Plain data classes with public fields and no behaviour, filled by LevelGen and changed directly
 * by the game's update and draw code. Gap and spike ranges reuse Vector2 as (start x, end x).
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
namespace Mellavo.Legacy
{
    /// <summary>
    /// Style (0 to 2) picks the background pieces, whether stars show, the mote colour and the
    /// music track.
    /// </summary>
    public class Theme { public string Name; public Color SkyTop, SkyMiddle, SkyBottom, Far, Mid, Near, Ground, Accent, Fog, Moon; public int Style; }
    /// <summary>
    /// Y is the walking surface; the slab is drawn below it.
    /// </summary>
    public class Plat { public float X, Y, Width; }
    public class Soul { public float X, Y; public bool Got; }
    public class Player
    {
        /// <summary>
        /// Y starts at 600, the ground line. Facing is ±1, and JumpCount counts jumps used since
        /// landing.
        /// </summary>
        public float X, Y = 600, VelocityX, VelocityY, Health = 100, MaxHealth = 100, Energy = 50; public int Facing = 1; public bool Ground = true, Dead, Hit, Run; public int JumpCount;
        /// <summary>
        /// Inv, Dash and the cooldowns count down in seconds; Attack is swing time left,
        /// AttackTimer time elapsed, and Combo the step 0 to 2.
        /// </summary>
        public float Inv, Dash, DashCooldown, KunaiCooldown, Attack, AttackTimer, ComboTimer, CoyoteTime, Charge; public int Combo;
    }
    public class Enemy
    {
        /// <summary>
        /// The range from MinGap to MaxGap bounds the enemy's x. MoveSpeed is -1, 0 or 1 and also
        /// marks walking for the animation.
        /// </summary>
        public float X, Y, VelocityX, VelocityY, Hp, MaxHp, MinGap, MaxGap, Timer, Phase, Speed, Scale = 1, Alpha = 1, MoveSpeed;
        public int Type, Kind, State, Cnt, Facing = 1; // Cnt counts the boss attacks for its pattern cycle
        public bool Dead, Boss, Aggro;
        /// <summary>
        /// Above zero the enemy is drawn white.
        /// </summary>
        public float Flash;
        /// <summary>
        /// Walk is the walk-cycle clock; Air is time spent in a leap.
        /// </summary>
        public float Walk, Air;
        /// <summary>
        /// Makes sure a leap hurts the player only once.
        /// </summary>
        public bool HasActed;
    }
    /// <summary>
    /// Key picks movement, collision and drawing; SpawnTime is the pillar warning delay, and Spent
    /// stops a rasengan from exploding twice.
    /// </summary>
    public class Proj { public bool IsPlayerOwned; public string Key = "ras"; public float X, Y, VelocityX, VelocityY, Life, Radius, Damage, SpawnTime; public bool Spent; }
    /// <summary>
    /// AttackTime is -1 when idle, otherwise the time into a swing.
    /// </summary>
    public class Clone { public float X, Lifetime, Cooldown, Time, MoveSpeed, AttackTime = -1; public int Facing = 1; }
    public class Part { public float X, Y, VelocityX, VelocityY, Life, MaxLife, Size; public Color Color; public float Gravity; public bool IsDark; }
    /// <summary>
    /// Key chooses arc, ring or ghost; IsFoe draws ghosts as plain boxes.
    /// </summary>
    public class Effect { public string Key; public float X, Y, Radius = 60, Life, MaxLife, Angle; public int Facing; public Color Color = Color.White; public bool IsFoe; }
    /// <summary>
    /// IsBroken marks the first sample of a swing so it is not linked to the previous one.
    /// </summary>
    public class Trail { public Vector2 Start, End; public float Life; public bool IsBroken; }
    public class Level
    {
        public Theme ThemeData; public float GateX;
        /// <summary>
        /// Each entry is (start x, end x) of a pit, in ascending order for DrawGround.
        /// </summary>
        public List<Vector2> Gaps = new List<Vector2>();
        public List<Plat> Plats = new List<Plat>();
        public List<Vector2> Spikes = new List<Vector2>();
        public List<float> Checks = new List<float>();
        public List<Enemy> Foes = new List<Enemy>();
        public List<Soul> Souls = new List<Soul>();
    }
}
