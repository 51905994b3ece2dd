using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UIElements;
using Mafi;

namespace UtilitiesPP {
    /// <summary>
    /// Persists the screen position of every floating window the game creates,
    /// and restores it the next time that window type opens in the same city.
    ///
    /// Why this exists: the window frame's root element gets its
    /// <c>transform.position = (x, y, 0)</c> set by <c>LayoutEngine.SetLayout</c> on every
    /// open. So <c>root.style.position = absolute; left = 0; top = 0</c> is silently
    /// overridden. The clean hook is the frame shadow's <c>RootElement.style.translate</c>,
    /// which is set here as <c>new StyleTranslate(new Translate(x, y))</c>
    /// — the same mechanism the game uses for drag and convex edge resize.
    ///
    /// Per-city: positions live under
    ///   %AppData%/Captain of Industry/Bradelin++ Saved settings/Utilities++ Saved settings/&lt;saveName&gt;/window_positions.txt
    /// Changing cities clears the in-memory cache and loads that city's file.
    /// </summary>
    public static class WindowPositionPersistence {
        // Last-known position per window-type-name (Inspector subclasses).
        private static readonly Dictionary<string, Vector2> s_savedPositions = new Dictionary<string, Vector2>();

        // Set of DynamicInspector instance hashes we've already restored.
        // Each window is restored exactly once (the first time we see it).
        private static readonly HashSet<int> s_restoredInstances = new HashSet<int>();

        /// <summary>
        /// Null until Initialize runs; GetPositionsPath then falls back to a bare file name, so
        /// SavePositionsToDisk checks this first.
        /// </summary>
        private static string s_perSaveDir;
        private static string s_baseSettingsDir;

        /// <summary>
        /// Kept as object and read only through reflection, so no compile-time dependency on the
        /// manager's type.
        /// </summary>
        private static object s_inspectorsManager;
        private static FieldInfo s_existingInstancesField;

        // Window-specific hooks (cached).
        private static FieldInfo s_frameShadowField;
        private static PropertyInfo s_rootElementProp;
        /// <summary>
        /// Resolved by EnsureWindowReflection but not used in this file; writes go through
        /// style.translate instead.
        /// </summary>
        private static MethodInfo s_translateFrameMethod;
        private static Type s_pxType;

        /// <summary>
        /// Some windows are tracked outside the InspectorsManager (modal or global windows).
        /// Track them explicitly so persistence can snapshot them too.
        /// </summary>
        private static readonly HashSet<string> s_modWindowTypeNames = new HashSet<string>(StringComparer.Ordinal) {
            "CyleRio.Overlord.OverlordWindow",
            "TweaksPP.UpgradeManagerWindow",
            "Mafi.Unity.Ui.Vehicles.VehiclesManagementWindow",
            "Mafi.Unity.Ui.Trains.TrainLinesManagerWindow",
            "Mafi.Unity.Ui.Trains.TrainDesignerWindow",
        };

        /// <summary>
        /// Weak references so a closed window can be collected; dead entries are pruned whenever
        /// the list is walked.
        /// </summary>
        private static readonly List<WeakReference> s_trackedModWindows = new List<WeakReference>();

        /// <summary>
        /// Ordinal full-name match against the fixed set above; null is never tracked.
        /// </summary>
        public static bool IsTrackedModWindowType(string typeFullName) {
            return typeFullName != null && s_modWindowTypeNames.Contains(typeFullName);
        }

        public static void RegisterTrackedModWindowInstance(object window) {
            if (window == null) {
                return;
            }

            // Walks backwards so RemoveAt does not shift entries not yet visited.
            for (int i = s_trackedModWindows.Count - 1; i >= 0; i--) {
                WeakReference r = s_trackedModWindows[i];
                if (!r.IsAlive) {
                    s_trackedModWindows.RemoveAt(i);
                    continue;
                }

                // Reference identity, not Equals, so a window overriding equality is still
                // registered once per instance.
                if (ReferenceEquals(r.Target, window)) {
                    return;
                }
            }

            s_trackedModWindows.Add(new WeakReference(window));
        }

        /// <summary>
        /// Number of window types with a cached position, not the number of open windows.
        /// </summary>
        public static int Count { get { return s_savedPositions.Count; } }

        // ─── Public surface for the toggle / clear UI buttons ─────────────
        private static bool s_isEnabled = true;

