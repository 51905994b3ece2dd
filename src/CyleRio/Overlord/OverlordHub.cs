/*
 * Keeps one shared window and toolbar button that several mods feed with tabs and optional profile
 * save/load actions. EnsureButtonDeferred must run first: it records the HUD, UI root and escape
 * manager, and its coroutine adds a button that toggles the hub. Open and Toggle then get a window
 * through GetWindow, which builds one only for that recorded HUD. They open the window, register
 * the Esc handler and show a tab. Closing the window clears the Esc registration, and a switch to
 * another HUD drops the old window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mafi.Localization;
using Mafi.Unity;
using Mafi.Unity.Ui.Hud;
using Mafi.Unity.UiToolkit;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;

namespace CyleRio.Overlord {
    /// <summary>
    /// The Overlord hub: one window with a tab per registered mod, opened from one toolbar button.
    /// </summary>
    public static class OverlordHub {
        private const string KeybindOwnerKey = "CyleRio_Overlord_KeybindOwner";
        private const string HubName = "Overlord";

        /// <summary>One registered mod tab.</summary>
        internal sealed class Tab {
            /// <summary>
            /// Unique within s_tabs, because RegisterTab removes any earlier entry with the same
            /// id.
            /// </summary>
            public string ModId;
            public int Order;
            public Func<UiComponent> Factory;
            /// <summary>
            /// Zero or less makes the window use its default width; ForcedHeight works the same way
            /// for the height.
            /// </summary>
            public int ForcedWidth;
            public int ForcedHeight;
            /// <summary>
            /// May be null; the window checks before calling it.
            /// </summary>
            public Action OnShown;
        }

        /// <summary>
        /// Kept sorted by Order at insertion time, so readers never need to sort it.
        /// </summary>
        private static readonly List<Tab> s_tabs = new List<Tab>();
        /// <summary>
        /// One pair per mod id; a later registration replaces the earlier pair, and either action
        /// may be null.
        /// </summary>
        private static readonly Dictionary<string, (Action Save, Action Load)> s_profiles
            = new Dictionary<string, (Action Save, Action Load)>();
        private static readonly EscHandler s_escHandler = new EscHandler();

        /// <summary>
        /// Set by EnsureButtonDeferred; GetWindow builds a window only for this HUD.
        /// </summary>
        private static HudController s_hud;
        private static UiRoot s_uiRoot;
        private static IRootEscapeManager s_escapeManager;
        /// <summary>
        /// The HUD that already has the toolbar button, so repeated calls for that HUD add it only
        /// once.
        /// </summary>
        private static HudController s_buttonHud;

        private static OverlordWindow s_window;
        private static HudController s_windowHud;
        /// <summary>
        /// Non-null exactly while s_escHandler is registered, and holds the manager it went to, so
        /// ClearEsc unregisters from that one even if s_escapeManager changes later.
        /// </summary>
        private static IRootEscapeManager s_escRegisteredWith;
        /// <summary>
        /// Open falls back to this tab when asked for no tab or an unknown one.
        /// </summary>
        private static string s_lastModId;

        /// <summary>Bumped on every RegisterTab so an open window can rebuild its tab row.</summary>
        internal static int TabsVersion { get; private set; }

        /// <summary>Registered tabs, ordered by their order (ties keep registration order).</summary>
        internal static IReadOnlyList<Tab> Tabs { get { return s_tabs; } }

        /// <summary>
        /// Returns text unchanged; every caption in the hub goes through it.
        /// </summary>
        public static string Tr(string text) {
            return text;
        }

        /// <summary>
        /// The first mod id to claim owns the hub's keybind. The claim lives in AppDomain data, so
        /// every assembly using the same key sees the same owner.
        /// </summary>
        public static bool ClaimKeybindOwner(string modId) {
            // Example: mod A claims first and gets true; B then gets false, and A claiming again
            // still gets true.
            var owner = AppDomain.CurrentDomain.GetData(KeybindOwnerKey) as string;
            if (owner == null) {
                owner = modId;
                AppDomain.CurrentDomain.SetData(KeybindOwnerKey, owner);
            }
            return owner == modId;
        }

        public static void RegisterTab(string modId, int order, Func<UiComponent> factory,
                HudController hud, int forcedWidth = 0, int forcedHeight = 0, Action onShown = null) {
            // Null arguments are ignored and nothing is registered.
            if (modId == null || factory == null) {
                return;
            }
            // The replacement is a new Tab object, so an open window drops the old tab's content
            // on its next rebuild.
            s_tabs.RemoveAll(t => t.ModId == modId);
            var tab = new Tab {
                ModId = modId,
                Order = order,
                Factory = factory,
                ForcedWidth = forcedWidth,
                ForcedHeight = forcedHeight,
                OnShown = onShown,
            };
            // Inserts before the first tab with a strictly greater order. With orders 10, 20, 20,
            // a new 20 finds no greater order and is appended, while a new 15 goes at index 1.
            int index = s_tabs.FindIndex(t => t.Order > order);
            s_tabs.Insert(index < 0 ? s_tabs.Count : index, tab);
            // The window compares this with the version it last built to decide whether to rebuild
            // its buttons.
            TabsVersion++;
        }

        public static void RegisterProfileProvider(string modId, Action save, Action load) {
            if (modId == null) {
                return;
            }
            s_profiles[modId] = (save, load);
        }

        internal static Tab FindTab(string modId) {
            return modId == null ? null : s_tabs.Find(t => t.ModId == modId);
        }

        /// <summary>
        /// Both outs are null when this returns false; when it returns true either may still be
        /// null.
        /// </summary>
        internal static bool TryGetProfile(string modId, out Action save, out Action load) {
            save = null;
            load = null;
            (Action Save, Action Load) entry;
            if (modId == null || !s_profiles.TryGetValue(modId, out entry)) {
                return false;
            }
            save = entry.Save;
            load = entry.Load;
            return true;
        }

        /// <summary>
        /// Records the HUD, UI root and escape manager at once, then returns a coroutine that
        /// waits until the HUD is ready and adds the hub's toolbar button (once per HUD).
        /// </summary>
        public static IEnumerator EnsureButtonDeferred(HudController hud, UiRoot uiRoot,
                IRootEscapeManager escapeManager) {
            // A new HUD means the old window belongs to the previous UI, so it is closed and
            // forgotten before the references are replaced.
            if (hud != s_hud && s_window != null) {
                DropWindow();
            }
            s_hud = hud;
            s_uiRoot = uiRoot;
            s_escapeManager = escapeManager;
            // Only the lines above run at once; the waiting and the button are deferred until the
            // caller iterates the coroutine.
            return AddButtonWhenReady(hud);
        }

        private static IEnumerator AddButtonWhenReady(HudController hud) {
            // Polls once per iteration until the HUD reports ready.
            while (!hud.IsReady) {
                yield return null;
            }
            // Checked after the wait, so two coroutines for the same HUD still add one button.
            if (s_buttonHud == hud) {
                yield break;
            }
            s_buttonHud = hud;
            // A null mod id makes the button close the hub, or open it on the last shown tab.
            hud.AddToolbarButton(new ButtonText(Button.General, Tr(HubName).AsLoc(),
                    () => Toggle(null, hud)));
        }

        public static void Open(string modId, HudController hud) {
            // Null when no HUD was recorded or hud differs from the recorded one; then nothing
            // opens.
            var window = GetWindow(hud);
            if (window == null) {
                return;
            }
            // A null or unknown id falls back to the last shown tab, then the first registered
            // one. With no tabs at all modId stays null and the window opens with no content.
            if (modId == null || FindTab(modId) == null) {
                modId = FindTab(s_lastModId) != null ? s_lastModId
                        : (s_tabs.Count > 0 ? s_tabs[0].ModId : null);
            }
            // Already showing this tab, so the tab's onShown does not run again.
            if (window.IsOpen && window.ActiveModId == modId) {
                return;
            }
            // The Esc handler is registered only when the window actually opens; closing pairs
            // with ClearEsc.
            if (!window.IsOpen) {
                window.Open(s_uiRoot, UiLayer.Windows);
                RegisterEsc();
            }
            window.ShowTab(modId);
        }

        public static bool IsShowing(string modId, HudController hud) {
            return s_window != null && s_windowHud == hud && s_window.IsOpen
                && s_window.ActiveModId == modId;
        }

        /// <summary>
        /// Closes the hub when it shows modId, otherwise opens it there. A null modId opens or
        /// closes the hub on its last tab.
        /// </summary>
        public static void Toggle(string modId, HudController hud) {
            // Only a window built for this same HUD counts as open.
            bool open = s_window != null && s_windowHud == hud && s_window.IsOpen;
            // Example: the hub shows tab A. Toggle(A) or Toggle(null) closes it, while Toggle(B)
            // switches to B.
            if (open && (modId == null || s_window.ActiveModId == modId)) {
                s_window.Close();
                return;
            }
            Open(modId, hud);
        }

        public static void CloseIfOpen(HudController hud) {
            if (s_window != null && s_windowHud == hud && s_window.IsOpen) {
                s_window.Close();
            }
        }

        /// <summary>Called by the window whenever its active tab changes.</summary>
        internal static void NoteShown(string modId) {
            s_lastModId = modId;
        }

        /// <summary>
        /// Reuses the window for the same HUD, otherwise builds a fresh one, but only for the
        /// recorded HUD.
        /// </summary>
        private static OverlordWindow GetWindow(HudController hud) {
            if (s_window != null && s_windowHud == hud) {
                return s_window;
            }
            if (hud == null || hud != s_hud || s_uiRoot == null) {
                return null;
            }
            if (s_window != null) {
                DropWindow();
            }
            s_window = new OverlordWindow();
            s_windowHud = hud;
            // Set once per window, so every close, including one by Esc, clears the Esc
            // registration.
            s_window.OnClose(OnWindowClosed);
            return s_window;
        }

        private static void DropWindow() {
            var old = s_window;
            s_window = null;
            s_windowHud = null;
            if (old != null && old.IsOpen) {
                old.Close();
            }
            // Repeated for a window that was not open; a second call returns early because the
            // first call has nulled s_escRegisteredWith.
            ClearEsc();
        }

        private static void OnWindowClosed() {
            ClearEsc();
        }

        private static void RegisterEsc() {
            // Registers at most once until ClearEsc. With no escape manager recorded, Esc does not
            // close the hub.
            if (s_escRegisteredWith != null || s_escapeManager == null) {
                return;
            }
            s_escapeManager.AddRootEscapeHandler(s_escHandler);
            s_escRegisteredWith = s_escapeManager;
        }

        private static void ClearEsc() {
            var manager = s_escRegisteredWith;
            if (manager == null) {
                return;
            }
            // Nulled before the call, so even if it throws the hub counts as unregistered.
            s_escRegisteredWith = null;
            // Clear may throw when the handler is not registered; that is ignored.
            try {
                manager.ClearRootEscapeHandler(s_escHandler);
            } catch (Exception) {
            }
        }

        /// <summary>Esc closes the hub while it is open.</summary>
        private sealed class EscHandler : IRootEscapeHandler {
            /// <summary>
            /// Returns true only when it closed the window.
            /// </summary>
            public bool OnEscape() {
                if (s_window == null || !s_window.IsOpen) {
                    return false;
                }
                s_window.Close();
                return true;
            }
        }
    }
}
