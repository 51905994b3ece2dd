using Mafi.Core.Factory.Machines;
using UnityEngine;
using System.Collections;
using System;

namespace UtilitiesPP {
    public class EfficiencyLabelUpdater : MonoBehaviour {
        private Machine _machine;
        private TextMesh _tm;
        private int _entityId;

        // Tracks the last state we rendered, so we only rebuild text + colour on
        // an actual transition.
        private int _lastState = -1;
        private int _lastPct = -1;
        private bool _lastNoIn;
        private int _lastColorVersion = -1;
        private float _lastSampleTime = -1f;

        // Starved-vs-no-input indicator: the counter accumulates while the machine is
        // InputsNotAvailable and resets once it is Running again. "NO IN" is shown only
        // when the machine has been waiting for inputs for longer than
        // STARVE_NO_IN_SECONDS, so a brief transport gap still reads as a percentage.
        private float _starvedSeconds;
        private const float STARVE_NO_IN_SECONDS = 10f;

        // Feed duty (the "%" shown while running or waiting for inputs): the share of
        // the ongoing game month the machine had its inputs. When the ongoing month
        // holds fewer than this many samples, the rolling year is added in.
        private const int MIN_FEED_SAMPLE = 120;

        public void Init(Machine machine, TextMesh tm, int entityId) {
            _machine = machine;
            _tm = tm;
            _entityId = entityId;
        }

        /// <summary>
        /// Runs as a coroutine so the label is repositioned twice, 0.5 s and then 2.5 s after
        /// start, once the machine's visuals have settled.
        /// </summary>
        private IEnumerator Start() {
            // Delayed repositioning, after the machine has had time to settle.
            yield return new WaitForSeconds(0.5f);
            EfficiencyLabels.RepositionLabel(_entityId);
            yield return new WaitForSeconds(2f);
            EfficiencyLabels.RepositionLabel(_entityId);
        }

        /// <summary>The label's text material is its own clone, so it goes with the label.</summary>
        private void OnDestroy() {
            var mr = GetComponent<MeshRenderer>();
            if (mr != null) Destroy(mr.sharedMaterial);
        }

        private void Update() {
            if (_machine == null || _tm == null) return;

            // Throttle to every 10th frame.
            if (Time.frameCount % 10 != 0) return;

            try {
                var state = _machine.CurrentState;
                int stateInt = (int)state;
                string text;
                Color col;

                // Elapsed real time since the last sample, clamped to at most one second.
                float nowT = Time.unscaledTime;
                // The first sample after creation reads dt as 0 so a label never starts with a
                // large starved time. The one-second clamp stops a long pause or hitch from
                // pushing the starve timer past ten seconds in a single step. Because samples land
                // every 10th frame, at 60 fps dt is about 0.17 s.
                float dt = _lastSampleTime < 0f ? 0f : Mathf.Clamp(nowT - _lastSampleTime, 0f, 1f);
                _lastSampleTime = nowT;

                // Starved timer accumulates while the machine waits for inputs and is
                // reset when the machine is running.
                if (state == Machine.State.InputsNotAvailable) {
                    _starvedSeconds += dt;
                } else if (state == Machine.State.Running) {
                    _starvedSeconds = 0f;
                }
                bool noIn = state == Machine.State.InputsNotAvailable
                    && _starvedSeconds > STARVE_NO_IN_SECONDS;

                // Other states show a word instead of a percentage, so pct is pinned to 0 for
                // them; that also keeps the change check from firing on feed-data drift while the
                // text cannot change.
                int pct = (state == Machine.State.Running || state == Machine.State.InputsNotAvailable)
                    ? FeedDutyPct() : 0;

                int cv = EfficiencyColorState.Version;
                // Only rebuild when one of the inputs the label and colour depend on changed.
                if (stateInt == _lastState && pct == _lastPct && noIn == _lastNoIn && cv == _lastColorVersion) return;
                _lastState = stateInt;
                _lastPct = pct;
                _lastNoIn = noIn;
                _lastColorVersion = cv;

                switch (state) {
                    case Machine.State.Running:
                        text = pct + "%"; col = EfficiencyLabels.ColorForPct(pct); break;
                    case Machine.State.OutputNotAvailable:
                        text = TEXT_FULL; col = EfficiencyLabels.ColorForSlot(EfficiencyColorState.OutputFull); break;
                    case Machine.State.InputsNotAvailable:
                        if (noIn) { text = TEXT_NO_IN; col = EfficiencyLabels.ColorForSlot(EfficiencyColorState.NoInput); }
                        else { text = pct + "%"; col = EfficiencyLabels.ColorForPct(pct); }
                        break;
                    case Machine.State.PowerNotAvailable:
                        text = TEXT_NO_PWR; col = EfficiencyLabels.ColorForSlot(EfficiencyColorState.NoPower); break;
                    case Machine.State.PowerClusterNotAvailable:
                        text = TEXT_NO_CPU; col = EfficiencyLabels.ColorForSlot(EfficiencyColorState.NoComputing); break;
                    case Machine.State.NoWorkers:
                        text = TEXT_NO_WRK; col = EfficiencyLabels.ColorForSlot(EfficiencyColorState.NoWorkers); break;
                    case Machine.State.PermanentlyStopped:
                        text = TEXT_BROKEN; col = EfficiencyLabels.ColorForSlot(EfficiencyColorState.Broken); break;
                    case Machine.State.Disabled:
                        text = TEXT_OFF; col = EfficiencyLabels.ColorForSlot(EfficiencyColorState.Paused); break;
                    case Machine.State.EmergencyStopped:
                        text = "";
                        col = EfficiencyLabels.ColorForSlot(EfficiencyColorState.Paused); break;
                    default:
                        text = "";
                        col = EfficiencyLabels.ColorForSlot(EfficiencyColorState.Paused); break;
                }

                _tm.text = text;
                _tm.color = col;
            } catch {
            }
        }