        /// <summary>
        /// Evaluated once during type initialization, before Initialize has loaded any settings.
        /// </summary>
        private static readonly bool s_gameHandlesPositionsNatively = ComputeGameHandlesPositionsNatively();

        /// <summary>
        /// Captain of Industry 0.8.6+ natively persists window positions.
        /// To avoid two persistence systems fighting each other, our own
        /// persistence is disabled on 0.8.6+.
        ///
        /// Cached at static-init: the game version is fixed for the lifetime of
        /// the process.
        /// </summary>
        public static bool GameHandlesPositionsNatively { get { return s_gameHandlesPositionsNatively; } }

        /// <summary>
        /// User-facing master switch. When false, nothing is snapshotted or saved.
        /// The flag is persisted to the global settings file.
        /// </summary>
        public static bool IsEnabled {
            // The stored flag can be true while this reports false; on a natively-persisting game
            // the user's choice is kept but has no effect.
            get { return s_isEnabled && !s_gameHandlesPositionsNatively; }
            set {
                // Skips the disk write when nothing changes.
                if (s_isEnabled == value) {
                    return;
                }
                s_isEnabled = value;
                // Before Initialize the settings directory is unset, so the change stays in memory
                // only.
                SaveGlobalSettings();
            }
        }

        /// <summary>
        /// Any failure reading the game version counts as "not native", so persistence stays
        /// available.
        /// </summary>
        private static bool ComputeGameHandlesPositionsNatively() {
            try {
                return IsGameAtLeast086();
            } catch {
                return false;
            }
        }

        private static bool IsGameAtLeast086() {
            VersionSlim current = GameVersion.Version;
            // Compares component by component: 1.x passes on Major, 0.9 passes on Minor, and 0.8.5
            // versus 0.8.6 is decided by Patch.
            if (current.Major != 0) return current.Major > 0;
            if (current.Minor != 8) return current.Minor > 8; // e.g. 0.9.0 would qualify
            return current.Patch >= 6;
        }

        // ──────────────────────────────────────────────────────────────────
        // Public API
        // ──────────────────────────────────────────────────────────────────

        /// <summary>
        /// Wire up persistence for the current city. The InspectorsManager is kept
        /// so its <c>m_existingInstances</c> can be read for snapshotting.
        ///
        /// Switching cities: call this again — the in-memory dictionary is
        /// cleared and the new city's file is loaded.
        /// </summary>
        public static void Initialize(string gameName, object inspectorsManager) {
            // Replaced on every call, but the cached m_existingInstances FieldInfo is not reset,
            // so it must fit the new manager's type too.
            s_inspectorsManager = inspectorsManager;

            // Resolve settings paths upfront so the enable/disable flag and the
            // per-save positions can be loaded.
            s_baseSettingsDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Captain of Industry",
                "Bradelin++ Saved settings",
                "Utilities++ Saved settings"
            );
            // Invalid file-name characters become '_', so two save names differing only in those
            // characters share one folder.
            string safe = SanitizeFolderName(gameName);
            s_perSaveDir = Path.Combine(s_baseSettingsDir, safe);

            // Global flag first, then per-save data; the order does not matter between them, but
            // both need the paths set above.
            LoadGlobalSettings();
            LoadPositions();
            // Instance hashes from the previous city are dropped so windows reopened there restore
            // again.
            s_restoredInstances.Clear();
        }

        /// <summary>
        /// Walk the live inspector instances and tracked windows, capture their
        /// <c>RootElement.style.translate</c> and write the positions to disk.
        /// </summary>
        public static void SaveNow() {
            // Checked before the manager so a disabled or native game never touches reflection or
            // disk.
            if (!IsEnabled) return;
            if (s_inspectorsManager == null) return;
            try {
                SnapshotPositions();
                SavePositionsToDisk();
            } catch {
                // Best effort — if reflection/IO goes bad, an in-flight UI open
                // shouldn't crash because of persistence.
            }
        }

        /// <summary>Try to fetch a cached position for the given inspector type.</summary>
        public static bool TryGetSavedPosition(string typeFullName, out Vector2 pos) {
            return s_savedPositions.TryGetValue(typeFullName, out pos);
        }

