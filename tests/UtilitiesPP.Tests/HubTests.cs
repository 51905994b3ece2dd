using CyleRio.Overlord;
using Xunit;

namespace UtilitiesPP.Tests
{
    public class HubTests : HostTest
    {
        [Fact]
        public void Job1_ToolbarButtonAndAltWToggleTheHubOnThisModsTab()
        {
            string ui = Run("click Overlord", "ui");
            Assert.True(OverlordHub.IsShowing("Utilities++", Host.Get<Mafi.Unity.Ui.Hud.HudController>()));
            Assert.Contains("<Belts/Pipes> <Tools> <Vehicle Mover> <Surplus Power> <Windows> <Efficiency>", ui);
            Run("press LeftAlt+W");
            Assert.DoesNotContain("== window ==", Run("ui"));
            Run("press LeftAlt+W", "click Close");
            Assert.DoesNotContain("== window ==", Run("ui"));
        }
    }
}