        // Share of the machine's recorded samples in which it had its inputs. Uses the
        // ongoing game month; when that holds fewer than MIN_FEED_SAMPLE samples the
        // rolling year is added in. With no samples at all it reads 100%.
        private int FeedDutyPct() {
            var o = _machine.OngoingMonthlyData;
            long a = o.CategoryA;
            long b = o.CategoryB;
            // A young month gives a noisy ratio, so the rolling year is added in. For example, 30
            // fed and 10 unfed month samples plus 900 and 100 from the year give 930 / 1040, which
            // is 89%.
            if (a + b < MIN_FEED_SAMPLE) {
                var y = _machine.ProductivityCounterHistory.YearlyRolling;
                a += y.CategoryA;
                b += y.CategoryB;
            }
            // Zero samples, such as a freshly placed machine, read as fully fed rather than
            // dividing by zero.
            if (a + b <= 0L) {
                return 100;
            }
            int pct = (int)Math.Round(a * 100.0 / (a + b));
            // The clamp keeps the result within 0 to 100 even if a counter were negative.
            return Math.Max(0, Math.Min(100, pct));
        }

        // Localized strings cached once at class init.
        private static readonly string TEXT_FULL =    ModTranslation.Get("FULL");
        private static readonly string TEXT_NO_IN =   ModTranslation.Get("NO IN");
        private static readonly string TEXT_NO_PWR =  ModTranslation.Get("NO PWR");
        private static readonly string TEXT_NO_CPU =  ModTranslation.Get("NO CPU");
        private static readonly string TEXT_NO_WRK =  ModTranslation.Get("NO WRK");
        private static readonly string TEXT_BROKEN =  ModTranslation.Get("BROKEN");
        private static readonly string TEXT_OFF =     ModTranslation.Get("OFF");
    }

