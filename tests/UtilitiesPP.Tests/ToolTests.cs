/*
 * Exercises the Tools and Surplus Power tabs: insta-place blueprint mode, drag upgrade and
 * downgrade, belt and pipe cleanup, cancel deconstruction and the surplus placement mode. Each
 * action is checked on the entities it leaves, looked up by id through EntitiesManager, and on
 * whether the hub is showing. The child runs with Designer Toolkit or Cheat++ loaded share this
 * process's settings folder, so they start with a mode saved here.
 */
using System.IO;
using System.Text.RegularExpressions;
using CyleRio.Overlord;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;
using Mafi.Unity.Ui.Hud;
using Xunit;

namespace UtilitiesPP.Tests
{
    public class ToolTests : HostTest
    {
        private const string InstaMode = "toggle Insta-place & insta-remove (works even when paused)";

        private StaticEntity Entity(int id)
        {
            // Returns null once the id no longer names a static entity, which is how demolished or
            // deleted buildings are asserted.
            return Host.Get<EntitiesManager>().TryGetEntity(new EntityId(id), out StaticEntity e) ? e : null;
        }

        /// <summary>
        /// Prototype ids of storages #11, #12 and #13; the drags below imply they start as
        /// StorageT1, StorageT2 and StorageT3.
        /// </summary>
        private string Tiers() { return Entity(11).Prototype.Id.Value + " " + Entity(12).Prototype.Id.Value + " " + Entity(13).Prototype.Id.Value; }

        private bool HubShowing() { return OverlordHub.IsShowing("Utilities++", Host.Get<HudController>()); }

        [Fact]
        public void BlueprintModeFinishesPlacingAndDemolishingWhilePausedAndIsKeptPerSave()
        {
            // With insta-place on and the game paused, the placed smelters are Constructed at once
            // and #11 is removed outright.
            string placed = Run("click Overlord", "click Tools", InstaMode, "pause on", "blueprint Smelters 60 120", "demolish 11");
            Assert.Contains("#32 surplus-only Constructed, #33 normal Constructed, #34 normal Constructed.", placed);
            Assert.Contains("Ordered #11 demolished: gone.", placed);
            Assert.Null(Entity(11));

            // Another save starts with the mode off (its marked storage still marked); the first save gets it back.
            Assert.Contains("InConstruction", Run("load Other", "blueprint Smelters 60 120"));
            Assert.True(Entity(14).IsMarkedForDeconstruction);
            Run("load TestSave");
            Assert.True(BlueprintBuildersState.BlueprintMode);
            Assert.Contains("Constructed.", Run("blueprint Smelters 60 120"));
            Assert.Contains("[x] Insta-place", Run("click Overlord", "click Tools", "ui"));
            Run(InstaMode);
            Assert.False(BlueprintBuildersState.BlueprintMode);
            // Turning the mode off writes 0 to blueprint_builders.txt.
            Assert.Equal(new[] { "0" }, File.ReadAllLines(Directory.GetFiles(SettingsDir, "blueprint_builders.txt", SearchOption.AllDirectories)[0]));
        }

        [Fact]
        public void WithTheDesignerToolkitLoadedTheBlueprintToolsAreOffAndTheHeightKeysMoveToCtrl()
        {
            // Turning the mode on for TestSave first makes the child run start with it on. Even
            // so, with Designer Toolkit loaded, placement and demolition go the normal way and
            // Drag Upgrade leaves #12 at StorageT2. Ctrl+PageDown then works the height filter and
            // unticks level 20.
            Run("click Overlord", "click Tools", InstaMode);
            string output = RunExample("--with-designer-toolkit --save TestSave", "pause on", "blueprint Smelters 60 120", "demolish 11",
                "click Overlord", "click Tools", "click Drag Upgrade", "drag 790 910 905 930", "world", "click Belts/Pipes", "press LeftControl+PageDown", "ui");
            Assert.Contains("#32 surplus-only InConstruction", output);
            Assert.Contains("Ordered #11 demolished: marked for deconstruction.", output);
            Assert.Contains("#12 Storage StorageT2 ", output);
            Assert.Contains("[x] Level 19 [ ] Level 20", output);
        }

        [Fact]
        public void BlueprintModeSwitchesCheatPPsInstantBuildOff()
        {
            // The first world print shows Cheat++'s Instant Build on, and turning insta-place on
            // switches it off. The second run starts with the mode saved as on and shows it
            // already off.
            Assert.Matches(new Regex("Instant Build: on.*Toggled.*: on\\..*Instant Build: off", RegexOptions.Singleline),
                RunExample("--with-cheatpp --save TestSave", "world", "click Overlord", "click Tools", InstaMode, "world"));
            Assert.Contains("Cheat++ Instant Build: off", RunExample("--with-cheatpp --save TestSave", "world"));
        }

