using System.IO;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Mellavo.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartsOnTheTitleWithLevelOneLoaded()
        {
            using var run = new Run(play: false);
            for (int i = 0; i < 5; i++) run.Game.RunOneFrame();
            Assert.Equal("title", run.State);
            Assert.Equal(0, run.Me.Get<int>("lv"));
            Assert.Equal("BLOOD MOON FOREST", run.Lvl.Of("ThemeData").Get<string>("Name"));
            Assert.NotNull(run.Me.Get<object>("font"));
        }
    }
}
