/*
 * Holds the color for each machine status slot, starting from built-in defaults and keeping user
 * changes in a per-save text file. Initialize must run first: it resets colors to defaults, builds
 * the settings folder from the save name, copies an older shared file into that folder if needed,
 * then applies any saved values. Set and ResetAll change the in-memory table, bump Version and
 * rewrite the whole file. Get reads the table with fallbacks, and Version lets readers tell that
 * colors changed by comparing it with a value they kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Mafi;
using Mafi.Unity;
using UnityEngine;

namespace UtilitiesPP
{
    /// <summary>
    /// Maps machine survey (colored) states to user-editable colors.
    ///
    /// Colors are kept per save game in a small text file and fall back to built-in defaults.
    ///
    /// Version is bumped whenever any color changes.
    /// </summary>
    public static class EfficiencyColorState
    {
        /// <summary>
        /// Both folders stay null until Initialize runs; while null, migration, loading and saving
        /// all return without touching disk.
        /// </summary>
        private static string s_baseSettingsDir;
        private static string s_perSaveDir;

        /// <summary>
        /// Only incremented, by Initialize, Set and ResetAll, so it grows for as long as the
        /// process runs.
        /// </summary>
        public static int Version { get; private set; }

        public static void Initialize(string gameName)
        {
            // Clearing first keeps colors loaded for a previously opened save from carrying into
            // this one, so slots missing from the new file fall back to defaults.
            s_current.Clear();
            foreach (var slot in AllSlots)
                s_current[slot] = s_defaults[slot];
            s_baseSettingsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Captain of Industry", "Bradelin++ Saved settings", "Utilities++ Saved settings");
            s_perSaveDir = Path.Combine(s_baseSettingsDir, SanitizeFolderName(gameName));
            // Migration runs before loading so that a file copied here is read in the same call.
            MigrateGlobalToPerSave();
            LoadFromDisk();
            Version++;
        }

        private static string SanitizeFolderName(string name)
        {
            // Null or empty names map to a shared "default" folder; each character the platform
            // forbids in file names becomes '_', then surrounding whitespace is trimmed.
            if (string.IsNullOrEmpty(name)) return "default";
            foreach (var c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name.Trim();
        }

        /// <summary>One-time move: if new per-save colors file doesn't exist but the old global one does, copy it.</summary>
        private static void MigrateGlobalToPerSave()
        {
            try
            {
                // Returns without copying when Initialize has not yet set both folders.
                if (string.IsNullOrEmpty(s_baseSettingsDir) || string.IsNullOrEmpty(s_perSaveDir)) return;
                var oldFile = Path.Combine(s_baseSettingsDir, "efficiency_colors.txt");
                var newFile = Path.Combine(s_perSaveDir, "efficiency_colors.txt");
                // Copies only when the per-save file is absent, so colors already saved for this
                // game are never overwritten; the old file is left in place, so each new save name
                // starts from the same old colors once.
                if (File.Exists(oldFile) && !File.Exists(newFile))
                {
                    Directory.CreateDirectory(s_perSaveDir);
                    File.Copy(oldFile, newFile);
                }
            }
            catch { /* migration is best-effort */ }
        }

        // Survey states
        public const string WorkingHigh        = "working_high";
        public const string WorkingMid         = "working_mid";
        public const string WorkingLow         = "working_low";
        public const string WorkingMin         = "working_min";
        public const string OutputFull         = "output_full";
        public const string NoInput            = "no_input";
        public const string NoPower            = "no_power";
        public const string NoComputing        = "no_computing";
        public const string NoWorkers          = "no_workers";
        public const string Broken             = "broken";
        public const string Paused             = "paused";

        /// <summary>
        /// Fixed order used when resetting and when writing, so the saved file lists slots in this
        /// order.
        /// </summary>
        public static readonly string[] AllSlots = new[]
        {
            WorkingHigh, WorkingMid, WorkingLow, WorkingMin,
            OutputFull, NoInput, NoPower, NoComputing, NoWorkers, Broken, Paused,
        };

        /// <summary>
        /// The keys here define which slot names are valid: Set and LoadFromDisk ignore any other
        /// name. Several failure states share the same red.
        /// </summary>
        private static readonly Dictionary<string, ColorRgba> s_defaults = new Dictionary<string, ColorRgba>
        {
            { WorkingHigh, new ColorRgba(0.30f, 0.95f, 0.30f, 1f) },
            { WorkingMid,  new ColorRgba(1.00f, 0.92f, 0.20f, 1f) },
            { WorkingLow,  new ColorRgba(1.00f, 0.55f, 0.10f, 1f) },
            { WorkingMin,  new ColorRgba(1.00f, 0.30f, 0.30f, 1f) },
            { OutputFull,  new ColorRgba(1.00f, 0.30f, 0.30f, 1f) },
            { NoInput,     new ColorRgba(1.00f, 0.30f, 0.30f, 1f) },
            { NoPower,     new ColorRgba(1.00f, 0.30f, 0.30f, 1f) },
            { NoComputing, new ColorRgba(1.00f, 0.30f, 0.30f, 1f) },
            { NoWorkers,   new ColorRgba(1.00f, 0.30f, 0.30f, 1f) },
            { Broken,      new ColorRgba(1.00f, 0.30f, 0.30f, 1f) },
            { Paused,      new ColorRgba(0.65f, 0.65f, 0.65f, 1f) },
        };

        /// <summary>
        /// Empty until Initialize fills it; until then Get falls back to s_defaults.
        /// </summary>
        private static readonly Dictionary<string, ColorRgba> s_current = new Dictionary<string, ColorRgba>();

        public static ColorRgba Get(string slot)
        {
            // Lookup order is the current table, then the default, then white for an unknown slot
            // name.
            return s_current.TryGetValue(slot, out var c) ? c : (s_defaults.TryGetValue(slot, out var d) ? d : ColorRgba.White);
        }

        public static Color GetUnity(string slot) => Get(slot).ToColor();

        public static ColorRgba GetDefault(string slot)
        {
            return s_defaults.TryGetValue(slot, out var c) ? c : ColorRgba.White;
        }

        public static void Set(string slot, ColorRgba color)
        {
            // Unknown slots are ignored without bumping Version or writing to disk.
            if (!s_defaults.ContainsKey(slot)) return;
            s_current[slot] = color;
            Version++;
            // Each call rewrites the whole file, so a burst of Set calls means one write per call.
            SaveToDisk();
        }

        public static void ResetAll()
        {
            foreach (var slot in AllSlots)
                s_current[slot] = s_defaults[slot];
            Version++;
            SaveToDisk();
        }

        // ========== Persistence ==========

        private static string FilePath => Path.Combine(s_perSaveDir, "efficiency_colors.txt");

        private static void LoadFromDisk()
        {
            try
            {
                if (string.IsNullOrEmpty(s_perSaveDir)) return;
                if (!File.Exists(FilePath)) return;
                var lines = File.ReadAllLines(FilePath);
                foreach (var line in lines)
                {
                    var trimmed = line.Trim();
                    if (trimmed.Length == 0) continue;
                    var eq = trimmed.IndexOf('=');
                    // eq <= 0 skips lines with no '=' and lines that start with '=', since neither
                    // has a slot name.
                    if (eq <= 0) continue;
                    var slot = trimmed.Substring(0, eq).Trim();
                    if (!s_defaults.ContainsKey(slot)) continue;
                    var parts = trimmed.Substring(eq + 1).Split(',');
                    // Only the first three numbers are used; any fourth value is ignored and alpha
                    // is always stored as 255. For example "paused = 300, 12, -5" loads as 255,
                    // 12, 0 after clamping.
                    if (parts.Length < 3) continue;
                    if (!int.TryParse(parts[0].Trim(), out var r)) continue;
                    if (!int.TryParse(parts[1].Trim(), out var g)) continue;
                    if (!int.TryParse(parts[2].Trim(), out var b)) continue;
                    r = Mathf.Clamp(r, 0, 255);
                    g = Mathf.Clamp(g, 0, 255);
                    b = Mathf.Clamp(b, 0, 255);
                    // A bad line is skipped on its own, so good lines before and after it still
                    // apply.
                    s_current[slot] = new ColorRgba(r, g, b, 255);
                }
            }
            catch { /* missing or corrupt file — defaults stay */ }
        }

        private static void SaveToDisk()
        {
            try
            {
                // Before Initialize this returns at once, so a Set then changes memory only.
                if (string.IsNullOrEmpty(s_perSaveDir)) return;
                Directory.CreateDirectory(s_perSaveDir);
                var sb = new StringBuilder();
                foreach (var slot in AllSlots)
                {
                    // Get is used so that a slot missing from the table still writes its default.
                    var c = Get(slot);
                    sb.Append(slot).Append('=')
                      .Append(c.R).Append(',')
                      .Append(c.G).Append(',')
                      .Append(c.B).Append('\n');
                }
                // Writes one "slot=R,G,B" line per slot with '\n' endings, the format LoadFromDisk
                // parses; alpha is not stored.
                File.WriteAllText(FilePath, sb.ToString());
            }
            catch { /* disk write failures shouldn't crash the game */ }
        }
    }
}