        /// <summary>
        /// True the first time we see this DynamicInspector instance, false on every
        /// subsequent call. Combined with the type-keyed cache, gives "restore on
        /// first open, then trust whatever the user does afterwards".
        /// </summary>
        public static bool TryMarkRestored(object inspector) {
            if (inspector == null) return false;
            // Identity hash, ignoring any GetHashCode override; two distinct instances can share a
            // value, in which case the second is treated as already restored.
            int hash = RuntimeHelpers.GetHashCode(inspector);
            return s_restoredInstances.Add(hash);
        }

        /// <summary>Wipe everything (cache + per-city file). Next open uses default positions.</summary>
        public static void ClearAll() {
            // Only the current city's file is deleted; other cities' files and the global flag
            // remain.
            s_savedPositions.Clear();
            s_restoredInstances.Clear();
            try {
                string path = GetPositionsPath();
                if (File.Exists(path)) File.Delete(path);
            } catch {
                // Best effort.
            }
        }

        // ──────────────────────────────────────────────────────────────────
        // Reflection helpers — m_frameShadow + RootElement
        // ──────────────────────────────────────────────────────────────────

        /// <summary>
        /// Move the window's frame by setting
        /// <c>m_frameShadow.RootElement.style.translate = StyleTranslate(Translate(x, y))</c>,
        /// the same mechanism the game uses for drag/resize.
        /// </summary>
        public static bool TryWriteTranslate(object windowOrInspector, Vector2 pos) {
            try {
                EnsureWindowReflection();
                // If either member cannot be found, the move is skipped and the caller gets false.
                if (s_frameShadowField == null || s_rootElementProp == null) return false;

                object shadow = s_frameShadowField.GetValue(windowOrInspector);
                if (shadow == null) return false;
                VisualElement root = s_rootElementProp.GetValue(shadow) as VisualElement;
                if (root == null) return false;

                // Lengths are built from raw floats, so positions are treated as pixels.
                root.style.translate = new StyleTranslate(new Translate(
                    new Length(pos.x),
                    new Length(pos.y)
                ));

                // Re-apply once after 200 ms. Some windows' layout completes
                // lazily — the first write might not stick.
                root.schedule.Execute(() => {
                    try {
                        StyleTranslate s = root.style.translate;
                        // Only rewrites when the value drifted by more than 1 px, so a small
                        // sub-pixel change is left alone.
                        if (Mathf.Abs(s.value.x.value - pos.x) > 1f ||
                            Mathf.Abs(s.value.y.value - pos.y) > 1f) {
                            root.style.translate = new StyleTranslate(new Translate(
                                new Length(pos.x),
                                new Length(pos.y)
                            ));
                        }
                    } catch {
                        // Ignore.
                    }
                }).StartingIn(200);

                // True means the first write happened, not that the delayed re-check succeeded.
                return true;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Reads the inline translate only; layout-computed position is never used.
        /// </summary>
        private static bool TryReadTranslate(object windowOrInspector, out Vector2 pos) {
            pos = Vector2.zero;
            try {
                EnsureWindowReflection();
                if (s_frameShadowField == null || s_rootElementProp == null) return false;

                object shadow = s_frameShadowField.GetValue(windowOrInspector);
                if (shadow == null) return false;
                VisualElement root = s_rootElementProp.GetValue(shadow) as VisualElement;
                if (root == null) return false;

                StyleTranslate translate = root.style.translate;
                // An explicit inline value is taken as is.
                if (translate.keyword != StyleKeyword.Undefined && translate.keyword != StyleKeyword.Null) {
                    Translate t = translate.value;
                    pos = new Vector2(t.x.value, t.y.value);
                    return true;
                }

                // No inline translate set. Fall back to the raw translate value
                // instead of computing position.x/position.y, which would write
                // junk back in.
                pos = new Vector2(translate.value.x.value, translate.value.y.value);
                return true;
            } catch {
                return false;
            }
        }

        // ──────────────────────────────────────────────────────────────────
        // Snapshot — capture positions of all live inspector instances
        // ──────────────────────────────────────────────────────────────────
        private static void SnapshotPositions() {
            EnsureManagerReflection();
            // Without the field there is nothing to enumerate; tracked mod windows are then not
            // snapshotted either.
            if (s_existingInstancesField == null) return;
            object dict = s_existingInstancesField.GetValue(s_inspectorsManager);
            if (dict == null) return;

            // Enumerate the collection reflectively and read each item's translate,
            // keyed by the item's type name.
            MethodInfo getEnumerator = dict.GetType().GetMethod("GetEnumerator", BindingFlags.Public | BindingFlags.Instance);
            if (getEnumerator == null) return;
            object enumerator = getEnumerator.Invoke(dict, null);
            if (enumerator == null) return;
            Type enumType = enumerator.GetType();
            MethodInfo moveNext = enumType.GetMethod("MoveNext");
            PropertyInfo current = enumType.GetProperty("Current");
            if (moveNext == null || current == null) return;

            // Each item is a key/value pair whose value is the window; the type name of each window
            // becomes the key, so one entry per window type, last instance wins.
            while ((bool)moveNext.Invoke(enumerator, null)) {
                object kvp = current.GetValue(enumerator);
                if (kvp == null) continue;
                object window = kvp.GetType().GetProperty("Value")?.GetValue(kvp);
                if (window == null) continue;
                if (!TryReadTranslate(window, out Vector2 pos)) continue;
                // Skip zero/empty captures so a placeholder "0,0" doesn't
                // overwrite the last real position.
                if (pos.x == 0f && pos.y == 0f) continue;

                string typeName = window.GetType().FullName;
                if (string.IsNullOrEmpty(typeName)) continue;
                s_savedPositions[typeName] = pos;
            }

            // Modal/global windows that are not in InspectorsManager (TrainLineManager,
            // OverlordWindow, etc.). Opening another window closes these — snapshot
            // before the open so reopen restores.
            for (int i = s_trackedModWindows.Count - 1; i >= 0; i--) {
                WeakReference r = s_trackedModWindows[i];
                object win = r.IsAlive ? r.Target : null;
                if (win == null) {
                    s_trackedModWindows.RemoveAt(i);
                    continue;
                }
                if (!TryReadTranslate(win, out Vector2 pos)) {
                    continue;
                }
                if (pos.x == 0f && pos.y == 0f) {
                    continue;
                }

                string typeName = win.GetType().FullName;
                if (string.IsNullOrEmpty(typeName)) {
                    continue;
                }
                s_savedPositions[typeName] = pos;
            }
        }

        // ──────────────────────────────────────────────────────────────────
        // Reflection bring-up
        // ──────────────────────────────────────────────────────────────────
        private static void EnsureWindowReflection() {
            // TranslateFrame and Px are looked up only while the frame field or root property is
            // still missing, so they may stay unresolved.
            if (s_frameShadowField != null && s_rootElementProp != null) return;
            try {
                Type windowType = null;
                Type uiComponentType = null;
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) {
                    if (windowType == null) {
                        windowType = asm.GetType("Mafi.Unity.UiToolkit.Library.Window");
                    }
                    if (uiComponentType == null) {
                        uiComponentType = asm.GetType("Mafi.Unity.UiToolkit.Component.UiComponent");
                    }
                    // Stops scanning assemblies once both types are found.
                    if (windowType != null && uiComponentType != null) {
                        break;
                    }
                }
                if (windowType != null && s_frameShadowField == null) {
                    s_frameShadowField = windowType.GetField("m_frameShadow", BindingFlags.NonPublic | BindingFlags.Instance);
                }
                if (uiComponentType != null && s_rootElementProp == null) {
                    s_rootElementProp = uiComponentType.GetProperty("RootElement", BindingFlags.Public | BindingFlags.Instance);
                }

                // Mafi.Px type (Nullable<Px>) for TranslateFrame's parameters.
                if (s_pxType == null) {
                    foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) {
                        s_pxType = asm.GetType("Mafi.Px");
                        if (s_pxType != null) break;
                    }
                }
                if (windowType != null && s_pxType != null && s_translateFrameMethod == null) {
                    // TranslateFrame is matched by its exact (Px?, Px?) signature to pick the
                    // right overload.
                    Type nullablePx = typeof(Nullable<>).MakeGenericType(s_pxType);
                    s_translateFrameMethod = windowType.GetMethod(
                        "TranslateFrame",
                        BindingFlags.Public | BindingFlags.Instance,
                        null,
                        new[] { nullablePx, nullablePx },
                        null);
                }
            } catch {
                // Reflection failures are non-fatal; window open still works, just
                // without persistence.
            }
        }

