/*
 * Holds the game's state, setup and per-frame simulation. LoadContent builds the textures from
 * formulas and loads the saved level. Update runs a string state machine (title, play, dead, win,
 * end), and only in play does UpdatePlay step input, movement, enemy AI, clones, projectiles,
 * checkpoints and pickups. UpdFx then ages particles, effects and trails in every state. Sounds
 * and looping music are made from parameter tables on first use and cached, and HurtP and HitE set
 * the shared shake, flash and hitstop counters that Update and Draw read.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Mellavo
{
    public partial class Game1 : Game
    {
        // ---------------- palette ----------------
        static readonly Color CY = new Color(95, 243, 255), PU = new Color(138, 92, 255), VI = new Color(192, 107, 255),
            RD = new Color(255, 45, 85), OR = new Color(255, 179, 71), WH = Color.White;

        /// <summary>
        /// One shared generator for gameplay randomness and visual jitter; sound synthesis uses its
        /// own seeded generators instead.
        /// </summary>
        static Random rnd = new Random();
        // ---------------- sounds (synthesized into SoundEffect) ----------------
        static readonly Dictionary<string, float[]> SP = new Dictionary<string, float[]>() {
            {"slash",new float[]{1000,180,0.20f,0,0.80f,0.55f,0.30f,0}},{"slash3",new float[]{520,70,0.34f,0,0.65f,0.70f,0.22f,0}},
            {"hit",new float[]{190,45,0.16f,1,0.55f,0.75f,0.45f,0}},{"kill",new float[]{150,30,0.50f,0,0.35f,0.80f,0.20f,0.3f}},
            {"jump",new float[]{300,720,0.15f,2,0.05f,0.35f,0.5f,0}},{"land",new float[]{110,55,0.12f,2,0.7f,0.55f,0.12f,0}},
            {"dash",new float[]{1300,160,0.24f,0,0.90f,0.50f,0.4f,0}},{"kunai",new float[]{1600,600,0.10f,3,0.45f,0.3f,0.5f,0}},
            {"ras",new float[]{320,38,0.6f,0,0.45f,0.9f,0.25f,0.2f}},{"clone",new float[]{500,1600,0.32f,2,0.2f,0.4f,0.5f,0.5f}},
            {"ult",new float[]{90,28,1.30f,0,0.55f,1,0.15f,0.4f}},{"hurt",new float[]{240,70,0.30f,1,0.4f,0.7f,0.35f,0}},
            {"check",new float[]{880,880,0.9f,2,0,0.5f,0.5f,0.6f}},{"win",new float[]{330,990,1.4f,2,0,0.55f,0.5f,0.5f}},
            // enemy telegraph, archer release, fall, boss slam, soul collect
            {"tele",new float[]{760,760,0.09f,1,0.1f,0.22f,0.5f,0}},{"arrow",new float[]{1900,520,0.16f,3,0.5f,0.4f,0.55f,0}},
            {"fall",new float[]{420,55,0.70f,2,0.1f,0.6f,0.5f,0}},{"boom",new float[]{100,28,0.65f,0,0.5f,1.0f,0.10f,0}},
            {"soul",new float[]{700,1400,0.25f,2,0,0.35f,0.5f,0.5f}}};
        /// <summary>
        /// Each effect is synthesized from its SP entry the first time it plays and reused after
        /// that.
        /// </summary>
        Dictionary<string, SoundEffect> sfxc = new Dictionary<string, SoundEffect>();
        /// <summary>
        /// One looping track per theme Style, built on first use.
        /// </summary>
        SoundEffect[] songs = new SoundEffect[3];
        /// <summary>
        /// The currently playing loop; PlaySong stops and disposes it before starting another.
        /// </summary>
        SoundEffectInstance musInst;
        /// <summary>
        /// Samples are clamped to [-1,1], scaled to 16-bit and stored low byte first, the 16-bit
        /// PCM layout SoundEffect reads. A sample of .5 becomes 16383, stored as 0xFF then 0x3F.
        /// </summary>
        static byte[] Pcm(float[] m)
        {
            byte[] b = new byte[m.Length * 2];
            for (int i = 0; i < m.Length; i++)
            {
                short s = (short)(Math.Max(-1f, Math.Min(1f, m[i])) * 32767);
                b[2 * i] = (byte)(s & 255); b[2 * i + 1] = (byte)((s >> 8) & 255);
            }
            return b;
        }
        /// <summary>
        /// Reads one SP entry by index: 0 start frequency, 1 end frequency, 2 length in seconds, 3
        /// waveform, 4 noise mix, 5 gain, 6 noise smoothing, 7 octave overtone level.
        /// </summary>
        SoundEffect Syn(float[] q)
        {
            // Length is seconds times 22050 samples; "jump" at .15 s gives 3307. The noise
            // generator has a fixed seed, so a sound comes out the same every time it is built.
            int n = (int)(q[2] * 22050); float[] a = new float[n]; double ph = 0; float lp = 0; Random nr = new Random(7);
            for (int k = 0; k < n; k++)
            {
                // Frequency glides from q[0] to q[1] along a ratio curve, and phase adds up in
                // whole cycles. For "jump" (300 to 720), halfway through the pitch is 300·√2.4 ≈
                // 465 Hz.
                double f = (double)k / n, cu = q[0] * Math.Pow(q[1] / q[0], f); ph += cu / 22050.0;
                // Waveform code 0 is a saw, 1 a square, 2 a sine, and any other value a triangle.
                double w = q[3] == 0 ? (ph % 1) * 2 - 1 : q[3] == 1 ? ((ph % 1) < .5 ? 1 : -1) : q[3] == 2 ? Math.Sin(ph * 6.2832) : Math.Abs((ph % 1) * 4 - 2) - 1;
                // Sine of phase times 4π adds a tone an octave above the base.
                w += q[7] * Math.Sin(ph * 12.566);
                // A one-pole low-pass over white noise; larger q[6] lets through more high
                // frequencies.
                lp += (float)((nr.NextDouble() * 2 - 1 - lp) * q[6]);
                // A 4 ms attack (88.2 samples) stops clicks, then the level falls with (1-f)²,
                // reaching zero at the end.
                double env = Math.Min(1, k / 88.2) * Math.Pow(1 - f, 2);
                // q[4] blends tone and noise; the noise is tripled to make up for the low-pass
                // smoothing.
                a[k] = (float)(((w * (1 - q[4])) + lp * 3 * q[4]) * env * q[5] * .8);
            }
            return new SoundEffect(Pcm(a), 22050, AudioChannels.Mono);
        }
        /// <summary>
        /// x is a world position for stereo pan; NaN means centred. Pan is measured from screen
        /// centre (cam+640) and reaches full at 700 px, so x = cam+990 pans to .5. An unknown key
        /// or an audio failure is caught and the sound is skipped.
        /// </summary>
        void Sfx(string k, float x = float.NaN, float v = 1)
        {
            try { if (!sfxc.TryGetValue(k, out SoundEffect s)) { s = Syn(SP[k]); sfxc[k] = s; } float pan = float.IsNaN(x) ? 0 : Cl((x - (cam + 640)) / 700, -1, 1); s.Play(Cl(v * 0.75f, 0, 1), Rf(-0.12f, 0.12f), pan); }
            catch { }
        }
        /// <summary>
        /// th is a theme Style, used to index songs; any error leaves the game silent instead of
        /// stopping it.
        /// </summary>
        void PlaySong(int th)
        {
            try
            {
                if (musInst != null) { musInst.Stop(); musInst.Dispose(); musInst = null; }
                if (songs[th] == null) songs[th] = MakeSong(th);
                // Resets volume to .6, which also restores the music that Die dimmed.
                musInst = songs[th].CreateInstance(); musInst.IsLooped = true; musInst.Volume = 0.6f; musInst.Play();
            }
            catch { }
        }
        SoundEffect MakeSong(int th)
        {
            // Beats per minute for each theme.
            float[] tempo = { 64, 56, 82 };
            // The loop is 32 beats. At 64 bpm a beat is .9375 s, so the loop is 30 s, or 661500
            // samples.
            float b = tempo[th]; float bd = 60f / b; int beats = 32;
            int n = (int)(beats * bd * 22050); float dur = n / 22050f;
            // Each frequency is rounded so it completes a whole number of cycles over the loop, so
            // the loop's end joins its start smoothly. Over 30 s, 55 Hz stays 55, but 110.22 Hz
            // becomes 3307/30 ≈ 110.23.
            float Q(float db) => MathF.Round(db * dur) / dur; // frequencies snap to whole cycles over the loop -> seamless
            float[] m = new float[n]; Random nz = new Random(300 + th);
            // Each theme uses its own root pitch.
            float root = new float[] { 55f, 51.91f, 58.27f }[th];
            // Semitone steps above the root for the pluck notes.
            int[] pent = { 0, 2, 3, 7, 8 };
            double p1 = Q(root), p2 = Q(root * 2.004f), p3 = Q(root * 1.498f), p4 = Q(root * 3.01f), pad = Q(root * 4), pad2 = Q(root * 4.756f), pad3 = Q(root * 6);
            float br = 0;
            // 1) warm, slow pad with an upper shimmer and a breathing noise bed (continuous -> no audible loop)
            for (int i = 0; i < n; i++)
            {
                // Time in seconds for this sample.
                double t = i / 22050.0;
                double swell = 0.65 + 0.35 * Math.Sin(6.2832 * t * 2.0 / dur);                         // two slow swells per loop
                double tone = Math.Sin(6.2832 * p1 * t) * 0.50 + Math.Sin(6.2832 * p2 * t) * 0.22 + Math.Sin(6.2832 * p3 * t) * 0.20 * swell + Math.Sin(6.2832 * p4 * t) * 0.06;
                // Three upper tones fade in and out once per loop, so they also join at the wrap.
                double sh = (Math.Sin(6.2832 * pad * t) + Math.Sin(6.2832 * pad2 * t) + Math.Sin(6.2832 * pad3 * t)) * 0.05 * (0.5 + 0.5 * Math.Sin(6.2832 * t / dur));       // slow shimmer off the root
                br += (float)((nz.NextDouble() * 2 - 1 - br) * 0.02);                                          // smooth, slow breath
                // Breath loudness swells three times per loop, squared to stay positive.
                double trem = Math.Sin(6.2832 * t * 3.0 / dur + 1);                                           // gentle swell, no chop
                m[i] = (float)(tone * 0.22 + sh + br * 4 * (0.4 + 0.6 * trem * trem) * 0.35);
            }
            // 2) drum hits per beat: strong every 4th beat, softer two beats later, a light extra hit on the later levels
            for (int beat = 0; beat < beats; beat++)
            {
                // Beat 0 of each group of four is strongest, beat 2 softer, and on themes above 0
                // beat 3 gets a light tap; other beats are skipped.
                int start = (int)(beat * bd * 22050); int kind = (beat % 4 == 0) ? 2 : (beat % 4 == 2) ? 1 : ((th > 0 && beat % 4 == 3) ? 3 : 0);
                if (kind == 0) continue; float amp = kind == 2 ? 0.75f : (kind == 1 ? 0.45f : 0.2f);
                // Each hit lasts half a second. Writes wrap with % n, so tails from the last beats
                // fold into the loop's start.
                int len = 11025; double ph = 0;
                for (int k = 0; k < len; k++)
                {
                    double t = (double)k / len;
                    // The pitch drops from 125 Hz toward 45 Hz; the light tap starts higher, near
                    // 189 Hz.
                    double cu = 45 + 80 * Math.Exp(-t * 9) * (kind == 3 ? 1.8 : 1);
                    // A decaying sine body plus a very short noise click for the attack.
                    ph += cu / 22050; double s = Math.Sin(ph * 6.2832) * Math.Exp(-t * 6) + (nz.NextDouble() * 2 - 1) * Math.Exp(-t * 45) * .3;
                    m[(start + k) % n] += (float)(s * amp);
                }
            }
            // 3) melodic plucks on half beats from a minor pentatonic (no leading tone), sine with two harmonics
            for (int p = 0; p < beats * 2; p++)
            {
                // About 28% of half-beats get a note, or 45% on theme 2.
                if (nz.NextDouble() > (th == 2 ? 0.45 : 0.28)) continue;
                // Notes sit three octaves above the root on a scale step, and one in three goes an
                // octave higher. A root of 55 with step 7 gives 440·2^(7/12) ≈ 659 Hz.
                double fq = root * 8 * Math.Pow(2, pent[nz.Next(5)] / 12.0) * (nz.Next(3) == 0 ? 2 : 1);
                // Each pluck starts on its half-beat and rings for 1.4 s (30870 samples), wrapping
                // past the loop end like the drums.
                int n2 = (int)(p * bd * .5f * 22050); int ln = 30870; double ph = 0;
                for (int k = 0; k < ln; k++)
                {
                    double t = (double)k / ln; ph += fq / 22050;
                    // Two overtones at half and a fifth of the base strength brighten the sine; an
                    // 80-sample attack stops clicks.
                    double s = (Math.Sin(ph * 6.2832) + 0.4 * Math.Sin(ph * 6.2832 * 2) + 0.2 * Math.Sin(ph * 6.2832 * 3)) * Math.Exp(-t * 5) * Math.Min(1, k / 80.0);
                    m[(n2 + k) % n] += (float)(s * 0.11);
                }
            }
            // 4) warm feedback delay (three quarters of a beat back) -> dreamy ambient haze
            float[] W = (float[])m.Clone();
            // The delay is three quarters of a beat: at 64 bpm, about 15503 samples.
            int dl = (int)(bd * 0.75f * 22050);
            // Each pass reads earlier delayed samples across the wrap, so running three passes
            // lets echoes from the loop's end reach its start.
            for (int lp = 0; lp < 3; lp++)
                for (int i = 0; i < n; i++) W[i] = m[i] + 0.38f * W[(i - dl + n) % n];
            // Starting the peak at .001 avoids dividing by zero on silence.
            float mx = 0.001f; for (int i = 0; i < n; i++) mx = Math.Max(mx, Math.Abs(W[i]));
            // Scales the peak to 1.1 and soft-clips with tanh, so the loudest sample is about
            // .80·.7 = .56.
            for (int i = 0; i < n; i++) W[i] = MathF.Tanh(W[i] / mx * 1.1f) * 0.7f; // soft limit
            return new SoundEffect(Pcm(W), 22050, AudioChannels.Mono);
        }
        // ---------------- config ----------------
        const int W = 1280, H = 720; const float G = 600f;
        GraphicsDeviceManager gdm;
        SpriteBatch sb;
        /// <summary>
        /// rt is the full 1280x720 scene; small is the 320x180 copy that Draw blurs for bloom.
        /// </summary>
        RenderTarget2D rt, small;
        /// <summary>
        /// px is a 1x1 white pixel; the others are premultiplied shape textures made in
        /// LoadContent.
        /// </summary>
        Texture2D px, circ, glow, tri, cres, vig;
        SpriteFont font;
        /// <summary>
        /// The previous frame's keyboard state lets Pr find new presses.
        /// </summary>
        KeyboardState cur, prev;
        /// <summary>
        /// One of title, play, dead, win or end; Update and Draw branch on it.
        /// </summary>
        string state = "title";
        /// <summary>
        /// t is total game time; shake is a jitter in pixels that decays at 70 px/s; hitstop slows
        /// play while positive; ult counts the eclipse down from 1.4; banT times the banner text
        /// banS; winT counts time on the win screen.
        /// </summary>
        float t = 0, shake, hitstop, cam, camY, flash, ult, banT, winT; string banS = "";
        /// <summary>
        /// lv is 0 to 2 and picks the level and its theme; kills counts defeated enemies across
        /// levels.
        /// </summary>
        int lv = 0, kills = 0; // the level persists via %AppData%\Mellavo\save.txt
        /// <summary>
        /// False only between the eclipse starting and its single strike.
        /// </summary>
        bool ultHit = true;
        Player P = new Player();
        /// <summary>
        /// LoadLevel points this at the level's own Foes list, so removing dead enemies also
        /// changes that list.
        /// </summary>
        List<Enemy> en = new List<Enemy>();
        List<Proj> proj = new List<Proj>();
        List<Clone> clones = new List<Clone>();
        List<Part> pt = new List<Part>();
        List<Effect> fx = new List<Effect>();
        List<Trail> trail = new List<Trail>();
        Level L;
        /// <summary>
        /// Columns: x, y, size and twinkle phase.
        /// </summary>
        float[,] stars = new float[140, 4];
        /// <summary>
        /// Columns: x, y, horizontal speed, vertical speed and size, all in screen space.
        /// </summary>
        float[,] amb = new float[120, 5];
        /// <summary>
        /// checkX is where a death respawns the player; lit has one flag per checkpoint; bossDead
        /// opens the gate and ends the level.
        /// </summary>
        float checkX; bool[] lit; bool bossDead;

        /// <summary>
        /// The back buffer starts at the logical 1280x720. The window can be resized because Draw
        /// scales and letterboxes the scene.
        /// </summary>
        public Game1() { gdm = new GraphicsDeviceManager(this) { PreferredBackBufferWidth = W, PreferredBackBufferHeight = H }; Content.RootDirectory = "Content"; IsMouseVisible = false; Window.AllowUserResizing = true; Window.Title = "MELLAVO"; }
        /// <summary>
        /// Uniform float in [a, b).
        /// </summary>
        static float Rf(float a, float b) => a + (float)rnd.NextDouble() * (b - a);
        /// <summary>
        /// Clamps v to [a, b]; if a is larger than b the result is a.
        /// </summary>
        static float Cl(float v, float a, float b) => Math.Max(a, Math.Min(b, v));
        /// <summary>
        /// Zero counts as positive, so knockback from an exact overlap pushes right.
        /// </summary>
        static int Sg(float v) => v >= 0 ? 1 : -1;
        /// <summary>
        /// Keeps RGB scaled by k but sets alpha to zero. Under AlphaBlend's premultiplied mode that
        /// colour adds light on top of what is there instead of covering it, which every glow
        /// relies on.
        /// </summary>
        static Color Ad(Color c, float k) => new Color(c.R / 255f * k, c.G / 255f * k, c.B / 255f * k, 0f);
        /// <summary>
        /// Premultiplied white at coverage a, used to fill the shape textures.
        /// </summary>
        static Color Pm(float a) => new Color(a, a, a, a); // premultiplied white*alpha

        protected override void LoadContent()
        {
            sb = new SpriteBatch(GraphicsDevice);
            font = Content.Load<SpriteFont>("Font");
            // PreserveContents keeps rt's content between the render target switches in Draw.
            rt = new RenderTarget2D(GraphicsDevice, W, H, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
            small = new RenderTarget2D(GraphicsDevice, 320, 180);
            px = new Texture2D(GraphicsDevice, 1, 1); px.SetData(new[] { Color.White });
            // A solid disc whose edge fades over 1/32 of the radius, one texel at 64 px.
            circ = Make(64, (u, v) => { float r = MathF.Sqrt(u * u + v * v); return Pm(Cl((1 - r) * 32, 0, 1)); });
            // A soft glow whose brightness falls as (1-r)^2.2, reaching zero at the rim.
            glow = Make(128, (u, v) => { float r = MathF.Sqrt(u * u + v * v); return Pm(MathF.Pow(Cl(1 - r, 0, 1), 2.2f)); });
            // A row at height v is filled where |u| ≤ (v+1)/2: zero width at the top row, full
            // width at the bottom, so the apex points up.
            tri = Make(64, (u, v) => Pm((v > -1 && MathF.Abs(u) <= (v + 1) / 2) ? 1 : 0));
            // A crescent: the full disc minus a disc of radius .9 shifted right by .42, each edge
            // feathered over about a texel.
            cres = Make(256, (u, v) => { float o = Cl((1 - MathF.Sqrt(u * u + v * v)) * 128, 0, 1), i = Cl((0.9f - MathF.Sqrt((u - 0.42f) * (u - 0.42f) + v * v)) * 128, 0, 1); return Pm(o * (1 - i)); });
            // Black whose alpha starts rising past radius .42 and reaches .95 at 1.32, so the
            // corners are darkest.
            vig = Make(256, (u, v) => { float r = MathF.Sqrt(u * u + v * v); return new Color(0, 0, 0, Cl(MathF.Pow(Cl((r - 0.42f) / 0.9f, 0, 1), 1.5f) * 0.95f, 0, 1)); });
            // Stars start in the upper 420 px.
            for (int i = 0; i < 140; i++) { stars[i, 0] = Rf(0, W); stars[i, 1] = Rf(0, 420); stars[i, 2] = Rf(.5f, 2); stars[i, 3] = Rf(0, 6); }
            for (int i = 0; i < 120; i++) { amb[i, 0] = Rf(0, W); amb[i, 1] = Rf(0, H); amb[i, 2] = Rf(-20, 20); amb[i, 3] = Rf(15, 60); amb[i, 4] = Rf(1.5f, 4); }
            // The saved level is loaded and built behind the title screen, so Enter continues from
            // it.
            lv = LoadLv();
            LoadLevel(lv, 250); state = "title";
        }
        /// <summary>
        /// Calls f once per texel with x and y mapped from texel centres to [-1, 1]; at n = 64 the
        /// first column is about -.984.
        /// </summary>
        Texture2D Make(int n, Func<float, float, Color> f)
        {
            var t = new Texture2D(GraphicsDevice, n, n); var d = new Color[n * n];
            for (int y = 0; y < n; y++) for (int x = 0; x < n; x++) d[y * n + x] = f((x + .5f) / n * 2 - 1, (y + .5f) / n * 2 - 1);
            t.SetData(d); return t;
        }
        string SavePath => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mellavo", "save.txt");
        /// <summary>
        /// Writes v when given, else the current level. Errors are ignored, so a failed save does
        /// not stop play.
        /// </summary>
        void SaveLv(int v = -1) { try { System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(SavePath)); System.IO.File.WriteAllText(SavePath, (v < 0 ? lv : v).ToString()); } catch { } }
        /// <summary>
        /// Any missing file or bad content gives level 0; other values are clamped to 0..2.
        /// </summary>
        int LoadLv() { try { return Math.Max(0, Math.Min(2, int.Parse(System.IO.File.ReadAllText(SavePath)))); } catch { return 0; } }
        void LoadLevel(int n, float sx)
        {
            // LevelGen builds the same layout for the same n, so a respawn restores every enemy
            // and soul.
            lv = n; L = LevelGen.Make(n);
            // Removes every non-boss foe whose x is below sx+150. At a checkpoint this also drops
            // the foes behind it, not just those near the spawn.
            L.Foes.RemoveAll(f => f.X < sx + 150 && !f.Boss);    // never materialize right in front of the spawn
            // en and L.Foes are the same list from here on.
            en = L.Foes; proj.Clear(); clones.Clear(); pt.Clear(); fx.Clear(); trail.Clear();
            P = new Player { X = sx, Y = G, Facing = 1, Health = 100, Energy = 50 };
            // Checkpoints at or behind the spawn are marked lit so they cannot heal again.
            checkX = sx; lit = new bool[L.Checks.Count];
            for (int i = 0; i < lit.Length; i++) lit[i] = L.Checks[i] <= sx;
            // The camera is placed so the player sits 448 px from the left, within the level's
            // bounds; a spawn at 250 clamps to 0.
            bossDead = false; ult = 0; ultHit = true; cam = Cl(sx - 448, 0, L.GateX + 400 - W); camY = 0;
            banS = "LEVEL " + (n + 1) + "  -  " + L.ThemeData.Name; banT = 3.2f;
            PlaySong(L.ThemeData.Style);
        }
        bool InGap(float x) { foreach (var g in L.Gaps) if (x > g.X && x < g.Y) return true; return false; }
        float FloorBelow(float x, float y)
        {
            // Over an open gap the floor starts at 99999, otherwise at G. It then takes the
            // highest platform under x whose top is no more than 4 px above y. At y = 500 with
            // platforms at 464 and 538, 464 is too high, so 538 is used.
            float f = InGap(x) ? 99999 : G; foreach (var pl in L.Plats) if (x >= pl.X && x <= pl.X + pl.Width && pl.Y >= y - 4 && pl.Y < f) f = pl.Y; return f;
        }
        void Burst(float X, float Y, int n, Color col, float sp = 300, float sz = 3, float g = 600, float life = .6f)
        {
            // Stops adding once 2200 particles exist, so big bursts cannot grow the list without
            // limit.
            for (int i = 0; i < n && pt.Count < 2200; i++)
            {
                // Each particle gets a random direction and a speed of 20–100% of sp.
                float a = Rf(0, 6.283f), p = Rf(.2f, 1) * sp;
                // MaxLife is the full life while Life starts at 40–100% of it, so some particles
                // start already partly faded.
                pt.Add(new Part { X = X, Y = Y, VelocityX = MathF.Cos(a) * p, VelocityY = MathF.Sin(a) * p, Life = Rf(.4f, 1) * life, MaxLife = life, Size = Rf(.5f, 1) * sz, Color = col, Gravity = g });
            }
        }
        void Arc(float X, float Y, int f, float r, Color c, float l = .22f, float a = 0) { fx.Add(new Effect { Key = "arc", X = X, Y = Y, Facing = f, Radius = r, Life = l, MaxLife = l, Color = c, Angle = a }); }
        void Ring(float X, float Y, float r, Color c, float l = .5f) { fx.Add(new Effect { Key = "ring", X = X, Y = Y, Radius = r, Life = l, MaxLife = l, Color = c }); }
        void Smoke(float X, float Y, float vx)
        {
            // Smoke rises under negative gravity; UpdFx slows it and grows it each frame.
            if (pt.Count >= 2200) return; pt.Add(new Part { X = X, Y = Y, VelocityX = vx + Rf(-20, 20), VelocityY = Rf(-70, -15), Life = Rf(.6f, 1.1f), MaxLife = 1.1f, Size = Rf(12, 24), Color = new Color(10, 5, 18), Gravity = -30, IsDark = true });
        }
        void Die()
        {
            // The Dead check makes repeat calls in the same frame do nothing.
            if (P.Dead) return; P.Dead = true; P.Health = 0; state = "dead";
            Burst(P.X, P.Y - 60, 90, VI, 650, 6, 200, 1.7f); for (int i = 0; i < 18; i++) Smoke(P.X, P.Y - 40, Rf(-120, 120));
            // Music drops to .15 and stays there until PlaySong restarts it at respawn.
            shake = 30; Sfx("kill", P.X); if (musInst != null) musInst.Volume = 0.15f;      // death: brief stinger + dim music until respawn
        }
        void HurtP(float d, int dir)
        {
            // Damage is ignored while invulnerable, dashing, dead or during the eclipse.
            if (P.Inv > 0 || P.Dash > 0 || P.Dead || ult > 0) return;
            // A hit gives .9 s of invulnerability, knocks the player up and away from dir, and
            // cancels any combo, swing or charge.
            P.Health -= d; P.Inv = .9f; P.VelocityX = dir * 380; P.VelocityY = -300; P.Ground = false; P.Combo = 0; P.Attack = 0; P.Charge = 0;
            shake = 16; flash = .35f; hitstop = .06f; Burst(P.X, P.Y - 70, 24, RD, 420, 4, 600, .6f);
            Sfx("hurt", P.X); if (P.Health <= 0) Die();
        }
        void HitE(Enemy e, float d, float kx)
        {
            // Dead enemies take no further hits. Bosses keep only 15% of the knockback and are
            // never popped upward.
            if (e.Dead) return; e.Aggro = true; e.Hp -= d; e.Flash = .1f; e.VelocityX = kx * (e.Boss ? .15f : 1); if (!e.Boss) e.VelocityY = -220;
            // A hit stops a normal enemy's wind-up and puts it into a half-second recovery; bosses
            // keep attacking.
            if (e.State == 1 && !e.Boss) { e.State = 3; e.Timer = .5f; }
            // Damage gives energy at 30%: a 28-damage hit gives 8.4.
            P.Energy = Math.Min(100, P.Energy + d * .3f);
            // Hits above 30 damage shake harder; Math.Max keeps a stronger shake or hitstop
            // already running.
            hitstop = Math.Max(hitstop, .05f); shake = Math.Max(shake, d > 30 ? 18 : 8);
            Burst(e.X, e.Y - 60 * e.Scale, 16, WH, 450, 3, 500, .35f); Burst(e.X, e.Y - 60 * e.Scale, 12, RD, 320, 4, 700, .5f);
            Sfx("hit", e.X);
            if (e.Hp <= 0)
            {
                // Dead enemies stay in en until UpdatePlay removes them after the enemy updates.
                e.Dead = true; kills++;
                Burst(e.X, e.Y - 60 * e.Scale, 30, VI, 160, 6, -260, 1.5f); Burst(e.X, e.Y - 60 * e.Scale, 34, WH, 520, 3, 400, .5f);
                Ring(e.X, e.Y - 60, 100, VI, .6f); shake = Math.Max(shake, e.Boss ? 38 : 14);
                Sfx("kill", e.X);
                // A boss kill opens the gate and gives a long freeze, a flash and a large ring.
                if (e.Boss) { bossDead = true; hitstop = .4f; flash = .9f; banS = "BOSS DEFEATED - THE SOUL GATE OPENS"; banT = 3.5f; Ring(e.X, e.Y - 100, 900, OR, 1); Sfx("boom", e.X); }
            }
        }
        void SlashHit()
        {
            // Combo step 2 reaches 240 px and deals 28; steps 0 and 1 reach 185 and deal 12 and
            // 14.
            float range = P.Combo == 2 ? 240 : 185, d = new[] { 12f, 14f, 28f }[P.Combo];
            // The arc tilts up, down or level by combo step, so the three swings look different.
            Arc(P.X, P.Y - 70, P.Facing, range * (P.Combo == 2 ? 1.1f : 0.9f), P.Combo == 2 ? VI : CY, .25f, new[] { -.35f, .35f, 0 }[P.Combo]);
            if (P.Combo == 2) { Ring(P.X, P.Y - 60, 190, VI, .4f); Burst(P.X + P.Facing * 90, P.Y - 70, 28, VI, 520, 4, 600, .6f); }
            Sfx(P.Combo == 2 ? "slash3" : "slash", P.X);
            foreach (var e in en)
            {
                // ahead is distance in the facing direction. Every enemy from 40 px behind to
                // range plus 20 px per unit of scale ahead, within 160 px vertically, is hit.
                // Damage grows 5% per level, so combo step 2 on lv 2 deals 30.8 and gets the heavy
                // shake.
                float ahead = (e.X - P.X) * P.Facing;
                if (ahead > -40 && ahead < range + 20 * e.Scale && Math.Abs(e.Y - P.Y) < 160) HitE(e, d * (1 + lv * .05f), P.Facing * (P.Combo == 2 ? 700 : 380));
            }
            // Enemy projectiles within range on either side, except pillars, are cut down for 6
            // energy each.
            foreach (var z in proj)
            {
                if (z.IsPlayerOwned || z.Key == "pillar") continue;
                if (Math.Abs(z.X - P.X) < range && Math.Abs(z.Y - (P.Y - 70)) < 120) { z.Life = 0; P.Energy = Math.Min(100, P.Energy + 6); Burst(z.X, z.Y, 14, CY, 300, 3, 600, .6f); }
            }
        }
        void Explode(Proj p)
        {
            // Blast radius is 7 times the projectile radius. A full 1.5 s charge gives radius 54
            // and a 378 px blast.
            float rr = 210 * p.Radius / 30; Ring(p.X, p.Y, rr, CY, .5f); Ring(p.X, p.Y, rr * .6f, WH, .35f);
            Burst(p.X, p.Y, 80, CY, 800, 5, 100, .8f); Burst(p.X, p.Y, 30, WH, 600, 3, 0, .5f); shake = 24; flash = .2f; hitstop = .08f;
            Sfx("ras", p.X);
            // Every enemy in the blast box is hit, not only the one the projectile touched.
            foreach (var e in en) if (Math.Abs(e.X - p.X) < rr + 20 && Math.Abs(e.Y - p.Y) < rr) HitE(e, p.Damage, Sg(e.X - p.X) * 600);
        }
        /// <summary>
        /// A ground-level enemy projectile; Slam and the shogun's attack send these in both
        /// directions.
        /// </summary>
        void Wave(float x, int dir, float spd = 480) { proj.Add(new Proj { Key = "wave", X = x, Y = G - 30, VelocityX = dir * spd, Life = 2.2f, Radius = 34, Damage = 16 }); }
        /// <summary>
        /// Besides the two waves, the slam hurts a player within 180 px only if they are on the
        /// ground, so jumping avoids it.
        /// </summary>
        void Slam(Enemy e) { Wave(e.X, 1); Wave(e.X, -1); Ring(e.X, G - 10, 280, e.Kind == 2 ? OR : RD, .5f); Burst(e.X, G - 10, 40, OR, 500, 5, 500, .6f); shake = 24; Sfx("boom", e.X); if (Math.Abs(P.X - e.X) < 180 && P.Ground) HurtP(22, Sg(P.X - e.X)); }

        // ---------------- enemies ----------------
        void UpdE(Enemy e, float dt)
        {
            // dx is positive when the player is to the right.
            float dx = P.X - e.X, ad = Math.Abs(dx);
            e.Phase += dt; e.Flash -= dt;
            // Until aggroed an enemy only turns to face the player: no gravity, movement or
            // attacks. Bosses notice from 950 px, others from 680.
            if (!e.Aggro)
            {
                if (ad < (e.Boss ? 950 : 680) && !P.Dead) e.Aggro = true;
                else { e.Facing = dx > 0 ? 1 : -1; return; }
            }
            // Facing is locked during a leap (State 2) and the wraith's rear strike (State 5).
            if (e.State != 2 && e.State != 5) e.Facing = dx > 0 ? 1 : -1;
            // Gravity of 2300 px/s² stops only at the ground line G.
            e.VelocityY += 2300 * dt; e.Y += e.VelocityY * dt;
            if (e.Y >= G) { e.Y = G; if (e.VelocityY > 0) e.VelocityY = 0; }
            // x stays inside the foe's own range, 30 px in from MinGap and MaxGap.
            e.X = Cl(e.X + e.VelocityX * dt, e.MinGap + 30, e.MaxGap - 30);
            // Knockback fades to 2% per second; at 60 fps that is about ×.937 a frame. Leaps are
            // exempt so their arc is kept.
            if (e.State != 2) e.VelocityX *= MathF.Pow(.02f, dt);
            // MoveSpeed is cleared every frame and set only by the movement code below.
            e.Timer -= dt; e.MoveSpeed = 0;
            int ty = e.Type;
            if (e.Boss) { UpdBoss(e, dt, dx, ad); return; }
            if (e.State == 0)
            {
                if (ty == 2) // archer keeps its distance
                {
                    // Archers keep between 360 and 560 px away: backing off when closer, advancing
                    // when farther.
                    int dir = ad < 360 ? -1 : ad > 560 ? 1 : 0;
                    e.X = Cl(e.X + dir * e.Facing * e.Speed * dt, e.MinGap + 30, e.MaxGap - 30); e.MoveSpeed = dir;
                    // A ready archer within 720 px starts a .6 s aim.
                    if (e.Timer <= 0 && ad < 720) { e.State = 1; e.Timer = .6f; Sfx("tele", e.X); }
                }
                else
                {
                    // Samurai strike from 125 px; kunai foes leap from up to 260.
                    float reach = ty == 1 ? 125 : 260;
                    // They walk in while out of reach, and keep closing to 100 or 120 px while the
                    // cooldown runs.
                    if (ad > (ty == 1 ? 100 : 120) && (ad > reach || e.Timer > 0)) { e.X = Cl(e.X + e.Facing * e.Speed * dt, e.MinGap + 30, e.MaxGap - 30); e.MoveSpeed = 1; }
                    if (e.Timer <= 0 && ad <= reach) { e.State = 1; e.Timer = ty == 1 ? .65f : .4f; Sfx("tele", e.X); }
                }
            }
            else if (e.State == 1 && e.Timer <= 0)
            {
                // vx = dx/.59 matches the flight time of a -680 jump under 2300 gravity
                // (2·680/2300 ≈ .59 s), so the foe lands near where the player stood; speed is
                // clamped to ±720.
                if (ty == 0) { e.State = 2; e.Air = 0; e.VelocityY = -680; e.VelocityX = Cl(dx / .59f, -720, 720); Sfx("dash", e.X); } // leap at the player
                else if (ty == 1)
                {
                    Arc(e.X + e.Facing * 20, e.Y - 70, e.Facing, 130, new Color(255, 64, 32), .22f, 0); Sfx("slash", e.X);
                    // The slash hurts only if the player is within 160 px and 130 px vertically
                    // when it lands.
                    if (ad < 160 && Math.Abs(P.Y - e.Y) < 130) HurtP(16, e.Facing);
                    e.State = 3; e.Timer = .8f;
                }
                else
                {
                    // Aims from bow height at the player's chest (70 px above the feet) at 640
                    // px/s.
                    float ang = MathF.Atan2(P.Y - 70 - (e.Y - 80), P.X - e.X);
                    proj.Add(new Proj { Key = "arrow", X = e.X + e.Facing * 30, Y = e.Y - 80, VelocityX = MathF.Cos(ang) * 640, VelocityY = MathF.Sin(ang) * 640, Life = 2.5f, Radius = 10, Damage = 10 });
                    e.State = 3; e.Timer = .7f; Sfx("arrow", e.X);
                }
            }
            else if (e.State == 2)
            {
                e.Air += dt;
                // Leaves a red afterimage every frame of the leap.
                fx.Add(new Effect { Key = "ghost", X = e.X, Y = e.Y, Facing = e.Facing, Life = .2f, MaxLife = .2f, Color = RD, IsFoe = true });
                // HasActed allows one hit per leap.
                if (!e.HasActed && ad < 70 && Math.Abs(P.Y - e.Y) < 130) { e.HasActed = true; HurtP(13, e.Facing); }
                // The leap ends on touching ground after at least .15 s in the air, which skips
                // the takeoff frame.
                if (e.Air > .15f && e.Y >= G) { e.State = 3; e.Timer = .6f; e.VelocityX = 0; e.HasActed = false; }
            }
            else if (e.State == 3 && e.Timer <= 0) { e.State = 0; e.Timer = Rf(.7f, 1.5f); }
            // The walk cycle advances only while moving.
            e.Walk += dt * (e.MoveSpeed != 0 ? 1 : 0);
        }
        void UpdBoss(Enemy e, float dt, float dx, float ad)
        {
            int k = e.Kind;
            if (e.State == 0)
            {
                // The wraith keeps 470 px away and retreats when under 230; the others close to
                // 200.
                float keep = k == 1 ? 470 : 200;
                if (ad > keep) { e.X = Cl(e.X + e.Facing * e.Speed * dt, e.MinGap + 30, e.MaxGap - 30); e.MoveSpeed = 1; }
                else if (k == 1 && ad < 230) { e.X = Cl(e.X - e.Facing * e.Speed * .8f * dt, e.MinGap + 30, e.MaxGap - 30); e.MoveSpeed = -1; }
                // Cnt counts each wind-up, so the first attack sees Cnt = 1. For the warlord this
                // gives slam, slam, leap, and then repeats.
                if (e.Timer <= 0) { e.State = 1; e.Cnt++; e.Timer = .85f; Sfx("tele", e.X); }
            }
            else if (e.State == 1 && e.Timer <= 0)
            {
                int step = e.Cnt % 3;
                if (k == 0) // warlord: leap every third attack, otherwise slam
                {
                    // Leaps aim 10% past the player, capped at 650 px/s; the landing in State 2
                    // slams.
                    if (step == 0) { e.VelocityY = -950; e.VelocityX = Cl(dx * 1.1f, -650, 650); e.State = 2; e.Air = 0; Sfx("slash3", e.X); }
                    else { Slam(e); e.State = 3; e.Timer = 1.1f; }
                }
                else if (k == 1) // wraith: vanish and strike from behind, otherwise a fan of orbs
                {
                    // Step 0 fades the wraith out for .45 s before it reappears behind the player.
                    if (step == 0) { e.State = 4; e.Timer = .45f; Sfx("tele", e.X); }
                    else
                    {
                        // Five orbs spread .22 rad apart, centred on the player's chest.
                        for (int i = -2; i <= 2; i++)
                        {
                            float ang = MathF.Atan2(P.Y - 70 - (e.Y - 110), P.X - e.X) + i * .22f;
                            proj.Add(new Proj { Key = "orb", X = e.X + e.Facing * 30, Y = e.Y - 110, VelocityX = MathF.Cos(ang) * 430, VelocityY = MathF.Sin(ang) * 430, Life = 3, Radius = 16, Damage = 12 });
                        }
                        Sfx("arrow", e.X); e.State = 3; e.Timer = 1.2f;
                    }
                }
                else if (step == 0) { Wave(e.X, 1, 600); Wave(e.X, -1, 600); Ring(e.X, G, 300, OR, .5f); shake = 18; Sfx("boom", e.X); e.State = 3; e.Timer = 1.1f; }
                else if (step == 1) // fire pillars around the player
                {
                    // Pillars at the player's x and 140 and 280 px to either side. Outer ones
                    // erupt .08 s later per step out, giving a ripple.
                    for (int i = -2; i <= 2; i++) proj.Add(new Proj { Key = "pillar", X = P.X + i * 140, Y = G, Life = 1.7f, SpawnTime = .95f + Math.Abs(i) * .08f, Radius = 40, Damage = 20 });
                    Sfx("tele", e.X); e.State = 3; e.Timer = 1.4f;
                }
                else { e.VelocityY = -950; e.VelocityX = Cl(dx * 1.1f, -650, 650); e.State = 2; e.Air = 0; Sfx("slash3", e.X); }
            }
            else if (e.State == 2)
            {
                e.Air += dt;
                // On landing after at least .25 s of flight the boss slams.
                if (e.Air > .25f && e.Y >= G) { Slam(e); e.State = 3; e.Timer = 1; e.VelocityX = 0; }
            }
            else if (e.State == 4)
            {
                // Fades out over a quarter second.
                e.Alpha = Math.Max(0, e.Alpha - dt * 4);
                // Reappears 150 px behind the player, facing the way the player faces, toward the
                // player's back.
                if (e.Timer <= 0) { e.X = Cl(P.X - P.Facing * 150, e.MinGap + 30, e.MaxGap - 30); e.Facing = P.Facing; e.State = 5; e.Timer = .4f; e.Alpha = 1; Burst(e.X, e.Y - 80, 36, VI, 400, 5, 0, .6f); }
            }
            else if (e.State == 5 && e.Timer <= 0)
            {
                Arc(e.X + e.Facing * 20, e.Y - 90, e.Facing, 200, VI, .25f, 0); Sfx("slash3", e.X);
                // Hits within 220 px and 140 px vertically when the strike lands.
                if (Math.Abs(P.X - e.X) < 220 && Math.Abs(P.Y - e.Y) < 140) HurtP(22, e.Facing);
                e.State = 3; e.Timer = .9f;
            }
            else if (e.State == 3 && e.Timer <= 0) { e.State = 0; e.Timer = Rf(.4f, .9f); }
            e.Walk += dt * (e.MoveSpeed != 0 ? 1 : 0);
        }

        // ---------------- update ----------------
        protected override void Update(GameTime gt)
        {
            // Keeping the previous state lets Pr react only on the frame a key goes down.
            prev = cur; cur = Keyboard.GetState();
            // dt is capped at .033 s so a long frame cannot move bodies far enough to pass through
            // floors.
            float dt = Math.Min(.033f, (float)gt.ElapsedGameTime.TotalSeconds);
            t += dt;
            if (Pr(Keys.Escape)) Exit();                                  // close the game
            if (Pr(Keys.F11)) gdm.ToggleFullScreen();                     // fullscreen toggle
            // Enter plays the level already loaded; N clears the save and rebuilds level 0.
            if (state == "title") { if (Pr(Keys.Enter)) state = "play"; if (Pr(Keys.N)) { lv = 0; SaveLv(0); LoadLevel(0, 250); } } // N = new game (overwrites save)
            else if (state == "dead") { if (Pr(Keys.Enter)) { LoadLevel(lv, checkX); state = "play"; } }
            else if (state == "win")
            {
                winT += dt;
                if (Pr(Keys.Enter) && winT > 1)
                {
                    // After the third level the save resets to level 0 and the ending screen
                    // shows.
                    if (lv >= 2) { lv = 0; SaveLv(0); state = "end"; winT = 0; }   // game complete: progression resets
                    else { lv++; SaveLv(lv); LoadLevel(lv, 250); state = "play"; }
                }
            }
            else if (state == "end")
            {
                // game complete: back to the beginning of the journey
                if (Pr(Keys.Enter)) { LoadLevel(0, 250); state = "title"; }
            }
            if (state == "play")
            {
                // dt is reduced in place, so play runs at 10% speed and UpdFx below is slowed too.
                // hitstop counts down by the reduced dt, so .05 s of hitstop lasts about .5 s of
                // real time.
                if (hitstop > 0) { hitstop -= dt; dt *= .1f; }
                UpdatePlay(dt);
            }
            // Runs in every state, so particles keep moving behind the title, death and win
            // screens.
            UpdFx(dt);
            base.Update(gt);
        }
        void UpdatePlay(float dt)
        {
            // The banner fades only during play.
            if (banT > 0) banT -= dt;
            // -1, 0 or 1; holding both directions cancels to 0.
            int mx = (Dn(Keys.D) || Dn(Keys.Right) ? 1 : 0) - (Dn(Keys.A) || Dn(Keys.Left) ? 1 : 0);
            if (!P.Dead)
            {
                // Timers run below zero freely; every check uses ≤ 0.
                P.Inv -= dt; P.DashCooldown -= dt; P.KunaiCooldown -= dt; P.ComboTimer -= dt;
                // Ground and fall speed from before this step, used for the landing effects.
                bool was = P.Ground; float oldvy = P.VelocityY;
                // A dash moves 1200 px/s forward with gravity off and no floor checks, so it
                // carries the player level across a gap.
                if (P.Dash > 0) { P.Dash -= dt; P.X += P.Facing * 1200 * dt; P.VelocityY = 0; fx.Add(new Effect { Key = "ghost", X = P.X, Y = P.Y, Facing = P.Facing, Life = .3f, MaxLife = .3f, Color = PU }); }
                else
                {
                    // Steering is weaker while charging (35%) or swinging (65%).
                    float accel = P.Charge > 0 ? .35f : (P.Attack > 0 ? .65f : 1f);
                    // Speed eases toward the target, 14/s on the ground and 6/s in the air; a 60
                    // fps ground frame closes about 23% of the difference.
                    P.VelocityX += (mx * 420 * accel - P.VelocityX) * Math.Min(1, dt * (P.Ground ? 14 : 6));
                    // Facing is locked during swings and charging.
                    if (mx != 0 && P.Attack <= 0 && P.Charge <= 0) P.Facing = mx;
                    // Coyote time: after walking off a ledge the player has .1 s to jump from the
                    // ground; after that the first jump is used up and only the air jump remains.
                    if (P.Ground) P.CoyoteTime = .1f; else { P.CoyoteTime -= dt; if (P.CoyoteTime <= 0 && P.JumpCount == 0) P.JumpCount = 1; }
                    // A second press in the air gives the double jump; JumpCount allows two.
                    if (Pr(Keys.Space) || Pr(Keys.W) || Pr(Keys.Up)) { if (P.JumpCount < 2) { P.VelocityY = -850; P.JumpCount++; P.Ground = false; Burst(P.X, P.Y, 14, PU, 240, 3, 300, .4f); Sfx("jump", P.X); } }
                    // Gravity and motion are applied, then Ground is cleared until a landing sets
                    // it again.
                    float oldy = P.Y; P.VelocityY += 2300 * dt; P.X += P.VelocityX * dt; P.Y += P.VelocityY * dt; P.Ground = false;
                    // Landing is checked only while falling, so the player passes up through
                    // platforms.
                    if (P.VelocityY >= 0)
                    {
                        float best = 1e9f;
                        // The ground counts only outside gaps and only if this step crossed it
                        // from above (old y at most 1 px below it).
                        if (!InGap(P.X) && oldy <= G + 1 && P.Y >= G) best = G;
                        // A platform counts when it lies under the player and was crossed in this
                        // step; the highest crossed surface wins.
                        foreach (var pl in L.Plats) if (P.X >= pl.X && P.X <= pl.X + pl.Width && oldy <= pl.Y + 1 && P.Y >= pl.Y && pl.Y < best) best = pl.Y;
                        if (best < 1e8f) { P.Y = best; P.VelocityY = 0; P.Ground = true; P.JumpCount = 0; }
                    }
                }
                // Landing dust and sound play only after falling faster than 450 px/s.
                if (P.Ground && !was && oldvy > 450) { Sfx("land", P.X); for (int i = 0; i < 6; i++) Smoke(P.X + Rf(-20, 20), P.Y - 4, Rf(-80, 80)); }
                // Falling 380 px below the ground line means a gap fall, which kills.
                if (P.Y > G + 380) { Sfx("fall", P.X); Die(); }                                             // falling into a gap kills
                // Before the boss dies the player stops 90 px short of the gate; after that 60 px
                // past it.
                P.X = Cl(P.X, 40, bossDead ? L.GateX + 60 : L.GateX - 90);
                P.Run = P.Ground && Math.Abs(P.VelocityX) > 60;
                // Standing within 6 px of the ground over a spike span hurts. The -620 bounce
                // applies even when HurtP ignores the hit during invulnerability, so the player is
                // always thrown off the spikes.
                if (P.Ground && P.Y >= G - 6) foreach (var s in L.Spikes) if (P.X > s.X && P.X < s.Y) { HurtP(30, -P.Facing); P.VelocityY = -620; }
                if (P.Run || P.Dash > 0 || P.Attack > 0) if (rnd.NextDouble() < .6) Smoke(P.X - P.Facing * Rf(10, 34), P.Y - Rf(0, 50), -P.Facing * Rf(20, 70));
                // A dash lasts .17 s, has a .65 s cooldown and grants at least .3 s of
                // invulnerability.
                if (Pr(Keys.LeftShift) || Pr(Keys.RightShift)) if (P.DashCooldown <= 0) { P.Dash = .17f; P.DashCooldown = .65f; P.Inv = Math.Max(P.Inv, .3f); Burst(P.X, P.Y - 60, 22, PU, 300, 4, 600, .6f); Sfx("dash", P.X); }
                if (P.Attack > 0)
                {
                    float dur = P.Combo == 2 ? .42f : .28f; P.AttackTimer += dt; P.Attack -= dt;
                    float sw = P.AttackTimer / dur;
                    // The same scythe geometry the drawing uses, so the trail matches the blade:
                    // point 12 is the tip, point 6 the bend.
                    Vector2[] m = ScytheGeom(P.X, P.Y, P.Facing, 1f, ScytheAng(sw, P.Combo, false, false, false, t), sw, out _, out _, out _);
                    // The first sample of a swing (within 1.5 frames of its start) is marked so
                    // DrawFx does not join it to the previous swing.
                    trail.Add(new Trail { Start = m[6], End = m[12], Life = .3f, IsBroken = P.AttackTimer <= dt * 1.5f });
                    if (rnd.NextDouble() < .8) pt.Add(new Part { X = m[12].X, Y = m[12].Y, VelocityX = Rf(-40, 40), VelocityY = Rf(-80, -20), Life = .5f, MaxLife = .5f, Size = 5, Color = P.Combo == 2 ? VI : CY, Gravity = -60 });
                    // Each swing deals damage once, .11 s in (.17 s for the third step), while the
                    // blade is mid-swing.
                    if (P.Hit) if (P.AttackTimer > (P.Combo == 2 ? .17f : .11f)) { P.Hit = false; SlashHit(); }
                }
                // A new swing can start .18 s into the current one, which chains the combo.
                if (Pr(Keys.J) && P.Dash <= 0 && P.Charge <= 0) if (P.Attack <= 0 || P.AttackTimer > .18f)
                    {
                        // The combo advances only if pressed within .75 s of the last press,
                        // cycling 0, 1, 2, 0.
                        P.Combo = P.ComboTimer > 0 ? (P.Combo + 1) % 3 : 0; P.Attack = P.Combo == 2 ? .42f : .28f; P.AttackTimer = 0; P.Hit = true; P.ComboTimer = .75f;
                        // Each swing lunges the player forward, harder on the third step.
                        P.VelocityX = P.Facing * (P.Combo == 2 ? 450 : 280);
                    }
                // Three kunai fan out; the outer ones move ±82.8 px/s vertically against 1150
                // forward.
                if (Pr(Keys.K) && P.KunaiCooldown <= 0 && P.Dash <= 0) { P.KunaiCooldown = .2f; foreach (float dy in new[] { -.12f, 0, .12f }) proj.Add(new Proj { IsPlayerOwned = true, Key = "kunai", X = P.X + P.Facing * 30, Y = P.Y - 72, VelocityX = P.Facing * 1150, VelocityY = dy * 1150 * .6f, Damage = 9, Life = 1.1f, Radius = 8 }); Sfx("kunai", P.X); }
                // Charging needs 25 energy and builds Charge up to 1.5 s while L is held.
                if (Dn(Keys.L) && P.Energy >= 25 && P.Attack <= 0 && P.Dash <= 0)
                {
                    P.Charge = Math.Min(1.5f, P.Charge + dt);
                    float a = Rf(0, 6.283f), r = Rf(60, 120);
                    // Particles spawn on a ring 60–120 px from the orb and fly inward at four
                    // times that distance per second. Over their .25 s life they reach the centre
                    // exactly.
                    pt.Add(new Part { X = P.X + P.Facing * 45 + MathF.Cos(a) * r, Y = P.Y - 75 + MathF.Sin(a) * r, VelocityX = -MathF.Cos(a) * r * 4, VelocityY = -MathF.Sin(a) * r * 4, Life = .25f, MaxLife = .25f, Size = 3, Color = CY });
                }
                else if (P.Charge > 0)
                {
                    // Releasing after more than .3 s fires; a shorter charge is dropped and costs
                    // nothing.
                    if (P.Charge > .3f && P.Energy >= 25)
                    {
                        // Scale runs from .84 to 1.8, and damage from 32 + 22·Charge up to 65 at a
                        // full charge.
                        float sc = .6f + P.Charge * .8f;
                        proj.Add(new Proj { IsPlayerOwned = true, Key = "ras", X = P.X + P.Facing * 60, Y = P.Y - 75, VelocityX = P.Facing * 560, Radius = 30 * sc, Damage = 32 + P.Charge * 22, Life = 1.5f });
                        P.Energy -= 25; shake = 10; Sfx("ras", P.X);
                    }
                    P.Charge = 0;
                }
                // Two clones appear 90 px to each side and last 7 s.
                if (Pr(Keys.E) && P.Energy >= 40) { P.Energy -= 40; foreach (int o in new[] { -1, 1 }) { clones.Add(new Clone { X = P.X + o * 90, Facing = P.Facing, Lifetime = 7, Cooldown = .2f }); Burst(P.X + o * 90, G - 60, 30, new Color(223, 233, 255), 300, 6, -100, .7f); } Sfx("clone", P.X); }
                // The eclipse uses all energy and gives 2 s of invulnerability.
                if (Pr(Keys.Q) && P.Energy >= 100 && ult <= 0) { P.Energy = 0; ult = 1.4f; ultHit = false; P.Inv = 2; Sfx("ult", P.X); }
                // Passing a checkpoint lights it, moves the respawn point there and heals 40 up to
                // MaxHealth.
                for (int i = 0; i < L.Checks.Count; i++) if (!lit[i] && P.X > L.Checks[i]) { lit[i] = true; checkX = L.Checks[i]; P.Health = Math.Min(P.MaxHealth, P.Health + 40); Burst(checkX, G - 60, 50, L.ThemeData.Accent, 400, 5, -200, 1.2f); Ring(checkX, G - 60, 200, L.ThemeData.Accent, .8f); Sfx("check", checkX); banS = "CHECKPOINT"; banT = 1.6f; }
                // A soul is collected within 46 px horizontally and 90 px vertically of the
                // player's chest.
                foreach (var s in L.Souls) if (!s.Got && Math.Abs(P.X - s.X) < 46 && Math.Abs((P.Y - 60) - s.Y) < 90) { s.Got = true; P.Energy = Math.Min(100, P.Energy + 15); Burst(s.X, s.Y, 20, VI, 300, 4, -100, .6f); Sfx("soul", s.X); }
                // The next level is saved, capped at 2, as soon as the player reaches the open
                // gate.
                if (bossDead && P.X >= L.GateX - 20) { state = "win"; winT = 0; SaveLv(Math.Min(2, lv + 1)); Sfx("win", P.X); }
            }
            // The eclipse lasts 1.4 s, and it strikes once when ult drops below 1.0, .4 s in. The
            // enemy update below is skipped until ult falls to .9, so foes freeze for the first
            // half second.
            if (ult > 0)
            {
                ult -= dt;
                if (!ultHit && ult < 1.0f)
                {
                    ultHit = true; flash = 1; shake = 45;
                    // Every enemy within 1100 px horizontally takes 95 damage, or 120 for bosses.
                    foreach (var e in en) if (Math.Abs(e.X - P.X) < 1100) HitE(e, e.Boss ? 120 : 95, Sg(e.X - P.X) * 500);
                    for (int i = 0; i < 6; i++) Arc(P.X + (i - 2.5f) * 220, P.Y - 130, i % 2 == 0 ? -1 : 1, 300 + i * 20, VI, .5f, Rf(-.6f, .6f));
                    Ring(P.X, P.Y - 80, 900, VI, .8f); Burst(P.X, P.Y - 80, 160, VI, 1200, 6, 0, 1);
                }
            }
            // enemies are frozen during the start of the eclipse
            if (ult <= 0.9f) foreach (var e in en) UpdE(e, dt);
            // Dead enemies are removed after all updates so clones and projectiles only target
            // living ones.
            en.RemoveAll(e => e.Dead);
            foreach (var k in clones)
            {
                k.Lifetime -= dt; k.Time += dt; k.Cooldown -= dt; k.MoveSpeed = 0;
                // Clones target the enemy nearest by x alone.
                Enemy tg = null; float bd = 9e9f; foreach (var e in en) { float d = Math.Abs(e.X - k.X); if (d < bd) { bd = d; tg = e; } }
                // Within 900 px a clone chases its target; at 100 px it strikes for 10 every .55
                // s. Otherwise it follows the player, stopping 140 px away.
                if (tg != null && bd < 900)
                {
                    k.Facing = Sg(tg.X - k.X);
                    if (bd > 100) { k.X += k.Facing * 330 * dt; k.MoveSpeed = 1; }
                    else if (k.Cooldown <= 0) { k.Cooldown = .55f; k.AttackTime = 0; Arc(k.X + k.Facing * 30, G - 70, k.Facing, 130, new Color(223, 233, 255), .2f, 0); HitE(tg, 10, k.Facing * 300); }
                }
                else { k.Facing = Sg(P.X - k.X); if (Math.Abs(P.X - k.X) > 140) { k.X += k.Facing * 330 * dt; k.MoveSpeed = 1; } }
                // AttackTime drives the .28 s swing animation, then returns to -1.
                if (k.AttackTime >= 0) { k.AttackTime += dt; if (k.AttackTime > 0.28f) k.AttackTime = -1; }
                // An expiring clone bursts on its last frame before being removed below.
                if (k.Lifetime <= 0) Burst(k.X, G - 60, 25, new Color(223, 233, 255), 250, 5, -100, .6f);
            }
            clones.RemoveAll(k => k.Lifetime <= 0);
            foreach (var pr in proj)
            {
                pr.Life -= dt;
                // Pillars do not move. They hurt during the .45 s after SpawnTime passes zero, and
                // only if the player is below y 280, so a high jump clears them.
                if (pr.Key == "pillar")
                {
                    pr.SpawnTime -= dt;
                    if (pr.SpawnTime <= 0 && pr.SpawnTime > -0.45f && Math.Abs(P.X - pr.X) < 45 && P.Y > 280) HurtP(pr.Damage, Sg(P.X - pr.X));
                    continue;
                }
                pr.X += pr.VelocityX * dt; pr.Y += pr.VelocityY * dt;
                if (pr.IsPlayerOwned)
                {
                    // Player shots leave sparks; the rasengan's scale with its radius.
                    pt.Add(new Part { X = pr.X, Y = pr.Y, VelocityX = Rf(-30, 30), VelocityY = Rf(-30, 30), Life = .3f, MaxLife = .3f, Size = pr.Key == "ras" ? pr.Radius * .5f : 3, Color = CY });
                    // Hit box: the enemy's width plus the shot's radius, from 125 px above the
                    // feet per unit of scale to 10 px below. pr.Life > 0 lets a shot hit only one
                    // enemy.
                    foreach (var e in en)
                        if (!e.Dead && pr.Life > 0 && Math.Abs(pr.X - e.X) < 26 * e.Scale + pr.Radius && pr.Y > e.Y - 125 * e.Scale && pr.Y < e.Y + 10)
                        {
                            // A rasengan explodes on contact and is marked Spent so the fuse check
                            // below does not explode it again.
                            if (pr.Key == "ras") { Explode(pr); pr.Spent = true; } else HitE(e, pr.Damage, Sg(pr.VelocityX) * 250);
                            pr.Life = 0;
                        }
                }
                else
                {
                    // Waves leave a trail of embers along the ground.
                    if (pr.Key == "wave") Burst(pr.X, G - 5, 2, new Color(255, 64, 32), 100, 5, -300, .4f);
                    // Enemy shots hurt the player within their radius plus 16 px, in the body's
                    // height band, and are used up on contact.
                    if (Math.Abs(pr.X - P.X) < pr.Radius + 16 && pr.Y > P.Y - 115 && pr.Y < P.Y + 10 && pr.Life > 0) { HurtP(pr.Damage, Sg(pr.VelocityX)); pr.Life = 0; }
                }
                // Shots leaving the level end there; a rasengan that leaves still explodes through
                // the fuse check below.
                if (pr.X < -100 || pr.X > L.GateX + 900 || pr.Y > G + 50) pr.Life = 0;
            }
            // A rasengan whose life ran out without hitting explodes where it is.
            foreach (var pr in proj) if (pr.Life <= 0 && pr.Key == "ras" && !pr.Spent) { pr.Spent = true; Explode(pr); } // chakra bursts when its fuse runs out
            proj.RemoveAll(p => p.Life <= 0);
        }
        void UpdFx(float dt)
        {
            // Smoke also loses 2% of its drift and grows 8 px every second.
            foreach (var pp in pt) { pp.Life -= dt; pp.VelocityY += pp.Gravity * dt; pp.X += pp.VelocityX * dt; pp.Y += pp.VelocityY * dt; if (pp.IsDark) { pp.VelocityX *= .98f; pp.Size += dt * 8; } }
            pt.RemoveAll(p => p.Life <= 0);
            foreach (var e in fx) e.Life -= dt;
            fx.RemoveAll(f => f.Life <= 0);
            foreach (var e in trail) e.Life -= dt;
            trail.RemoveAll(q => q.Life <= 0);
            // For Style 0 the motes sink at 15% of their speed; other themes have them rise at
            // full speed.
            float rise = L.ThemeData.Style == 0 ? .15f : -1;
            for (int i = 0; i < amb.GetLength(0); i++)
            {
                // Sideways drift plus a sine wobble on a phase taken from height.
                amb[i, 0] += amb[i, 2] * dt + MathF.Sin(t + amb[i, 1] * .02f) * .4f; amb[i, 1] += amb[i, 3] * rise * dt;
                // Motes wrap from one screen edge to the other, so their number stays fixed.
                if (amb[i, 1] > H) amb[i, 1] = -5; if (amb[i, 1] < -5) amb[i, 1] = H;
                if (amb[i, 0] < 0) amb[i, 0] = W; if (amb[i, 0] > W) amb[i, 0] = 0;
            }
            // Shake decays at 70 px/s and flash at 1.5 per second, never below zero.
            shake = Math.Max(0, shake - 70 * dt); flash = Math.Max(0, flash - dt * 1.5f);
        }
        /// <summary>
        /// True while the key is held.
        /// </summary>
        bool Dn(Keys k) => cur.IsKeyDown(k);
        /// <summary>
        /// True only on the frame the key goes down.
        /// </summary>
        bool Pr(Keys k) => cur.IsKeyDown(k) && prev.IsKeyUp(k);
    }
}
