/*
 * The tests run scripted host commands (clicks, toggles, key presses, saves and loads) against an
 * example world. They check which tiles are drawn by reading the world and UI text dumps. They
 * cover the level filter's toggles and PageUp/PageDown keys, the category toggles, how both
 * persist per save, and the category file. Within one test, successive Run calls keep their state,
 * and the UI dump lists level rows in ascending order.
 */
using System.IO;
using System.Linq;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;
using Xunit;

namespace UtilitiesPP.Tests
{
    public class FilterTests : HostTest
    {
        // Example world: belts at internal level 1 (tile 150,60) and 2 (150,64), pipes at 3 (150,68);
        // lift 180,70, sorter 184,70, balancer 188,70, housing 30,60, food market 36,60, office 42,60.
        private static bool Drawn(string world, string tile)
        {
            // The tile is matched with spaces around it, so 150,6 cannot match 150,60, and First
            // throws when no line names the tile.
            return world.Split('\n').First(l => l.Contains(" tile " + tile + " ")).Contains(" drawn");
        }

        private string World() { return Run("world"); }

        private string Press(string combo, int times)
        {
            // Each press is sent as its own command, and the trailing ui command makes the
            // returned text the panel dump after the last press.
            return Run(Enumerable.Repeat("press " + combo, times).Concat(new[] { "ui" }).ToArray());
        }

        private StaticEntity Entity(string tile)
        {
            // The tile is matched against CenterTile's text form, such as 180,70, and First throws
            // when no static entity sits there.
            return Host.Get<EntitiesManager>().GetAllEntitiesOfType<StaticEntity>().First(e => e.CenterTile.ToString() == tile);
        }

        [Fact]
        public void LevelTogglesShowAllHideAllAndPageKeysHideBeltsAndPipes()
        {
            // UI Level N is one below the internal level in the world comment, so Level 0 is the
            // belt at 150,60, Level 1 the belt at 150,64 and Level 2 the pipes at 150,68.
            Run("click Overlord", "toggle Level 1");
            string w = World();
            Assert.False(Drawn(w, "150,64"));
            Assert.True(Drawn(w, "150,60") && Drawn(w, "150,68"));

            Run("click Hide All");
            w = World();
            Assert.False(Drawn(w, "150,60") || Drawn(w, "150,64") || Drawn(w, "150,68"));
            // After Hide All the lift at 180,70 must still be drawn, while the belts and pipes
            // drop out.
            Assert.True(Drawn(w, "180,70"));

            Run("click Show All");
            // Levels run from -20 to 20, and PageDown hides the highest shown level. So 18 presses
            // hide 20 down to 3 and leave Level 2, the pipes, on top.
            Assert.Contains("[x] Level 2 [ ] Level 3", Press("PageDown", 18));
            Assert.True(Drawn(World(), "150,68"));
            // One more press hides Level 2, which removes the pipes and leaves the belt at Level
            // 1.
            Assert.Contains("[x] Level 1 [ ] Level 2", Press("PageDown", 1));
            w = World();
            Assert.False(Drawn(w, "150,68"));
            Assert.True(Drawn(w, "150,64"));

            // Shift works from the bottom: 21 presses hide -20 through 0 and leave Level 1 as the
            // only shown level, so the belt at 150,60 disappears.
            Assert.Contains("[ ] Level 0 [x] Level 1 [ ] Level 2", Press("LeftShift+PageDown", 21));
            Assert.False(Drawn(World(), "150,60"));
            // LeftShift+PageUp reveals the hidden level just below the lowest shown one, here
            // Level 0.
            Assert.Contains("[x] Level 0 [x] Level 1", Press("LeftShift+PageUp", 1));
            Assert.True(Drawn(World(), "150,60"));
        }

        [Fact]
        public void HeightKeys_EdgesFallbacksAndExactModifiers()
        {
            Run("click Overlord", "click Hide All");
            // Nothing visible: from the top reveals the lowest level, from the bottom the highest.
            Assert.Contains("[x] Level -20 [ ] Level -19", Press("PageUp", 1));
            Run("click Hide All");
            Assert.Contains("[ ] Level 19 [x] Level 20", Press("LeftShift+PageUp", 1));
            Run("click Hide All");
            // With nothing shown, the hiding keys have nothing to act on, so no row becomes
            // checked.
            Assert.DoesNotContain("[x] Level", Press("LeftShift+PageDown", 1));
            Assert.DoesNotContain("[x] Level", Press("PageDown", 1));

            // Nothing hidden above the top: PageUp reveals the highest hidden level below it.
            Run("click Show All", "press LeftShift+PageDown", "press LeftShift+PageDown");
            // Two Shift+PageDown presses hid -20 and -19, and PageUp brings back only -19.
            Assert.Contains("[ ] Level -20 [x] Level -19", Press("PageUp", 1));

            // Without the designer toolkit the plain keys are the hotkeys; Ctrl+ does nothing.
            string ui = Press("LeftControl+PageDown", 1);
            Assert.Contains("Hotkeys: PageUp shows one more level", ui);
            // Levels 19 and 20 are still checked, which shows that LeftControl+PageDown hid
            // nothing.
            Assert.Contains("[x] Level 19 [x] Level 20", ui);
        }

