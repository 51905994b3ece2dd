/*
 * Checks the mod's hotkeys with and without the KeybindFramework mod, and BoostBridge's figures
 * with and without BoostPP. Loading another mod can't be undone in this process, so those runs
 * start the example program as a child process.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace UtilitiesPP.Tests
{
    public class KeybindBoostTests : HostTest
    {
        private const string OverlayOn = "[x] Show machine efficiency overlay";
        private const string OverlayOff = "[ ] Show machine efficiency overlay";

        [Fact]
        public void WithoutKeybindFrameworkTheDefaultCtrlETogglesTheOverlay()
        {
            // Without the framework the bind command is refused, and Ctrl+E keeps its default
            // meaning.
            Assert.Contains("KeybindFramework is not loaded", Run("bind Util_EfficiencyToggle LeftControl + K"));
            Assert.Contains(OverlayOff, Run("click Overlord", "click Efficiency", "ui"));
            Assert.Contains(OverlayOn, Run("press LeftControl+E", "ui"));
            Assert.True(EfficiencyOverlayState.Enabled);
            Assert.Contains(OverlayOff, Run("press LeftControl+E", "ui"));
        }

        [Fact]
        public void WithKeybindFrameworkReboundCombosWorkAndOnlyTheOwnerRegistersTheOverlordToggle()
        {
            string owner = RunExample("--with-keybinds",
                "click Overlord", "click Efficiency", "bind Util_EfficiencyToggle LeftControl + K",
                "press LeftControl+E", "ui", "press LeftControl+K", "ui",
                "bind Overlord_ToggleWindow LeftAlt + Q", "press LeftAlt+W", "ui", "press LeftAlt+Q", "ui");
            Assert.Contains("Bound Util_EfficiencyToggle to LeftControl + K.", owner);
            // Each press prints "Pressed ", so parts[1] to parts[4] are the UI after Ctrl+E,
            // Ctrl+K, Alt+W and Alt+Q in turn. Ctrl+E was rebound away and does nothing. The hub,
            // opened by the first click, stays open through Alt+W and is closed only by the
            // rebound Alt+Q.
            string[] parts = owner.Split("Pressed ");
            Assert.Contains(OverlayOff, parts[1]);
            Assert.Contains(OverlayOn, parts[2]);
            Assert.Contains("Bound Overlord_ToggleWindow to LeftAlt + Q.", owner);
            Assert.Contains("== window ==", parts[3]);
            Assert.DoesNotContain("== window ==", parts[4]);

            string other = RunExample("--with-keybinds --overlord-owner another-mod",
                "bind Overlord_ToggleWindow LeftAlt + Q", "bind Util_CycleVehicleType LeftAlt + Y", "press LeftAlt+W", "ui");
            // With another mod owning Overlord, this mod registers no window toggle, yet its own
            // Util_ binds still work.
            Assert.Contains("Keybind not registered: utilities-plus-plus/Overlord_ToggleWindow.", other);
            Assert.Contains("Bound Util_CycleVehicleType to LeftAlt + Y.", other);
            Assert.DoesNotContain("== window ==", other);
        }

        [Fact]
        public void CombosMatchModifiersExactlyAndAreSuppressedRightAfterAKeybindCapture()
        {
            // Neither an extra Shift nor the right Control key counts as Ctrl+E.
            Run("press LeftControl+LeftShift+E", "press RightControl+E");
            Assert.False(EfficiencyOverlayState.Enabled);
            try
            {
                // Another mod recorded a capture on the frame that the press lands on.
                AppDomain.CurrentDomain.SetData("CyleRio_KeybindCapturingFrame", Time.frameCount + 1);
                Run("press LeftControl+E");
                Assert.False(EfficiencyOverlayState.Enabled);
                Run("frames 2", "press LeftControl+E");
                Assert.True(EfficiencyOverlayState.Enabled);
            }
            finally { AppDomain.CurrentDomain.SetData("CyleRio_KeybindCapturingFrame", null); }
        }

        [Fact]
        public void BoostBridgeGivesBoostPPsValuesWhenLoadedAndItsFallbacksOtherwise()
        {
            // The expected figures fit cost = 1 + (boost − 100)/100 × scaling/100: at 200% that
            // gives 1 + 1 × 3.3 = 4.3 and 1 + 2.85 = 3.85; with BoostPP at 150% it gives 1 + 0.5 ×
            // 2.5 = 2.25 and 1 + 0.5 × 2 = 2.
            Assert.Contains("BoostPP not loaded: machine boost 10..260%, energy scaling 330, worker scaling 285; at 200% energy cost x4.3, workers x3.85.",
                Run("boost 200"));
            Assert.False(BoostBridge.IsAvailable);
            Assert.Contains("BoostPP loaded: machine boost 20..400%, energy scaling 250, worker scaling 200; at 150% energy cost x2.25, workers x2.",
                RunExample("--with-boost", "boost 150"));
        }

        [Fact]
        public void CostMultiplierIsOneUpToFullSpeedOrWithoutScaling()
        {
            Assert.Equal(1f, BoostBridge.GetCostMultiplier(100, 330));
            Assert.Equal(1f, BoostBridge.GetCostMultiplier(300, 0));
        }
    }
}
