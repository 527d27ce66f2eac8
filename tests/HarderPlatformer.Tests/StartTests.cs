/*
 * Checks that pressing A on the splash opens the main menu and that the save then finishes loading
 * within the given frame limits.
 */
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace HarderPlatformer.Tests
{
    public class StartTests
    {
        [Fact]
        public void SplashTakesThePadThatPressesAAndLoadsTheSave()
        {
            using (var run = new GameDriver())
            {
                Assert.True(run.Game.mainMenu.onSplash);
                run.Press(Buttons.A);
                run.Until(() => !run.Game.mainMenu.onSplash, 60, "the main menu");
                run.Until(() => run.Game.gameData != null && !run.Game.storageManager.loading, 120, "the save to load");
            }
        }
    }
}
