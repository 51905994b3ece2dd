/*
 * Covers the Windows tab, which remembers where inspector windows were moved, and the machine
 * efficiency overlay. The overlay's labels, sizes and colours are checked through the world print.
 * Each label setting is kept per save under the mod's settings folder. Older files lying beside
 * the save folders are read with clamping, and their settings end up in a new save's folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mafi.Core.Entities;
using Mafi.Core.Factory.Machines;
using Xunit;

namespace UtilitiesPP.Tests
{
    public class WindowsEfficiencyTests : HostTest
    {
        // The mod's settings folder, once something has been written there.
        private string SaveDir(string file = "") =>
            Path.Combine(Directory.GetDirectories(SettingsDir, "Utilities++ Saved settings", SearchOption.AllDirectories).Single(), file);

        /// <summary>
        /// Returns the first world line for that entity id; the trailing space keeps #1 from
        /// matching #10.
        /// </summary>
        private string Line(string world, int id) => world.Split('\n').First(l => l.StartsWith("#" + id + " "));

        public override void Dispose()
        {
            WindowPositionPersistence.IsEnabled = true; // the switch is process-wide
            base.Dispose();
        }

        [Fact]
        public void MovedWindowComesBackOnReopenAndAfterReload()
        {
            Assert.Contains("It is at (960, 540).", Run("inspect 11"));
            // Moving by (100, 50) from the centre (960, 540) gives (1060, 590), and closing and
            // reopening the window keeps it there.
            Assert.Contains("It is at (1060, 590).", Run("movewin 100 50", "click X", "inspect 11"));
            Assert.Contains("It is at (1060, 590).", Run("save", "load TestSave", "inspect 11"));
            Assert.Contains("Positions saved: 1", Run("click Overlord", "click Windows", "ui"));
            Assert.Contains("Positions saved: 0", Run("click Clear all saved positions", "ui"));
            // After clearing, a reload puts the window back at the screen centre.
            Assert.Contains("It is at (960, 540).", Run("load TestSave", "inspect 11"));
        }

        [Fact]
        public void SwitchIsKeptOnDisk()
        {
            Run("click Overlord", "click Windows", "toggle Remember window positions across save reload", "inspect 11", "movewin 100 50", "save");
            // With the switch off, moving and saving record no positions for TestSave, and the
            // switch itself is written as 0.
            Assert.Equal("0", File.ReadAllText(SaveDir("window_persistence.txt")));
            Assert.False(File.Exists(SaveDir("TestSave/window_positions.txt")));
            // A new run starts switched on; the file switches it off again.
            Assert.Contains("[ ] Remember window positions", RunExample("--save TestSave", "click Overlord", "click Windows", "ui"));
        }

        [Fact]
        public void LabelsShowFeedOrStateAndTheSlidersResizeThemPerSave()
        {
            // #7 runs fully fed, #8 lacks inputs, #9 lacks power and #10 is off; the state words
            // are red except OFF, which is grey.
            string world = Run("press LeftControl+E", "sim 20", "frames 660", "world");
            Assert.Contains("Running label '100%' rgb(76,242,76)", Line(world, 7));
            Assert.Contains("InputsNotAvailable label 'NO IN' rgb(255,76,76)", Line(world, 8));
            Assert.Contains("label 'NO PWR' rgb(255,76,76)", Line(world, 9));
            Assert.Contains("label 'OFF' rgb(166,166,166) size 0.14 board 3.15 alpha 0.7", Line(world, 10));
            world = Run("click Overlord", "click Efficiency", "slider Number size 200", "slider Background size 150",
                "slider Background transparency 20", "world");
            Assert.Contains("label 'OFF' rgb(166,166,166) size 0.36 board 6.3 alpha 0.2", Line(world, 10));
            // The overlay is on only in TestSave, so Other shows no labels, and TestSave comes
            // back with the slider values.
            Assert.DoesNotContain("label", Run("load Other", "frames 10", "world"));
            Assert.Contains("size 0.36 board 6.3 alpha 0.2", Line(Run("load TestSave", "frames 10", "world"), 10));
            Assert.DoesNotContain("label", Run("press LeftControl+E", "frames 10", "world"));
        }

        [Fact]
        public void FeedShareBandsStarvationTimerAndStateWords()
        {
            Run("press LeftControl+E", "sim 10");
            Machine m = Host.Get<EntitiesManager>().GetAllEntitiesOfType<Machine>().Single(x => x.Id.Value == 7);
            m.CurrentState = Machine.State.InputsNotAvailable;
            // Ten steps running and then ten without inputs give a 50% share, shown in yellow
            // instead of a red state word.
            Assert.Contains("label '50%' rgb(255,235,51)", Line(Run("sim 10", "frames 10", "world"), 7));
            Run("frames 540");
            m.CurrentState = Machine.State.Running;
            Run("frames 20");
            m.CurrentState = Machine.State.InputsNotAvailable;
            // Running again reset the ten seconds without inputs.
            Assert.Contains("label '50%'", Line(Run("frames 300", "world"), 7));
            // 300 frames after the reset still show the share; 660 frames in all show NO IN.
            Assert.Contains("label 'NO IN'", Line(Run("frames 360", "world"), 7));
            var words = new Dictionary<Machine.State, string>
            {
                [Machine.State.OutputNotAvailable] = "FULL", [Machine.State.PowerClusterNotAvailable] = "NO CPU",
                [Machine.State.NoWorkers] = "NO WRK", [Machine.State.PermanentlyStopped] = "BROKEN",
            };
            foreach (var w in words)
            {
                m.CurrentState = w.Key;
                Assert.Contains("label '" + w.Value + "' rgb(255,76,76)", Line(Run("frames 10", "world"), 7));
            }
        }

        [Fact]
        public void SwatchPaletteAndMixerColourAStateAndAreKeptPerSave()
        {
            // The palette pick #46A0F0 is rgb(70,160,240). For No power, G 300 is held at 255 and
            // the unreadable B leaves 76, which gives #C8FF4C.
            Run("click Overlord", "click Efficiency", "swatch Paused / off", "click ColorPalette", "click #46A0F0",
                "swatch No power", "click ColorPalette", "slider R 200", "field G 300");
            string ui = Run("field B abc", "ui");
            Assert.Contains("Editing: No power", ui);
            Assert.Contains("R: 200 [200] G: 255 [255] B: 76 [76] #C8FF4C", ui);
            string world = Run("click Apply changes", "press LeftControl+E", "frames 10", "world");
            Assert.Contains("label 'NO PWR' rgb(200,255,76)", Line(world, 9));
            Assert.Contains("label 'OFF' rgb(70,160,240)", Line(world, 10));
            Assert.Contains("#A6A6A6 Paused / off", Run("load Other", "click Overlord", "click Efficiency", "ui"));
            ui = Run("load TestSave", "click Overlord", "click Efficiency", "ui");
            Assert.Contains("#46A0F0 Paused / off", ui);
            Assert.Contains("#C8FF4C No power", ui);
            Assert.Contains("#A6A6A6 Paused / off", Run("click Reset all colors to default", "ui"));
            // The reset writes the defaults back into this save's own colour file.
            Assert.Contains("paused=166,166,166", File.ReadAllText(SaveDir("TestSave/efficiency_colors.txt")));
        }

        [Fact]
        public void HandEditedAndOldGlobalSettingsFilesLoadClamped()
        {
            // Files of an older version sit beside the saves' folders and move into a new save's.
            Run("press LeftControl+E");
            // The Ctrl+E above wrote a setting, so SaveDir can now find the folder; the old files
            // go beside the save folders.
            File.WriteAllText(SaveDir("efficiency_colors.txt"), "paused=300,-5,128\nno_power=1,2\nbogus=1,2,3\n broken = 10, 20, 30, 99\n");
            File.WriteAllText(SaveDir("efficiency_overlay.txt"), "1\n150\n10\nabc\n");
            string world = Run("load Fresh", "frames 10", "world");
            // paused 300,-5,128 is clamped to 255,0,128. no_power with only two numbers keeps its
            // default colour, and the unknown key is dropped. broken keeps its first three
            // numbers, #0A141E, and the labels show in Fresh from these files.
            Assert.Contains("label 'OFF' rgb(255,0,128) size 0.09 board 3.15 alpha 1", Line(world, 10));
            Assert.Contains("label 'NO PWR' rgb(255,76,76)", Line(world, 9));
            Assert.Contains("#0A141E Broken", Run("click Overlord", "click Efficiency", "ui"));
            Assert.True(File.Exists(SaveDir("Fresh/efficiency_colors.txt")));
        }
    }
}
