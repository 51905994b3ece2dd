/*
 * Holds six hide flags for the category filter, one set per save. Initialize clears them, builds a
 * per-save folder under the user's application data, and loads the flags from a text file there.
 * Each setter that actually changes a flag rewrites the whole file and then raises
 * OnFilterChanged. Reads and writes swallow I/O errors, so on failure the flags keep their
 * in-memory values.
 */
using System;
using System.IO;

namespace UtilitiesPP {
    /// <summary>
    /// Per-save state for the "Colors &amp; Category" side-panel filter integration. The UI writes
    /// to these fields when the user toggles a category checkbox; the patch reads them to hide
    /// hidden categories.
    ///
    /// Persisted at %APPDATA%\Captain of Industry\Bradelin++ Saved settings\Utilities++ Saved settings\&lt;SaveName&gt;\category_filter.txt.
    /// </summary>
    public static class CategoryFilterState {
        private static bool s_hideBuildings;
        private static bool s_hideTrees;
        private static bool s_hideOffices;
        private static bool s_hideLifts;
        private static bool s_hideSorters;
        private static bool s_hideBalancers;

        /// <summary>
        /// Set by Initialize; until then s_perSaveDir is null, and both load and save return
        /// without touching disk.
        /// </summary>
        private static string s_baseSettingsDir;
        private static string s_perSaveDir;

        /// <summary>Fired whenever any filter changes. Patch listens.</summary>
        public static event Action OnFilterChanged;

        public static bool HideBuildings { get { return s_hideBuildings; } }
        public static bool HideTrees { get { return s_hideTrees; } }
        public static bool HideOffices { get { return s_hideOffices; } }
        public static bool HideLifts { get { return s_hideLifts; } }
        public static bool HideSorters { get { return s_hideSorters; } }
        public static bool HideBalancers { get { return s_hideBalancers; } }
        /// <summary>
        /// True if any of the six flags is set, including the lift, sorter and balancer flags.
        /// </summary>
        public static bool AnyHidden { get { return s_hideBuildings || s_hideTrees || s_hideOffices || s_hideLifts || s_hideSorters || s_hideBalancers; } }

        /// <summary>
        /// Resets state and sets the per-save load path.
        /// Each new game / load reads the saved state for its name; a fresh save with no file falls
        /// through to all-false (fresh-install default).
        /// </summary>
        public static void Initialize(string gameName) {
            // Clearing before loading keeps the previous save's flags from carrying over when the
            // new save has no file or a short one.
            s_hideBuildings = false;
            s_hideTrees = false;
            s_hideOffices = false;
            s_hideLifts = false;
            s_hideSorters = false;
            s_hideBalancers = false;
            s_baseSettingsDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Captain of Industry",
                "Bradelin++ Saved settings",
                "Utilities++ Saved settings");
            s_perSaveDir = Path.Combine(s_baseSettingsDir, SanitizeFolderName(gameName));
            LoadFromDisk();
        }

        /// <summary>
        /// A null or empty name maps to "default". Each character the platform forbids in file
        /// names becomes an underscore, so a '/' becomes '_', and whitespace is trimmed last. A
        /// name of only spaces trims to empty, and its file then lands in the base folder itself.
        /// </summary>
        private static string SanitizeFolderName(string name) {
            if (string.IsNullOrEmpty(name)) return "default";
            char[] bad = Path.GetInvalidFileNameChars();
            for (int i = 0; i < bad.Length; i++) {
                name = name.Replace(bad[i], '_');
            }
            return name.Trim();
        }

        public static void SetHideBuildings(bool value) {
            // Setting the current value returns early, with no file write and no event; every
            // setter below follows the same pattern.
            if (s_hideBuildings == value) { return; }
            s_hideBuildings = value;
            // Saving before raising the event means handlers run with the new flag already written
            // to disk.
            SaveToDisk();
            OnFilterChanged?.Invoke();
        }

        public static void SetHideTrees(bool value) {
            if (s_hideTrees == value) { return; }
            s_hideTrees = value;
            SaveToDisk();
            OnFilterChanged?.Invoke();
        }

        public static void SetHideOffices(bool value) {
            if (s_hideOffices == value) { return; }
            s_hideOffices = value;
            SaveToDisk();
            OnFilterChanged?.Invoke();
        }

        public static void SetHideLifts(bool value) {
            if (s_hideLifts == value) { return; }
            s_hideLifts = value;
            SaveToDisk();
            OnFilterChanged?.Invoke();
        }
        
        public static void SetHideSorters(bool value) {
            if (s_hideSorters == value) { return; }
            s_hideSorters = value;
            SaveToDisk();
            OnFilterChanged?.Invoke();
        }
        
        public static void SetHideBalancers(bool value) {
            if (s_hideBalancers == value) { return; }
            s_hideBalancers = value;
            SaveToDisk();
            OnFilterChanged?.Invoke();
        }

        private static string FilePath {
            get { return Path.Combine(s_perSaveDir, "category_filter.txt"); }
        }

        /// <summary>
        /// Line i holds flag i in the order SaveToDisk writes them, and only a trimmed "1" counts
        /// as true. Example: a file reading 1, 0, 1 on three lines hides buildings and offices and
        /// leaves the last three flags false.
        /// </summary>
        private static void LoadFromDisk() {
            try {
                if (string.IsNullOrEmpty(s_perSaveDir)) { return; }
                if (!File.Exists(FilePath)) { return; }
                string[] lines = File.ReadAllLines(FilePath);
                if (lines.Length >= 1) { s_hideBuildings = lines[0].Trim() == "1"; }
                if (lines.Length >= 2) { s_hideTrees = lines[1].Trim() == "1"; }
                if (lines.Length >= 3) { s_hideOffices = lines[2].Trim() == "1"; }
                if (lines.Length >= 4) { s_hideLifts = lines[3].Trim() == "1"; }                
                if (lines.Length >= 5) { s_hideSorters = lines[4].Trim() == "1"; }
                if (lines.Length >= 6) { s_hideBalancers = lines[5].Trim() == "1"; }
            } catch {
                // Swallow — stale/missing settings just leave defaults.
            }
        }

        /// <summary>
        /// Creates the folder if needed, then writes six lines of 1 or 0 separated by \n, with no
        /// trailing newline.
        /// </summary>
        private static void SaveToDisk() {
            try {
                if (string.IsNullOrEmpty(s_perSaveDir)) { return; }
                Directory.CreateDirectory(s_perSaveDir);
                File.WriteAllText(FilePath,
                    (s_hideBuildings ? "1" : "0") + "\n" +
                    (s_hideTrees ? "1" : "0") + "\n" +
                    (s_hideOffices ? "1" : "0") + "\n" +
                    (s_hideLifts ? "1" : "0") + "\n" +
                    (s_hideSorters ? "1" : "0") + "\n" +
                    (s_hideBalancers ? "1" : "0"));
            } catch {
                // Best-effort.
            }
        }
    }
}