        private static void EnsureManagerReflection() {
            if (s_existingInstancesField != null) return;
            if (s_inspectorsManager == null) return;
            try {
                // Walk up type hierarchy — m_existingInstances could be inherited.
                Type t = s_inspectorsManager.GetType();
                // Stops at the first declaring type; private fields are not visible through a
                // derived Type.
                while (t != null && s_existingInstancesField == null) {
                    s_existingInstancesField = t.GetField("m_existingInstances", BindingFlags.NonPublic | BindingFlags.Instance);
                    t = t.BaseType;
                }
            } catch {
                // Ignore.
            }
        }

        // ──────────────────────────────────────────────────────────────────
        // Disk I/O — per-save positions file
        // ──────────────────────────────────────────────────────────────────
        private static void LoadPositions() {
            // Cleared before reading, so a missing or unreadable file leaves an empty cache rather
            // than the previous city's.
            s_savedPositions.Clear();
            try {
                string path = GetPositionsPath();
                if (!File.Exists(path)) return;
                string[] lines = File.ReadAllLines(path);
                foreach (string line in lines) {
                    if (string.IsNullOrWhiteSpace(line)) continue;
                    int eq = line.IndexOf('=');
                    // Rejects lines with no name or no value, e.g. "=1,2" or "Foo=".
                    if (eq <= 0 || eq >= line.Length - 1) continue;
                    string name = line.Substring(0, eq);
                    string coords = line.Substring(eq + 1);
                    // Invariant culture and a comma separator match SavePositionsToDisk;
                    // "Foo=12.5,-40" loads as (12.5, -40).
                    string[] parts = coords.Split(',');
                    if (parts.Length != 2) continue;
                    if (!float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)) continue;
                    if (!float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)) continue;
                    // A later line for the same name overrides an earlier one.
                    s_savedPositions[name] = new Vector2(x, y);
                }
            } catch {
                // Best effort — corrupt file shouldn't crash anything.
            }
        }

        private static void SavePositionsToDisk() {
            // Initialize has not run yet, so there is no city to write for.
            if (string.IsNullOrEmpty(s_perSaveDir)) return; // No save yet.
            try {
                Directory.CreateDirectory(s_perSaveDir);
                List<string> lines = new List<string>(s_savedPositions.Count);
                foreach (var kv in s_savedPositions) {
                    lines.Add(kv.Key + "=" + kv.Value.x.ToString(CultureInfo.InvariantCulture) + "," + kv.Value.y.ToString(CultureInfo.InvariantCulture));
                }
                // Rewrites the whole file from the cache, so types not seen this session are kept
                // from the earlier load.
                File.WriteAllLines(GetPositionsPath(), lines);
            } catch {
                // Best effort.
            }
        }

        private static string GetPositionsPath() {
            return Path.Combine(s_perSaveDir ?? "", "window_positions.txt");
        }

        private static void LoadGlobalSettings() {
            try {
                if (string.IsNullOrEmpty(s_baseSettingsDir)) return;
                string settingsFile = Path.Combine(s_baseSettingsDir, "window_persistence.txt");
                if (!File.Exists(settingsFile)) return;
                string val = File.ReadAllText(settingsFile).Trim();
                // Only an exact "0" disables; any other content, including empty, enables.
                s_isEnabled = val != "0";
            } catch {
            }
        }

        private static void SaveGlobalSettings() {
            try {
                if (string.IsNullOrEmpty(s_baseSettingsDir)) return;
                Directory.CreateDirectory(s_baseSettingsDir);
                string settingsFile = Path.Combine(s_baseSettingsDir, "window_persistence.txt");
                // Written as "1"/"0" to match what LoadGlobalSettings parses.
                File.WriteAllText(settingsFile, s_isEnabled ? "1" : "0");
            } catch {
            }
        }

        // ──────────────────────────────────────────────────────────────────
        // Helpers
        // ──────────────────────────────────────────────────────────────────
        private static string SanitizeFolderName(string name) {
            if (string.IsNullOrEmpty(name)) return "default";
            foreach (char c in Path.GetInvalidFileNameChars()) {
                name = name.Replace(c, '_');
            }
            // Trimmed after replacement, so a name of only spaces becomes an empty folder name
            // under the base directory.
            return name.Trim();
        }
    }
}
