/*
 * Checks the Vehicle Mover tab: the type picker, moving one type group to a clicked tile, mass
 * recovery, and the hotkeys that cycle or reset the chosen type. Targets prints each vehicle's id
 * with R when it is recovering, or with >tile when it has a target. Each action is thus asserted
 * on all six vehicles at once.
 */
using System.Collections.Generic;
using System.Linq;
using CyleRio.Overlord;
using Mafi.Core.Vehicles;
using Mafi.Unity.Ui.Hud;
using Xunit;

namespace UtilitiesPP.Tests
{
    public class VehicleTests : HostTest
    {
        // Vehicles #1..#5 stand at tiles (20..28, 20) = screen (160..224, 920); #6 at (90, 90) = screen (720, 360).
        private string Targets()
        {
            return string.Join(" ", Host.Get<VehiclesManager>().AllVehicles.Select(v =>
                v.Id.Value + (v.IsRecovering ? "R" : v.TargetTile.HasValue ? ">" + v.TargetTile.Value : "")));
        }

        [Fact]
        public void PickerGroupsVariants_MoverMovesThatGroupInTheBox_EmptyBoxReportsNone()
        {
            string popup = Run("click Overlord", "click Vehicle Mover", "click {no type}", "ui");
            // The picker lists one row per base type, so the two Pickup variants show as a single
            // Pickup row.
            Assert.Contains("Select vehicle type <X>\n      Excavator\n      Hauler\n      Pickup\n--", popup.Replace("\r", ""));
            Assert.Contains("{Pickup}", Run("click Pickup", "ui"));

            Run("press LeftShift+M");
            Assert.False(OverlordHub.IsShowing("Utilities++", Host.Get<HudController>()));
            // Dragged from the bottom-right corner: both Pickups (T1 and T1H) in the box, the rest not.
            Run("drag 240 940 150 900", "leftclick 400 400", "sim 1");
            // By the layout above, screen x is 8 × tile x and screen y is 1080 − 8 × tile y. The
            // click at (400, 400) is therefore tile (50, 85), the target both Pickups get.
            Assert.Equal("1>50,85 2>50,85 3 4 5 6", Targets());

            Assert.Contains("No vehicles found in selection", Run("press LeftShift+M", "drag 500 500 510 510", "click Overlord", "ui"));
        }

        [Fact]
        public void MassRecoverWithNoTypeRecoversEveryVehicleInTheBox()
        {
            Run("click Overlord", "click Vehicle Mover", "click Mass Recover", "drag 150 900 240 940", "sim 1");
            Assert.Equal("1R 2R 3R 4R 5R 6", Targets());
            // This box around screen (720, 360) holds only #6, hence one vehicle recovered.
            Assert.Contains("Recovered 1 vehicles", Run("press LeftShift+R", "drag 700 340 740 380", "sim 1", "click Overlord", "ui"));
            Assert.Equal("1R 2R 3R 4R 5R 6R", Targets());
        }

        [Fact]
        public void AltTCyclesTypesThenAll_AltAAndButtonReset()
        {
            var toasts = new List<string>();
            for (int i = 0; i < 4; i++)
                toasts.Add(Run("press LeftAlt+T", "ui").Split('\n').Last(l => l.StartsWith("  {")).Trim());
            Assert.Equal(new[] { "{Excavator} Excavator", "{Hauler} Hauler", "{Pickup} Pickup", "{no type} All Types" }, toasts);

            Assert.Contains("  {no type} All Types", Run("press LeftAlt+T", "press LeftAlt+A", "ui"));
            Run("press LeftAlt+T", "press LeftShift+M", "drag 150 900 240 940", "leftclick 400 400", "sim 1");
            // Alt+T from no type selects Excavator, and only #5 moves, so #5 is the excavator.
            Assert.Equal("1 2 3 4 5>50,85 6", Targets());

            string ui = Run("press LeftAlt+T", "click Overlord", "click Vehicle Mover", "click All Types", "ui");
            Assert.Contains("{no type}\n", ui.Replace("\r", ""));
        }

        [Fact]
        public void VariantSuffixesFoldOnlyIntoAnExistingBase()
        {
            // A suffix folds only when the part left after stripping it is in this set, as the
            // cases below show.
            var ids = new HashSet<string> { "UPG8S", "UPG8SSD", "UPGC30", "UPGC30H", "T2", "T2Battery", "Battery", "XH" };
            string Base(string id) => VehicleTypeGrouping.ResolveBaseId(id, ids);
            Assert.Equal("UPG8S", Base("UPG8SSD"));
            Assert.Equal("UPGC30", Base("UPGC30H"));
            Assert.Equal("T2", Base("T2Battery"));
            Assert.Equal("UPG8S", Base("UPG8S"));   // the base itself is no variant of "UPG8"
            Assert.Equal("Battery", Base("Battery")); // nothing is left to be a base
            Assert.Equal("XH", Base("XH"));         // base "X" not present
            Assert.Equal("UPG8S", Base("UPG8SS"));   // one trailing S only
        }
    }
}