    /// <summary>
    /// In-game state + persistence for the Efficiency Overlay — the switch that turns
    /// on the efficiency readout above every machine, plus its look-settings: how
    /// opaque the backing board is, how large the text is, and how large the tile is.
    ///
    /// Off by default. Per-save: the flag and the knobs live as plain text in a
    /// subfolder named after the game.
    /// </summary>
    public static class EfficiencyOverlayState {
        private const int DEFAULT_BG_ALPHA = 70;   // out of 100
        private const int DEFAULT_TEXT_SIZE = 78;  // out of 100
        private const int DEFAULT_BG_SIZE = 75;    // out of 100
        private static bool s_enabled = false;
        private static int  s_bgAlphaPct = DEFAULT_BG_ALPHA;
        private static int  s_textSizePct = DEFAULT_TEXT_SIZE;
        private static int  s_bgSizePct = DEFAULT_BG_SIZE;
        private static string s_baseSettingsDir; // .../Bradelin++ Saved settings/Utilities++ Saved settings
        private static string s_perSaveDir;      // .../Bradelin++ Saved settings/Utilities++ Saved settings/<GameName>

        public static bool Enabled { get { return s_enabled; } }
        public static int  BgAlphaPct { get { return s_bgAlphaPct; } }
        public static int  TextSizePct { get { return s_textSizePct; } }
        public static int  BgSizePct { get { return s_bgSizePct; } }
        public static void Initialize(string gameName) {
            // Reset on every save open.
            s_enabled = false;
            s_bgAlphaPct = DEFAULT_BG_ALPHA;
            s_textSizePct = DEFAULT_TEXT_SIZE;
            s_bgSizePct = DEFAULT_BG_SIZE;
            s_baseSettingsDir = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Captain of Industry", "Bradelin++ Saved settings", "Utilities++ Saved settings");
            s_perSaveDir = System.IO.Path.Combine(s_baseSettingsDir, SanitizeFolderName(gameName));
            // Migration has to come before loading, so a save with no per-save file picks up the
            // copied global settings.
            MigrateGlobalToPerSave();
            LoadFromDisk();
            // Settings have landed (enabled + knobs) — let the overlay render.
            EfficiencyLabels.OnSettingsLoaded();
        }

        private static string SanitizeFolderName(string name) {
            if (string.IsNullOrEmpty(name)) return "default";
            // Replacing invalid file-name characters lets any game name become a folder. A name
            // that is empty or null maps to "default".
            foreach (char c in System.IO.Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name.Trim();
        }

        // Copies the old global settings file into the per-save folder once, if the
        // per-save file doesn't exist yet.
        private static void MigrateGlobalToPerSave() {
            try {
                if (string.IsNullOrEmpty(s_baseSettingsDir) || string.IsNullOrEmpty(s_perSaveDir)) return;
                string oldF = System.IO.Path.Combine(s_baseSettingsDir, "efficiency_overlay.txt");
                string newF = System.IO.Path.Combine(s_perSaveDir,       "efficiency_overlay.txt");
                if (System.IO.File.Exists(oldF) && !System.IO.File.Exists(newF)) {
                    System.IO.Directory.CreateDirectory(s_perSaveDir);
                    System.IO.File.Copy(oldF, newF);
                }
            } catch {}
        }

        public static void SetEnabled(bool value) {
            // Repeated calls with the same value do no disk write and do not show or hide every
            // label again.
            if (s_enabled == value) return;
            s_enabled = value;
            SaveToDisk();
            // Turning the overlay on shows every machine's label; turning it off hides them all.
            if (s_enabled) EfficiencyLabels.ShowAll();
            else EfficiencyLabels.HideAll();
        }

        public static void SetBgAlpha(int pct) {
            // Opacity ranges from 0 to 100, while the two size settings accept 50 to 300. The same
            // limits are applied on load, so a hand-edited file cannot go past them.
            int v = Mathf.Clamp(pct, 0, 100);
            if (s_bgAlphaPct == v) return;
            s_bgAlphaPct = v;
            SaveToDisk();
            EfficiencyLabels.ApplyBgAlpha(v);
        }

        public static void SetTextSize(int pct) {
            int v = Mathf.Clamp(pct, 50, 300);
            if (s_textSizePct == v) return;
            s_textSizePct = v;
            SaveToDisk();
            EfficiencyLabels.ApplyTextScale(v);
        }

        public static void SetBgSize(int pct) {
            int v = Mathf.Clamp(pct, 50, 300);
            if (s_bgSizePct == v) return;
            s_bgSizePct = v;
            SaveToDisk();
            EfficiencyLabels.ApplyBgScale(v);
        }

        private static string FilePath { get { return System.IO.Path.Combine(s_perSaveDir, "efficiency_overlay.txt"); } }

        // Line 1: enabled (1/0). Line 2: backing-board alpha %. Line 3: text size %.
        // Line 4: tile size %. Lines 2-4 are optional and keep their defaults when missing.
        private static void LoadFromDisk() {
            try {
                if (string.IsNullOrEmpty(s_perSaveDir)) return;
                if (!System.IO.File.Exists(FilePath)) return;
                string[] lines = System.IO.File.ReadAllLines(FilePath);
                // Any first line other than "1", including one that cannot be read, loads as
                // disabled.
                if (lines.Length >= 1) s_enabled = lines[0].Trim() == "1";
                // A line that does not parse as a number keeps the default that Initialize set.
                if (lines.Length >= 2 && int.TryParse(lines[1].Trim(), out int a)) s_bgAlphaPct = Mathf.Clamp(a, 0, 100);
                if (lines.Length >= 3 && int.TryParse(lines[2].Trim(), out int t)) s_textSizePct = Mathf.Clamp(t, 50, 300);
                if (lines.Length >= 4 && int.TryParse(lines[3].Trim(), out int b)) s_bgSizePct = Mathf.Clamp(b, 50, 300);
            } catch {}
        }

        private static void SaveToDisk() {
            try {
                if (string.IsNullOrEmpty(s_perSaveDir)) return;
                System.IO.Directory.CreateDirectory(s_perSaveDir);
                // Values are written in the order LoadFromDisk expects. All four are always
                // written, even when only one changed.
                System.IO.File.WriteAllText(FilePath, (s_enabled ? "1" : "0") + "\n" + s_bgAlphaPct + "\n" + s_textSizePct + "\n" + s_bgSizePct);
            } catch {}
        }
    }

