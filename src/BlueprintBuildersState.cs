using System;
using System.IO;
using System.Reflection;
using HarmonyLib;
using Mafi.Core.Entities.Static;

namespace UtilitiesPP {
    /// <summary>
    /// Per-save state of the blueprint builders' "insta-place &amp; insta-remove" mode. While it is
    /// on, the construction manager completes every construction and deconstruction in the frame it
    /// starts, so it works even while the game is paused.
    ///
    /// Persisted as blueprint_builders.txt in the save's settings folder.
    /// </summary>
    public static class BlueprintBuildersState {
        /// <summary>Full name of the Cheat++ type whose static bool InstantBuild is switched off.</summary>
        private const string CHEAT_PP_TYPE = "CheatPP.CheatPPMod";
        private const string CHEAT_PP_INSTANT_BUILD = "InstantBuild";

        private static bool s_blueprintMode;
        private static bool? s_designerToolkitLoaded;
        private static string s_perSaveDir;

        public static bool BlueprintMode { get { return s_blueprintMode; } }

        /// <summary>
        /// True when Halvorsen's Blueprint Designer's Toolkit is loaded, found by its assembly name.
        /// Cached on first read; Initialize clears the cache so each save looks again.
        /// </summary>
        public static bool DesignerToolkitLoaded {
            get {
                if (s_designerToolkitLoaded == null) {
                    s_designerToolkitLoaded = FindDesignerToolkit();
                }
                return s_designerToolkitLoaded.Value;
            }
        }

        /// <summary>Resets the mode and loads the saved value for this save.</summary>
        public static void Initialize(string gameName) {
            s_blueprintMode = false;
            s_designerToolkitLoaded = null;
            s_perSaveDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Captain of Industry", "Bradelin++ Saved settings", "Utilities++ Saved settings",
                SanitizeFolderName(gameName));
            LoadFromDisk();
            if (s_blueprintMode) {
                DisableCheatInstantBuild();
            }
        }

        private static string SanitizeFolderName(string name) {
            // A null or empty save name maps to the "default" folder.
            if (string.IsNullOrEmpty(name)) return "default";
            foreach (char c in Path.GetInvalidFileNameChars()) {
                name = name.Replace(c, '_');
            }
            return name.Trim();
        }

        /// <summary>Setting the current value returns at once: no file write.</summary>
        public static void SetBlueprintMode(bool value) {
            if (s_blueprintMode == value) { return; }
            s_blueprintMode = value;
            SaveToDisk();
            if (value) {
                DisableCheatInstantBuild();
            }
        }

        /// <summary>
        /// Postfixes on ConstructionManager.StartConstruction and StartDeconstruction that finish
        /// the job at once while BlueprintMode is on and the designer toolkit is not loaded.
        /// </summary>
        public static void ApplyPatches(Harmony harmony) {
            MethodInfo startConstruction = AccessTools.Method(typeof(ConstructionManager),
                "StartConstruction", new Type[] { typeof(StaticEntity) });
            MethodInfo startDeconstruction = AccessTools.Method(typeof(ConstructionManager),
                "StartDeconstruction", new Type[] { typeof(StaticEntity) });
            harmony.Patch(startConstruction,
                postfix: new HarmonyMethod(typeof(BlueprintBuildersState), nameof(StartConstructionPostfix)));
            harmony.Patch(startDeconstruction,
                postfix: new HarmonyMethod(typeof(BlueprintBuildersState), nameof(StartDeconstructionPostfix)));
        }

        private static void StartConstructionPostfix(ConstructionManager __instance, StaticEntity entity) {
            if (!s_blueprintMode || DesignerToolkitLoaded) { return; }
            __instance.CompleteConstruction(entity);
        }

        private static void StartDeconstructionPostfix(ConstructionManager __instance, StaticEntity entity) {
            if (!s_blueprintMode || DesignerToolkitLoaded) { return; }
            __instance.CompleteDeconstruction(entity);
        }

        private static bool FindDesignerToolkit() {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) {
                string name = asm.GetName().Name ?? "";
                if (name.IndexOf("DesignerToolkit", StringComparison.OrdinalIgnoreCase) >= 0
                    || name.IndexOf("DesignersToolkit", StringComparison.OrdinalIgnoreCase) >= 0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Switches Cheat++'s Instant Build off through its static bool property or field. Does
        /// nothing when Cheat++ is not loaded.
        /// </summary>
        private static void DisableCheatInstantBuild() {
            try {
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) {
                    Type t = asm.GetType(CHEAT_PP_TYPE);
                    if (t == null) { continue; }
                    const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
                    PropertyInfo prop = t.GetProperty(CHEAT_PP_INSTANT_BUILD, flags);
                    if (prop != null && prop.PropertyType == typeof(bool) && prop.CanWrite) {
                        prop.SetValue(null, false);
                    }
                    FieldInfo field = t.GetField(CHEAT_PP_INSTANT_BUILD, flags);
                    if (field != null && field.FieldType == typeof(bool)) {
                        field.SetValue(null, false);
                    }
                    return;
                }
            } catch {
                // Best-effort: the other mod keeps its setting.
            }
        }

        private static string FilePath {
            get { return Path.Combine(s_perSaveDir, "blueprint_builders.txt"); }
        }

        private static void LoadFromDisk() {
            try {
                if (string.IsNullOrEmpty(s_perSaveDir)) { return; }
                if (!File.Exists(FilePath)) { return; }
                string[] lines = File.ReadAllLines(FilePath);
                if (lines.Length >= 1) { s_blueprintMode = lines[0].Trim() == "1"; }
            } catch {
                // Swallow — a stale or missing file just leaves the mode off.
            }
        }

        private static void SaveToDisk() {
            try {
                if (string.IsNullOrEmpty(s_perSaveDir)) { return; }
                Directory.CreateDirectory(s_perSaveDir);
                File.WriteAllText(FilePath, s_blueprintMode ? "1" : "0");
            } catch {
                // Best-effort.
            }
        }
    }
}