        [Fact]
        public void DragUpgradeAndDowngradeChangeOneTierUntilEscBringsTheHubBack()
        {
            string ui = Run("click Overlord", "click Tools", "click Drag Upgrade", "ui");
            Assert.False(HubShowing());
            Assert.Contains("banner: Drag Upgrade — drag a box", ui);
            Run("drag 790 910 905 930");
            // #11 goes from T1 to T2 and #12 from T2 to T3; #13 is already top tier and stays.
            Assert.Equal("StorageT2 StorageT3 StorageT3", Tiers());
            // The narrower box holds only #11, which takes its second step.
            Run("drag 790 910 810 930");
            Assert.Equal("StorageT3 StorageT3 StorageT3", Tiers());
            Assert.Contains("toast: Upgraded 2 buildings", Run("ui"));

            Assert.DoesNotContain("banner:", Run("press Escape", "ui"));
            Assert.True(HubShowing());
            // All three are now top tier, which downgrade skips, so nothing changes.
            Run("click Drag Downgrade", "drag 790 910 905 930");
            Assert.Equal("StorageT3 StorageT3 StorageT3", Tiers());
            Run("press Escape", "frames 1");
            Assert.True(HubShowing());
            // The tool's Esc handler is gone: the next Esc closes the hub.
            Run("press Escape");
            Assert.False(HubShowing());
            // With no tool active, the drag changes nothing.
            Run("drag 790 910 905 930");
            Assert.Equal("StorageT3 StorageT3 StorageT3", Tiers());
        }

        [Fact]
        public void DowngradeStepsDownAndSkipsTheTopTier()
        {
            Run("click Overlord", "click Tools", "click Drag Downgrade", "drag 790 910 905 930");
            // #11 is already the lowest tier, #12 steps down to T1 and #13 is skipped as top tier;
            // a second drag finds nothing left to change.
            Assert.Equal("StorageT1 StorageT1 StorageT3", Tiers());
            Run("drag 790 910 905 930");
            Assert.Equal("StorageT1 StorageT1 StorageT3", Tiers());
        }

        [Fact]
        public void CleanupDeletesOnlyBeltsAndPipesConnectedOnFewerThanTwoEnds()
        {
            Run("click Overlord", "click Tools", "click Belt/Pipe Cleanup", "drag 1190 520 1390 610");
            Assert.Null(Entity(24));
            Assert.Null(Entity(25));
            for (int id = 15; id <= 23; id++) Assert.NotNull(Entity(id));
            Assert.Contains("Removed 2 disconnected belt/pipe segments", Run("ui"));
        }

        [Fact]
        public void CancelDeconstructionFromButtonAndHotkeyUnmarksOnTheNextStep()
        {
            Assert.Contains("banner: Cancel Deconstruction", Run("click Overlord", "click Tools", "click Cancel Deconstruction", "ui"));
            Run("press Escape", "frames 1", "press LeftShift+LeftAlt+D");
            string before = Run("world");
            Run("drag 790 910 1130 930");
            Assert.True(Entity(14).IsMarkedForDeconstruction);
            // The drag only queues the change: #14 stays marked until one simulation step runs,
            // after which the world print matches the earlier one except for the marking text.
            Run("sim 1");
            Assert.False(Entity(14).IsMarkedForDeconstruction);
            Assert.Equal(before.Replace(" marked for deconstruction", ""), Run("world"));
        }

        [Fact]
        public void SurplusTogglesAreRadioButtonsCtrlSCyclesAndPlacementFollowsTheMode()
        {
            Run("click Overlord", "click Surplus Power");
            Assert.Contains("#32 surplus-only InConstruction, #33 surplus-only InConstruction, #34 surplus-only", Run("toggle Surplus ON", "blueprint Smelters 60 120"));
            // Unticking the ticked row keeps it ticked.
            Assert.Contains("[ ] Default [ ] Surplus ON [x] Surplus OFF", Flat(Run("toggle Surplus OFF", "toggle Surplus OFF", "ui")));
            Assert.Contains("#35 normal InConstruction, #36 normal InConstruction, #37 normal", Run("blueprint Smelters 60 120"));
            // Ctrl+S cycles Default, Surplus ON, Surplus OFF and back to Default; in Default the
            // first smelter of this blueprint is surplus-only and the rest are normal.
            Assert.Contains("[x] Default [ ] Surplus ON [ ] Surplus OFF", Flat(Run("press LeftControl+S", "ui")));
            Assert.Contains("#38 surplus-only InConstruction, #39 normal InConstruction, #40 normal", Run("blueprint Smelters 60 120"));
            Assert.Contains("[ ] Default [x] Surplus ON [ ] Surplus OFF", Flat(Run("press LeftControl+S", "ui")));
            Run("press LeftControl+S", "press LeftControl+S");
            // The two presses go from ON to OFF to Default, which reads as 0.
            Assert.Equal(0, UtilitiesPPManager.SurplusBlueprintMode);
        }

        /// <summary>
        /// Collapses each run of whitespace into one space, so a row of toggles printed over
        /// several lines matches as one string.
        /// </summary>
        private static string Flat(string ui)
        {
            return System.Text.RegularExpressions.Regex.Replace(ui, @"\s+", " ");
        }
    }
}
