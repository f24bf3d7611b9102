/*
 * Checks the title screen, saves, sound and drawing. Run writes its save string before the game is
 * made, and that save decides the level the title offers. With play false the game stays on the
 * title. One test starts the built game as a separate dotnet process to see it keep running
 * without a sound device.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Mellavo.Tests
{
    public class StartTests
    {
        static string Theme(Run run) => run.Lvl.Of("ThemeData").Get<string>("Name");

        [Fact]
        public void StartsOnTheTitleWithLevelOneLoaded() // with no save file
        {
            using var run = new Run(play: false);
            // Five more frames leave the title in place, and a loaded font shows that content was
            // read.
            for (int i = 0; i < 5; i++) run.Game.RunOneFrame();
            Assert.Equal("title", run.State);
            Assert.Equal(0, run.Me.Get<int>("lv"));
            Assert.Equal("BLOOD MOON FOREST", Theme(run));
            Assert.NotNull(run.Me.Get<object>("font"));
        }

        [Fact]
        public void TheTitleOffersTheSavedLevel()
        {
            using var run = new Run("2", play: false);
            Assert.Equal("title", run.State);
            Assert.Equal(2, run.Me.Get<int>("lv"));
            Assert.Equal("BURNING TEMPLE", Theme(run));
        }

        [Fact]
        public void EscapeEndsTheGame()
        {
            using var run = new Run(play: false);
            run.Press(Keys.Escape);
            Assert.True(run.Me.Get<bool>("_shouldExit"));
        }

        [Fact]
        public void EnterPlaysOnFromTheSavedLevel()
        {
            using var run = new Run("1", play: false);
            run.Press(Keys.Enter);
            Assert.Equal("play", run.State);
            Assert.Equal(1, run.Me.Get<int>("lv"));
            Assert.Equal("HAUNTED GRAVEYARD", Theme(run));
        }

        [Fact]
        public void NStartsANewGameAtLevelOneAndSavesIt()
        {
            using var run = new Run("2", play: false);
            // N overrides the saved level 2 and writes "0" at once.
            run.Press(Keys.N);
            Assert.Equal(0, run.Me.Get<int>("lv"));
            Assert.Equal("BLOOD MOON FOREST", Theme(run));
            Assert.Equal("0", File.ReadAllText(Run.SaveFile));
        }

        // Run with ALSOFT_DRIVERS=null, as the README's test command does: OpenAL has a silent device.
        [Fact]
        public void EffectsAreSynthesisedAndTheLevelSongLoops()
        {
            using var run = new Run();
            run.Foes.Clear();
            run.Press(Keys.Space);
            // After one Space, sfxc holds the jump sound under the name "jump".
            Assert.True(run.Me.Get<Dictionary<string, SoundEffect>>("sfxc").ContainsKey("jump"));
            var song = run.Me.Get<SoundEffectInstance>("musInst");
            Assert.True(song.IsLooped);
            Assert.Equal(SoundState.Playing, song.State);
        }

        [Fact]
        public void WithoutASoundDeviceTheGameStillRuns()
        {
            Directory.CreateDirectory(Run.Config);
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Mellavo.dll")) { RedirectStandardError = true };
            start.Environment["ALSOFT_DRIVERS"] = "nosuchdevice";
            // Sharing Run's config directory keeps the child's save file in the temporary folder.
            start.Environment["XDG_CONFIG_HOME"] = Run.Config;
            using var game = Process.Start(start);
            bool ended = game.WaitForExit(6000);
            if (!ended) game.Kill();
            // The test passes when the process is still running after six seconds and is then
            // killed. If the process ended, its error output becomes the failure message.
            Assert.False(ended, game.StandardError.ReadToEnd());
        }

        [Fact]
        public void EveryScreenDrawsAndF11TogglesFullScreen()
        {
            using var run = new Run(play: false);
            run.Draw();
            run.Press(Keys.Enter);
            new R(run.Foes[run.Foes.Count - 1]).Set("Aggro", true); // the boss bar shows
            run.P["Health"] = 20;
            run.Draw();
            // The other screens are reached by setting state directly, and each is drawn once.
            foreach (var screen in new[] { "dead", "win", "end" }) { run.Me.Set("state", screen); run.Draw(); }
            var gdm = run.Me.Get<GraphicsDeviceManager>("gdm");
            run.Press(Keys.F11);
            // Each F11 press flips IsFullScreen, first on and then back off.
            Assert.True(gdm.IsFullScreen);
            run.Press(Keys.F11);
            Assert.False(gdm.IsFullScreen);
        }
    }
}