    /// <summary>
    /// Hooks EntityMb.Initialize to register a machine with EfficiencyLabels when
    /// its entity MB is initialized.
    /// </summary>
    public static class EntityMbEfficiencyPatch {
        public static void ApplyPatches(HarmonyLib.Harmony harmony) {
            try {
                var m = typeof(Mafi.Unity.Entities.EntityMb).GetMethod(
                    "Initialize",
                    System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.Instance
                    | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
                // If Initialize cannot be found, the patch is skipped quietly and no labels are
                // registered.
                if (m != null) {
                    harmony.Patch(m, postfix: new HarmonyLib.HarmonyMethod(typeof(EntityMbEfficiencyPatch).GetMethod(nameof(MachineInitPostfix))));
                }
            } catch { }
        }

        // Postfix runs after EntityMb has set its Entity.
        public static void MachineInitPostfix(Mafi.Unity.Entities.EntityMb __instance) {
            try {
                if (__instance == null || __instance.Entity == null) return;
                // Only machines (not pipes, storage crates, etc.).
                if (!(__instance.Entity is Machine m)) return;
                EfficiencyLabels.RegisterMachine(m.Id.Value, __instance.gameObject, m);
            } catch {}
        }
    }

    /// <summary>
    /// Suppresses the "Clearing esc handlers out of order" error message logged
    /// through Mafi.Log.Error.
    /// </summary>
    internal static class EscapeHandlerGuard {
        public static void Apply(HarmonyLib.Harmony harmony) {
            try {
                var m = typeof(Mafi.Log).GetMethod(
                    "Error", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static,
                    null, new Type[] { typeof(string) }, null);
                if (m != null) {
                    harmony.Patch(m, prefix: new HarmonyLib.HarmonyMethod(typeof(EscapeHandlerGuard), nameof(ErrorPrefix)));
                }
            } catch { }
        }

        private static bool ErrorPrefix(string message) {
            // Returning false skips the original Log.Error, so only messages containing the exact
            // phrase, matched case-sensitively, are dropped. A null message is always let through.
            return message == null || message.IndexOf("Clearing esc handlers out of order", StringComparison.Ordinal) < 0;
        }
    }
}