        [Fact]
        public void HeightFilter_ANewSaveShowsEveryLevelAgain()
        {
            // Turning Level 0 off hides the belt at 150,60, and closing the panel keeps the filter
            // in force until another save loads.
            Run("click Overlord", "toggle Level 0", "click Close");
            Assert.False(Drawn(World(), "150,60"));
            Run("load OtherSave");
            Assert.True(Drawn(World(), "150,60"));
            // After OtherSave loads, the panel has no unchecked level row.
            Assert.DoesNotContain("[ ] Level", Run("click Overlord", "ui"));
        }

        [Fact]
        public void CategoryTogglesHideAndShowPerSaveAndHiddenIsNotSelected()
        {
            // Rows and tiles are not paired by index. The food market at 36,60 falls under Housing
            // & Services, as the later toggle shows, and trees are checked through the tree count
            // instead.
            string[] rows = { "Show Housing & Services", "Show All Trees", "Show Offices", "Show Lifts", "Show Sorters", "Show Balancers" };
            string[] tiles = { "30,60", "36,60", "42,60", "180,70", "184,70", "188,70" };
            Run("click Overlord");
            Run(rows.Select(r => "toggle " + r).ToArray());
            string w = World();
            Assert.All(tiles, t => Assert.False(Drawn(w, t)));
            Assert.Contains("trees: 2 hidden", w);
            foreach (string t in new[] { "30,60", "42,60", "180,70" })
            {
                StaticEntity e = Entity(t);
                // Picking an entity whose category is hidden must not select it.
                e.IsPicked = true;
                Assert.False(e.IsSelected());
            }

            // The hidden categories are saved with TestSave, while OtherSave loads with every
            // category shown.
            Run("save", "load OtherSave");
            w = World();
            Assert.All(tiles, t => Assert.True(Drawn(w, t)));
            Assert.Contains("trees: 2 drawn", w);
            Assert.DoesNotContain("[ ] Show", Run("click Overlord", "ui"));

            // Reloading TestSave restores all six hidden categories, and their panel rows read
            // unchecked.
            Run("load TestSave");
            w = World();
            Assert.All(tiles, t => Assert.False(Drawn(w, t)));
            Assert.Contains("trees: 2 hidden", w);
            string ui = Run("click Overlord", "ui");
            Assert.Contains("[ ] Show Lifts [ ] Show Sorters [ ] Show Balancers", ui);
            Assert.Contains("[ ] Show Housing & Services [ ] Show All Trees [ ] Show Offices", ui);

            // Turning Housing & Services back on shows both the housing at 30,60 and the food
            // market at 36,60.
            Run("toggle Show Lifts", "toggle Show Housing & Services");
            w = World();
            Assert.True(Drawn(w, "180,70") && Drawn(w, "30,60") && Drawn(w, "36,60"));
            StaticEntity lift = Entity("180,70");
            lift.IsPicked = true;
            Assert.True(lift.IsSelected());
        }

        [Fact]
        public void CategoryFile_ShortFileHidesListedFlagsOnlyAndNothingCarriesOver()
        {
            Run("click Overlord", "toggle Show Offices", "toggle Show Lifts");
            // Single asserts that there is exactly one category_filter.txt anywhere under
            // SettingsDir.
            string file = Directory.GetFiles(SettingsDir, "category_filter.txt", SearchOption.AllDirectories).Single();
            // The file has one line per category, in the row order of the previous test, with 1
            // meaning hidden. Offices and Lifts are the third and fourth flags.
            Assert.Equal("0\n0\n1\n1\n0\n0", File.ReadAllText(file));

            // A two-line file sets only the first two flags: Housing & Services hidden and All
            // Trees shown.
            File.WriteAllText(file, "1\n0");
            // Switching away and back loads TestSave's category state from the edited file. The
            // earlier hidden Offices and Lifts flags are not kept.
            Run("load OtherSave", "load TestSave");
            string w = World();
            Assert.False(Drawn(w, "30,60") || Drawn(w, "36,60"));
            Assert.True(Drawn(w, "42,60") && Drawn(w, "180,70"));
            Assert.Contains("trees: 2 drawn", w);
        }
    }
}
