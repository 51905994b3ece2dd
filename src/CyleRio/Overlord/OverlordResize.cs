/*
 * Lets the user enlarge a window by dragging a dotted grip in its bottom-right corner, keeping the
 * extra width and height in a two-int array stored in AppDomain data so all code reading the same
 * key sees one value. AttachGrip builds the grip on a frame and wires its pointer callbacks. A
 * press starts a captured drag, each move feeds the offset from the press point into Apply, and
 * release applies the final point, saves, resizes the window and notifies handlers. Apply clamps
 * the extras against the panel size and the window's base size, re-lays out the window and calls
 * registered resize handlers. While a drag is active, a Harmony prefix skips the orbital camera's
 * keyboard and edge pan method.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using HarmonyLib;
using Mafi.Localization;
using Mafi.Unity.UiToolkit.Component;
using UnityEngine;
using UnityEngine.UIElements;

namespace CyleRio.Overlord {
    public static class OverlordResize {
        /// <summary>
        /// AppDomain data key for the shared int[2] holding extra width (index 0) and extra height
        /// (index 1) in pixels, added on top of the window's base size.
        /// </summary>
        private const string SizeKey = "CyleRio_Overlord_ExtraSize";
        /// <summary>
        /// AppDomain data key for a Dictionary from mod id to resize callback, kept per process so
        /// every reader of this key shares one registry.
        /// </summary>
        private const string HandlerKey = "CyleRio_Overlord_ResizeHandlers";
        /// <summary>
        /// Harmony owner id; EnsureCameraPatch looks for an existing prefix with this owner so the
        /// camera method is not patched twice.
        /// </summary>
        private const string CameraPatchId = "com.cylerio.overlordresizecamera";
        /// <summary>
        /// Side of the square grip in pixels; dots at offsets 3, 9 and 15 with 3-pixel boxes end at
        /// pixel 18, inside this 22-pixel box.
        /// </summary>
        private const int GripBox = 22;
        private const int DotBox = 3;
        private const float DotAlphaIdle = 0.5f;
        private const float DotAlphaHover = 1f;

        private static UiComponent s_grip;
        private static OverlordWindow s_window;

        /// <summary>
        /// Id of the pointer that owns the running drag, or -1 when there is none; Apply,
        /// EdgePanPrefix and IsDragging all branch on its sign.
        /// </summary>
        private static int s_pointerId = -1;
        /// <summary>
        /// Frame of the last Apply during a drag, limiting resizes to one per frame; OnPointerUp
        /// resets it to -1 so the release is applied.
        /// </summary>
        private static int s_lastApplyFrame = -1;
        /// <summary>
        /// Pointer position and extra size taken at press; every move computes the new size from
        /// these rather than summing deltas, so rounding errors do not build up.
        /// </summary>
        private static Vector2 s_dragStart;
        private static int s_dragBaseWidth;
        private static int s_dragBaseHeight;
        /// <summary>
        /// Set on the first attempt whether or not the patch succeeds, so the reflection lookup
        /// runs only once.
        /// </summary>
        private static bool s_cameraPatchTried;

        /// <summary>
        /// Reads go through Current, which loads the saved file when the shared slot is still
        /// empty.
        /// </summary>
        public static int ExtraWidth { get { return Current()[0]; } }
        public static int ExtraHeight { get { return Current()[1]; } }

        public static bool SupportsResize(string modId) {
            return modId != null;
        }

        private const string DragKey = "CyleRio_Overlord_DragActive";
        /// <summary>
        /// True while this class holds a drag pointer, or while the shared AppDomain flag set by
        /// SetDragActive reports a drag; a missing or non-bool flag counts as false.
        /// </summary>
        public static bool IsDragging {
            get {
                if (s_pointerId >= 0) {
                    return true;
                }
                object v = AppDomain.CurrentDomain.GetData(DragKey);
                return v is bool active && active;
            }
        }

        private static void SetDragActive(bool active) {
            AppDomain.CurrentDomain.SetData(DragKey, active);
        }

        /// <summary>
        /// Keeps one callback per mod id, so registering the same id again replaces the earlier
        /// handler; a null id or handler is ignored.
        /// </summary>
        public static void RegisterResizeHandler(string modId, Action handler) {
            if (modId == null || handler == null) {
                return;
            }
            // The dictionary is created and published on first use, so later registrations and
            // both notify methods find the same instance.
            var all = AppDomain.CurrentDomain.GetData(HandlerKey)
                    as Dictionary<string, Action>;
            if (all == null) {
                all = new Dictionary<string, Action>();
                AppDomain.CurrentDomain.SetData(HandlerKey, all);
            }
            all[modId] = handler;
        }

        public static void AttachGrip(UiComponent frame, OverlordWindow window) {
            try {
                if (frame == null || window == null) {
                    return;
                }
                // Stored statically so the pointer handlers and Apply can read the window's active
                // mod id and base size.
                s_window = window;
                // Only one grip exists at a time; the previous one is detached so it stops
                // receiving events.
                if (s_grip != null && s_grip.RootElement != null) {
                    s_grip.RootElement.RemoveFromHierarchy();
                }

                var grip = new UiComponent();
                var root = grip.RootElement;
                root.style.position = Position.Absolute;
                root.style.right = 5f;
                root.style.bottom = 5f;
                root.style.width = GripBox;
                root.style.height = GripBox;
                // With Position picking on the root and Ignore on each dot, every press inside the
                // 22x22 box reaches the root's callbacks.
                root.pickingMode = PickingMode.Position;

                // Six dots form a staircase pointing at the bottom-right corner: one on the top
                // row, two in the middle, three at the bottom.
                AddDot(grip, 15, 2);
                AddDot(grip, 9, 8);
                AddDot(grip, 15, 8);
                AddDot(grip, 3, 14);
                AddDot(grip, 9, 14);
                AddDot(grip, 15, 14);

                grip.Tooltip(
                    OverlordHub.Tr("Drag to make this window bigger so longer text fits. Double-click to reset it to the default size.").AsLoc());

                root.RegisterCallback<PointerDownEvent>(OnPointerDown);
                root.RegisterCallback<PointerMoveEvent>(OnPointerMove);
                root.RegisterCallback<PointerUpEvent>(OnPointerUp);
                root.RegisterCallback<PointerEnterEvent>(evt
                        => { SetDotAlpha(DotAlphaHover); });
                root.RegisterCallback<PointerLeaveEvent>(evt
                        => { SetDotAlpha(DotAlphaIdle); });

                frame.Add(grip);
                s_grip = grip;

                // Clears a drag pointer and a shared drag flag that might still be set, so
                // IsDragging starts false for the new grip.
                s_pointerId = -1;
                SetDragActive(false);
                UpdateGripVisibility(window.ActiveModId);
                EnsureCameraPatch();
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Finds the orbital camera model by name and adds EdgePanPrefix to its keyboard and edge
        /// pan method; a missing type or method, or a prefix already owned by CameraPatchId, leaves
        /// it unpatched.
        /// </summary>
        private static void EnsureCameraPatch() {
            if (s_cameraPatchTried) {
                return;
            }
            s_cameraPatchTried = true;
            try {
                var orbitType = AccessTools.TypeByName("Mafi.Unity.Camera.OrbitalCameraModel");
                if (orbitType == null) {
                    return;
                }
                var target = AccessTools.Method(orbitType,
                        "processKeyboardAndEdgePan");
                if (target == null) {
                    return;
                }
                var info = Harmony.GetPatchInfo(target);
                if (info != null && info.Prefixes != null) {
                    foreach (var m in info.Prefixes) {
                        if (m.owner == CameraPatchId) {
                            return;
                        }
                    }
                }
                var prefix = typeof(OverlordResize).GetMethod("EdgePanPrefix",
                        BindingFlags.NonPublic | BindingFlags.Static);
                if (prefix == null) {
                    return;
                }
                var harmony = new Harmony(CameraPatchId);
                harmony.Patch(target, prefix: new HarmonyMethod(prefix));
            } catch (Exception) {
            }
        }

        /// <summary>
        /// With no drag, returns true so the original method runs; during a drag, skips the
        /// original and makes it return false.
        /// </summary>
        private static bool EdgePanPrefix(ref bool __result) {
            if (s_pointerId < 0) {
                return true;
            }
            __result = false;
            return false;
        }

        public static void UpdateGripVisibility(string modId) {
            if (s_grip == null) {
                return;
            }
            try {
                // The grip shows whenever a mod id is set, since SupportsResize only rejects null.
                s_grip.VisibleForRender(SupportsResize(modId));
            } catch (Exception) {
            }
        }

        private static void AddDot(UiComponent grip, int x, int y) {
            var dot = new UiComponent();
            var root = dot.RootElement;
            root.style.position = Position.Absolute;
            root.style.left = x;
            root.style.top = y;
            root.style.width = DotBox;
            root.style.height = DotBox;
            root.style.backgroundColor = new Color(1f, 1f, 1f, DotAlphaIdle);
            root.pickingMode = PickingMode.Ignore;
            grip.Add(dot);
        }

        /// <summary>
        /// Recolors every child of the grip, which holds only the dots from AddDot, to white at the
        /// given alpha.
        /// </summary>
        private static void SetDotAlpha(float alpha) {
            try {
                if (s_grip == null) {
                    return;
                }
                foreach (var child in s_grip.AllChildren) {
                    child.RootElement.style.backgroundColor
                        = new Color(1f, 1f, 1f, alpha);
                }
            } catch (Exception) {
            }
        }

        private static void OnPointerDown(PointerDownEvent evt) {
            if (evt.button != 0 || s_grip == null || s_window == null) {
                return;
            }
            if (!SupportsResize(s_window.ActiveModId)) {
                return;
            }
            // A double-click resets the extras to zero and saves at once without starting a drag;
            // s_pointerId is still -1 here, so Apply notifies every handler.
            if (evt.clickCount >= 2) {
                Apply(0, 0);
                Save();
                evt.StopPropagation();
                return;
            }
            // Capturing the pointer keeps move and up events reaching the grip after the cursor
            // leaves its small box.
            s_pointerId = evt.pointerId;
            SetDragActive(true);
            s_dragStart = evt.position;
            // The base size is read before any Apply, so moves are measured from the size at
            // press.
            s_dragBaseWidth = ExtraWidth;
            s_dragBaseHeight = ExtraHeight;
            PointerCaptureHelper.CapturePointer(s_grip.RootElement, evt.pointerId);
            evt.StopPropagation();
        }

        private static void OnPointerMove(PointerMoveEvent evt) {
            if (s_grip == null || evt.pointerId != s_pointerId) {
                return;
            }
            if (!PointerCaptureHelper.HasPointerCapture(s_grip.RootElement,
                    evt.pointerId)) {
                return;
            }
            // Example: press at (100, 200) with extras (40, 0), move to (130.6, 190); delta (30.6,
            // -10) rounds to (31, -10), Apply gets (71, -10) and clamps the height to 0.
            var delta = (Vector2)evt.position - s_dragStart;
            Apply(s_dragBaseWidth + Mathf.RoundToInt(delta.x),
                  s_dragBaseHeight + Mathf.RoundToInt(delta.y));
            evt.StopPropagation();
        }

        private static void OnPointerUp(PointerUpEvent evt) {
            if (s_grip == null || evt.pointerId != s_pointerId) {
                return;
            }
            // A release after capture was lost still ends the drag. With capture held, the
            // release point is applied once more, since Apply skips later moves in a frame.
            if (PointerCaptureHelper.HasPointerCapture(s_grip.RootElement,
                    evt.pointerId)) {
                var delta = (Vector2)evt.position - s_dragStart;
                // Clearing the frame stamp lets this Apply through even when a move already
                // resized in this frame.
                s_lastApplyFrame = -1;
                Apply(s_dragBaseWidth + Mathf.RoundToInt(delta.x),
                      s_dragBaseHeight + Mathf.RoundToInt(delta.y));
                PointerCaptureHelper.ReleasePointer(s_grip.RootElement,
                                                    evt.pointerId);
            }
            s_pointerId = -1;
            SetDragActive(false);
            // Save, ApplySize and NotifyHandlers run on each release of the drag pointer, even if
            // the size did not change, so every handler sees the final size.
            Save();
            if (s_window != null) {
                s_window.ApplySize();
            }
            NotifyHandlers();
            evt.StopPropagation();
        }

        /// <summary>
        /// Clamps the requested extras to the room the panel leaves around the base window, writes
        /// them into the shared array and re-lays out the window; unchanged values return before
        /// anyone is notified.
        /// </summary>
        private static void Apply(int extraWidth, int extraHeight) {
            // During a drag only the first call in each frame continues, which throttles layout
            // work from many move events.
            if (s_pointerId >= 0) {
                int frame = Time.frameCount;
                if (frame == s_lastApplyFrame) {
                    return;
                }
                s_lastApplyFrame = frame;
            }
            int panelWidth;
            int panelHeight;
            GetPanelSize(out panelWidth, out panelHeight);
            // Fallback base size used when no window is attached.
            int baseWidth = (s_window != null) ? s_window.BaseWidth : 1030;
            int baseHeight = (s_window != null) ? s_window.BaseHeight : 1000;
            // Room is 94% of the panel minus a margin (16 wide, 72 tall) minus the base size,
            // floored at 0. Example: 1920x1080 with base 1030x1000 gives maxX = 1805 - 16 - 1030 =
            // 759 and maxY = max(0, 1015 - 72 - 1000) = 0.
            int maxX = Math.Max(0, Mathf.RoundToInt(panelWidth * 0.94f) - 16 - baseWidth);
            int maxY = Math.Max(0, Mathf.RoundToInt(panelHeight * 0.94f)
                    - 72 - baseHeight);
            var extra = Current();
            int newX = Mathf.Clamp(extraWidth, 0, maxX);
            int newY = Mathf.Clamp(extraHeight, 0, maxY);
            if (newX == extra[0] && newY == extra[1]) {
                return;
            }
            // Writes into the shared array in place, so every reader of SizeKey sees the new
            // values without another SetData.
            extra[0] = newX;
            extra[1] = newY;
            if (s_window != null) {
                s_window.ApplySize();
            }
            // Mid-drag only the active mod's handler runs; OnPointerUp tells all the others on
            // release.
            if (s_pointerId >= 0) {
                NotifyActiveHandler();
            } else {
                NotifyHandlers();
            }
        }

        private static void NotifyActiveHandler() {
            var all = AppDomain.CurrentDomain.GetData(HandlerKey)
                    as Dictionary<string, Action>;
            if (all == null || s_window == null) {
                return;
            }
            // The handler is looked up by the window's current mod id, and its exceptions are
            // swallowed so a throwing handler does not end the drag.
            string id = s_window.ActiveModId;
            Action act;
            if (id != null && all.TryGetValue(id, out act) && act != null) {
                try {
                    act();
                } catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Starts from the screen size and switches to the panel root's bounds only when both sides
        /// exceed 100 pixels; smaller or missing bounds keep the screen size.
        /// </summary>
        private static void GetPanelSize(out int width, out int height) {
            width = Screen.width;
            height = Screen.height;
            try {
                if (s_grip == null || s_grip.RootElement == null) {
                    return;
                }
                var panel = s_grip.RootElement.panel;
                if (panel == null || panel.visualTree == null) {
                    return;
                }
                var bounds = panel.visualTree.worldBound;
                if (bounds.width > 100f
                        && bounds.height > 100f) {
                    width = Mathf.RoundToInt(bounds.width);
                    height = Mathf.RoundToInt(bounds.height);
                }
            } catch (Exception) {
            }
        }

        private static void NotifyHandlers() {
            var all = AppDomain.CurrentDomain.GetData(HandlerKey)
                    as Dictionary<string, Action>;
            if (all == null) {
                return;
            }
            // Each handler runs in its own try, so one throwing handler does not stop the rest.
            foreach (var pair in all) {
                try {
                    pair.Value();
                } catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Returns the shared array itself, not a copy, so callers write to it directly; when the
        /// slot is empty it loads the file and publishes the result.
        /// </summary>
        private static int[] Current() {
            var value = AppDomain.CurrentDomain.GetData(SizeKey) as int[];
            if (value == null) {
                value = Load();
                AppDomain.CurrentDomain.SetData(SizeKey, value);
            }
            return value;
        }

        /// <summary>
        /// The settings file sits in a fixed subfolder of the user's application data folder.
        /// </summary>
        private static string SettingsFile() {
            string folder = Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData);
            return Path.Combine(folder,
                                "Captain of Industry",
                                "Bradelin++ Saved settings",
                                "Overlord",
                                "window_size.txt");
        }

        /// <summary>
        /// Parses key=value lines, skipping lines with no key before '=', non-integer values and
        /// unknown keys, and clamps values to 0..3000, so height=5000 becomes 3000; a missing or
        /// unreadable file yields zeros.
        /// </summary>
        private static int[] Load() {
            var value = new int[2];
            try {
                string file = SettingsFile();
                if (!File.Exists(file)) {
                    return value;
                }
                foreach (var line in File.ReadAllLines(file)) {
                    int equals = line.IndexOf('=');
                    if (equals <= 0) {
                        continue;
                    }
                    string key = line.Substring(0, equals).Trim();
                    string text = line.Substring(equals + 1).Trim();
                    int parsed;
                    if (!int.TryParse(text, NumberStyles.Integer,
                            CultureInfo.InvariantCulture, out parsed)) {
                        continue;
                    }
                    parsed = Math.Max(0, Math.Min(3000, parsed));
                    if (key == "width") {
                        value[0] = parsed;
                    } else if (key == "height") {
                        value[1] = parsed;
                    }
                }
            } catch (Exception) {
            }
            return value;
        }

        /// <summary>
        /// Creates the folder if needed and overwrites the file with both lines; any failure is
        /// swallowed and the in-memory size stays as it is.
        /// </summary>
        private static void Save() {
            try {
                string file = SettingsFile();
                string folder = Path.GetDirectoryName(file);
                if (folder != null) {
                    Directory.CreateDirectory(folder);
                }
                var value = Current();
                File.WriteAllText(file,
                        "width=" + value[0].ToString(CultureInfo.InvariantCulture)
                        + Environment.NewLine
                        + "height=" + value[1].ToString(CultureInfo.InvariantCulture)
                        + Environment.NewLine);
            } catch (Exception) {
            }
        }
    }
}
