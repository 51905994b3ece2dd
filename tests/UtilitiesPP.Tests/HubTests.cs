/*
 * Drives the Overlord hub through typed commands and checks three things: what the commands print,
 * the UI state the host exposes, and the files left in the per-test settings folder. Tests that
 * need another game version start the example program as a child process with the same settings
 * folder. One test rebuilds the host to show that the grip's window size is read back from disk.
 * Two more pin how leniently hand-edited size and profile files are read.
 */
using System;
using System.IO;
using System.Linq;
using CyleRio.Overlord;
using Example;
using Mafi;
using Mafi.Unity;
using Mafi.Unity.Camera;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace UtilitiesPP.Tests
{
    public class HubTests : HostTest
    {
        private string Find(string name)
        {
            // Single throws when no file or more than one file of that name exists, so each lookup
            // also checks that exactly one was written.
            return Directory.GetFiles(SettingsDir, name, SearchOption.AllDirectories).Single();
        }

        [Fact]
        public void ToolbarButtonAndAltWToggleTheHubOnThisModsTab()
        {
            string ui = Run("click Overlord", "ui");
            Assert.True(OverlordHub.IsShowing("Utilities++", Host.Get<Mafi.Unity.Ui.Hud.HudController>()));
            Assert.Contains("<Belts/Pipes> <Tools> <Vehicle Mover> <Surplus Power> <Windows> <Efficiency>", ui);
            Run("press LeftAlt+W");
            Assert.DoesNotContain("== window ==", Run("ui"));
            Run("press LeftAlt+W", "click Close");
            Assert.DoesNotContain("== window ==", Run("ui"));
        }

        [Fact]
        public void WindowsTabFollowsTheGameVersion()
        {
            // The game version is read once per process, so each version needs its own child run;
            // 0.8.6 drops the Windows tab and 0.8.5 keeps it.
            Assert.Contains("<Surplus Power> <Efficiency>", RunExample("--game-version 0.8.6", "click Overlord", "ui"));
            Assert.Contains("<Surplus Power> <Windows> <Efficiency>", RunExample("--game-version 0.8.5", "click Overlord", "ui"));
        }

        [Fact]
        public void GripResizesWithoutEdgePanAndTheSizeOutlivesTheProcess()
        {
            // The drag asks for 200 x 100 but only the width grows, because the tab forces the
            // height; no edge pan happens while the grip is held.
            Assert.Contains("extra size 200 x 0; edge pans during the drag: 0.", Run("click Overlord", "grip 200 100"));
            string file = Find("window_size.txt");
            Assert.Contains("width=200", File.ReadAllText(file));
            // Once the drag is over the camera pans at the edge again.
            int pans = Host.Get<OrbitalCameraModel>().EdgePanCount;
            // x 1919 is the last pixel column of the 1920-wide screen, where a click should start
            // an edge pan once the drag has ended.
            Run("leftclick 1919 500");
            Assert.True(Host.Get<OrbitalCameraModel>().EdgePanCount > pans);
            // A release after the grip lost the pointer's capture still ends the drag.
            var grip = Host.FindGrip();
            grip.SendEvent(new PointerDownEvent { button = 0, clickCount = 1, pointerId = 1 });
            PointerCaptureHelper.ReleasePointer(grip, 1);
            grip.SendEvent(new PointerUpEvent { pointerId = 1 });
            Assert.False(OverlordResize.IsDragging);

            // A new process reads the size back.
            Host.Dispose();
            // Disposing the host, clearing the process-wide size slot and resetting the engine
            // loop repeat the fixture's start-up, so the new host must take the size from
            // window_size.txt.
            AppDomain.CurrentDomain.SetData("CyleRio_Overlord_ExtraSize", null);
            EngineLoop.Reset();
            var next = new Host(Out);
            next.Load("TestSave");
            next.Execute("click Overlord");
            Out.GetStringBuilder().Clear();
            next.Execute("gripreset");
            Assert.Contains("Double-clicked the grip; extra size 0 x 0.", Out.ToString());
            Assert.Contains("width=0", File.ReadAllText(file));
            next.Dispose();
        }

        [Fact]
        public void GripClampsToThePanelAndAHandEditedSizeFileIsReadLeniently()
        {
            // The tab forces 1350 x 1090: width grows to 94% of 1920 less 16 and the base, height cannot grow.
            Assert.Contains("extra size 439 x 0;", Run("click Overlord", "grip 2000 -50"));
            // The 439 above works out as 94% of 1920 = 1804.8, less 16 and the 1350 base, leaving
            // 438.8; dragging far to the left stops at zero extra size rather than going negative.
            Assert.Contains("extra size 0 x 0;", Run("grip -3000 0"));

            File.WriteAllLines(Find("window_size.txt"), new[] { "junk", "=5", "height=abc", " width = 99999 " });
            // With the shared slot cleared, the next read of the size goes back to the edited
            // file: lines without a usable key or number leave the height at 0, and 99999 is held
            // to 3000.
            AppDomain.CurrentDomain.SetData("CyleRio_Overlord_ExtraSize", null);
            Assert.Equal(3000, OverlordResize.ExtraWidth);
            Assert.Equal(0, OverlordResize.ExtraHeight);
        }

        [Fact]
        public void SaveProfileThenLoadProfileBringsTheControlsBack()
        {
            Assert.Contains("toast: Utilities++ profile saved.", Run("click Overlord", "toggle Show Lifts", "click Save profile", "ui"));
            string file = Find("default.txt");
            Assert.EndsWith(Path.Combine("Profiles", "Utilities++", "default.txt"), file);
            Assert.Contains("HideLifts=True", File.ReadAllText(file));
            Run("toggle Show Lifts");
            Assert.False(CategoryFilterState.HideLifts);
            string ui = Run("click Load profile", "frames 150", "ui");
            Assert.True(CategoryFilterState.HideLifts);
            Assert.Contains("[ ] Show Lifts [x] Show Sorters", ui);
            Assert.Contains("toast: Utilities++ profile loaded.", ui);
        }

        [Fact]
        public void LoadProfileWithoutAFileAndWithAHandWrittenOneInAnotherSave()
        {
            Assert.Contains("toast: No saved Utilities++ profile found.", Run("click Overlord", "click Load profile", "ui"));

            Run("click Save profile");
            // The profile is written by hand and then loaded from the save Other; the asserts pin
            // how each line is read: HideLifts=True above any section header leaves HideLifts off,
            // and [heightfilter] 5=False hides level 5 but not level 4.
            File.WriteAllLines(Find("default.txt"), new[] { "HideLifts=True", "[category]", "HideTrees=1", "HideOffices=true", "[heightfilter]", "5=False" });
            Run("load Other", "click Overlord", "toggle Show Offices", "click Load profile");
            Assert.True(CategoryFilterState.HideTrees);
            Assert.False(CategoryFilterState.HideOffices);
            Assert.False(CategoryFilterState.HideLifts);
            Assert.False(HeightFilterState.IsLevelVisible(5));
            Assert.True(HeightFilterState.IsLevelVisible(4));
        }

        [Fact]
        public void EscLeavesTheToolAndTheHubComesBackWithoutTheOutOfOrderLine()
        {
            string ui = Run("click Overlord", "press LeftShift+LeftAlt+D", "ui");
            Assert.Contains("banner: Cancel Deconstruction", ui);
            Assert.DoesNotContain("== window ==", ui);
            ui = Run("press Escape", "ui");
            Assert.Contains("== window ==", ui);
            Assert.DoesNotContain("banner:", ui);

            // The hub opened over a running tool; the tool's handler is then cleared from below the hub's.
            Run("press LeftShift+LeftAlt+D", "press LeftAlt+W");
            // The tool's handler is cleared while the hub's sits above it, and the hub must not
            // log an out-of-order error for that; the later unrelated error shows that errors do
            // reach the output.
            Host.Get<RootEscapeManager>().ClearRootEscapeHandler(UtilitiesPPMod.Manager);
            Log.Error("another error");
            Assert.DoesNotContain("out of order", Out.ToString());
            Assert.Contains("another error", Out.ToString());
        }
    }
}
