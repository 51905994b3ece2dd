using System;
using System.Linq;

namespace UtilitiesPP {
    /// <summary>
    /// State of the "Belts/Pipes" height filter: one visible flag per elevation level from -19 to 21
    /// (41 levels). The UI toggles, Show All / Hide All and the four height hotkeys write here;
    /// HeightFilterPatch reads it on each render sync to hide belts and pipes at hidden levels.
    ///
    /// Kept in memory only (no settings file; the profile save/load carries the levels). Every
    /// level is visible again when a save is opened.
    /// </summary>
    public static class HeightFilterState {
        public const int MinLevel = -19;
        public const int MaxLevel = 21;

        private static readonly bool[] s_visible = Enumerable.Repeat(true, MaxLevel - MinLevel + 1).ToArray();

        /// <summary>Fired whenever any level flag changes. HeightFilterPatch listens.</summary>
        public static event Action OnChanged;

        /// <summary>True while at least one level is hidden.</summary>
        public static bool AnyHidden {
            get {
                for (int i = 0; i < s_visible.Length; i++) {
                    if (!s_visible[i]) return true;
                }
                return false;
            }
        }

        /// <summary>Resets every level to visible for the newly opened save.</summary>
        public static void Initialize(string gameName) {
            for (int i = 0; i < s_visible.Length; i++) s_visible[i] = true;
            OnChanged?.Invoke();
        }

        /// <summary>Levels outside -19..21 cannot be hidden, so they always report visible.</summary>
        public static bool IsLevelVisible(int level) {
            if (level < MinLevel || level > MaxLevel) return true;
            return s_visible[level - MinLevel];
        }

        /// <summary>
        /// Levels outside -19..21 are ignored. Setting the current value returns at once, without
        /// an event.
        /// </summary>
        public static void SetLevelVisible(int level, bool visible) {
            if (level < MinLevel || level > MaxLevel) return;
            if (s_visible[level - MinLevel] == visible) return;
            s_visible[level - MinLevel] = visible;
            OnChanged?.Invoke();
        }

        public static void ShowAll() {
            SetAll(true);
        }

        public static void HideAll() {
            SetAll(false);
        }

        private static void SetAll(bool visible) {
            bool changed = false;
            for (int i = 0; i < s_visible.Length; i++) {
                if (s_visible[i] != visible) {
                    s_visible[i] = visible;
                    changed = true;
                }
            }
            // One event for the whole batch.
            if (changed) OnChanged?.Invoke();
        }

        /// <summary>
        /// Reveals the hidden level just above the topmost visible one (level -19 when nothing is
        /// visible). When nothing above is hidden, reveals the highest hidden level below it.
        /// Undoes HideOneMoreFromTop step by step.
        /// </summary>
        public static void ShowOneMoreFromTop() {
            int top = TopmostVisible();
            for (int lv = top + 1; lv <= MaxLevel; lv++) {
                if (!IsLevelVisible(lv)) { SetLevelVisible(lv, true); return; }
            }
            for (int lv = top - 1; lv >= MinLevel; lv--) {
                if (!IsLevelVisible(lv)) { SetLevelVisible(lv, true); return; }
            }
        }

        /// <summary>Hides the topmost visible level. Does nothing when every level is hidden.</summary>
        public static void HideOneMoreFromTop() {
            int top = TopmostVisible();
            if (top >= MinLevel) SetLevelVisible(top, false);
        }

        /// <summary>
        /// Reveals the hidden level just below the bottommost visible one (level 21 when nothing is
        /// visible). When nothing below is hidden, reveals the lowest hidden level above it.
        /// Undoes HideOneMoreFromBottom step by step.
        /// </summary>
        public static void ShowOneMoreFromBottom() {
            int bottom = BottommostVisible();
            for (int lv = bottom - 1; lv >= MinLevel; lv--) {
                if (!IsLevelVisible(lv)) { SetLevelVisible(lv, true); return; }
            }
            for (int lv = bottom + 1; lv <= MaxLevel; lv++) {
                if (!IsLevelVisible(lv)) { SetLevelVisible(lv, true); return; }
            }
        }

        /// <summary>Hides the bottommost visible level. Does nothing when every level is hidden.</summary>
        public static void HideOneMoreFromBottom() {
            int bottom = BottommostVisible();
            if (bottom <= MaxLevel) SetLevelVisible(bottom, false);
        }

        // MinLevel - 1 when no level is visible.
        private static int TopmostVisible() {
            for (int lv = MaxLevel; lv >= MinLevel; lv--) {
                if (IsLevelVisible(lv)) return lv;
            }
            return MinLevel - 1;
        }

        // MaxLevel + 1 when no level is visible.
        private static int BottommostVisible() {
            for (int lv = MinLevel; lv <= MaxLevel; lv++) {
                if (IsLevelVisible(lv)) return lv;
            }
            return MaxLevel + 1;
        }
    }
}
