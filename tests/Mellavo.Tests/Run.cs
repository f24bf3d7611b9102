using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mellavo;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Mellavo.Tests
{
    // A private object of the game, read and written by field name.
    sealed class R
    {
        public const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        public readonly object O;
        public R(object o) { O = o; }
        FieldInfo Fi(string n)
        {
            // Type.GetField with NonPublic does not return private fields declared on a base type,
            // so each base class is searched in turn.
            for (var t = O.GetType(); t != null; t = t.BaseType) if (t.GetField(n, All) is FieldInfo f) return f;
            throw new MissingFieldException(O.GetType().Name, n);
        }
        public float this[string n]
        {
            // Convert.ToSingle lets int and double fields be read as floats as well.
            get => Convert.ToSingle(Fi(n).GetValue(O));
            // The float is converted to the field's own type, so P["Health"] = 20 also works on an
            // int field.
            set => Fi(n).SetValue(O, Convert.ChangeType(value, Fi(n).FieldType));
        }
        public T Get<T>(string n) => (T)Fi(n).GetValue(O);
        public void Set(string n, object v) => Fi(n).SetValue(O, v);
        public R Of(string n) => new R(Fi(n).GetValue(O));
        public List<R> List(string n) => ((IEnumerable)Fi(n).GetValue(O)).Cast<object>().Select(o => new R(o)).ToList();
    }

    // A real Game1, made as Program.Main makes it, under Xvfb; its own Update and Draw run one 60th of a second a frame,
    // with keys held in the list that Keyboard.GetState() reads.
    sealed class Run : IDisposable
    {
        public const float G = 600;
        /// <summary>
        /// The process id keeps each test process's save directory apart from another's.
        /// </summary>
        public static readonly string Config = Path.Combine(Path.GetTempPath(), "mellavo-tests-" + Environment.ProcessId);
        public static string SaveFile => Path.Combine(Config, "Mellavo", "save.txt");
        public readonly Game1 Game;
        public readonly R Me;
        readonly List<Keys> keys;
        TimeSpan total;

        public Run(string save = null, bool play = true)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SaveFile));
            // This is set before Game1 is made, so the game reads and writes the save file that
            // this constructor writes or deletes.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Config);
            // A null save means no save file. File.Delete does not throw when the file is absent.
            if (save == null) File.Delete(SaveFile); else File.WriteAllText(SaveFile, save);
            Game = new Game1();
            Me = new R(Game);
            // Keyboard keeps this list in a static field, so keys left over from an earlier Run
            // are cleared here.
            keys = (List<Keys>)typeof(Keyboard).GetField("_keys", R.All).GetValue(null);
            keys.Clear();
            // Runs one frame before any key is sent.
            Game.RunOneFrame();
            if (play) Press(Keys.Enter);
        }
        public R P => Me.Of("P");
        public R Lvl => Me.Of("L");
        public string State => Me.Get<string>("state");
        public IList Foes => Me.Get<IList>("en");
        public List<R> Proj => Me.List("proj");

        public void Frames(int n, params Keys[] held)
        {
            for (int i = 0; i < n; i++)
            {
                // The held keys are put back every frame, because the loop clears them after the
                // last frame.
                keys.Clear(); keys.AddRange(held);
                var dt = TimeSpan.FromSeconds(1 / 60.0); total += dt;
                // Update is called directly with a fixed step, so game time goes up by exactly
                // 1/60 s however fast the test runs.
                typeof(Game1).GetMethod("Update", R.All).Invoke(Game, new object[] { new GameTime(total, dt) });
            }
            keys.Clear();
        }
        /// <summary>
        /// Rounds to whole frames: 0.5 s is 30 frames, and anything under 1/120 s is none.
        /// </summary>
        public void Seconds(float s, params Keys[] held) => Frames((int)MathF.Round(s * 60), held);
        /// <summary>
        /// A press followed by a frame with nothing held, so the next press counts as new.
        /// </summary>
        public void Press(Keys k) { Frames(1, k); Frames(1); }
        public void Draw() => typeof(Game1).GetMethod("Draw", R.All).Invoke(Game, new object[] { new GameTime(total, TimeSpan.FromSeconds(1 / 60.0)) });

        // Keeps one foe of the level (the first that matches), takes the rest away, and sets the reaper dx from it.
        public R Only(Func<R, bool> pick, float dx)
        {
            // First throws if no foe matches.
            var keep = Foes.Cast<object>().Select(o => new R(o)).First(pick);
            Foes.Clear(); Foes.Add(keep.O);
            // The player is put dx from the kept foe's X, at the default Y, with no speed.
            Place(keep["X"] + dx);
            return keep;
        }
        // Puts a new entity of the game (a Proj, say) into one of its lists.
        public R Add(string list, string type)
        {
            // The type must be in the Mellavo namespace and have a public parameterless
            // constructor.
            var o = Activator.CreateInstance(typeof(Game1).Assembly.GetType("Mellavo." + type));
            Me.Get<IList>(list).Add(o);
            return new R(o);
        }
        public void Place(float x, float y = G) { P["X"] = x; P["Y"] = y; P["VelocityX"] = 0; P["VelocityY"] = 0; }
        public void Dispose()
        {
            Game.Dispose();
            // MonoGame shuts OpenAL down with the game but keeps it marked as started; a new game in this process
            // opens it again, as a new run of the program would.
            var sound = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Audio.SoundEffect").GetField("_systemState", R.All);
            sound.SetValue(null, Enum.ToObject(sound.FieldType, 0));
        }
    }
}
