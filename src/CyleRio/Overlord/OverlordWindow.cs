/*
 * The single hub window, built per HUD by OverlordHub. Its tab buttons are rebuilt lazily whenever
 * the hub's TabsVersion has moved on. Each tab's content is built by its factory on first show and
 * then cached per Tab object, so switching tabs only hides and shows components. The profile
 * buttons and the window size follow whichever tab is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mafi.Localization;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;
using UtilitiesPP;

namespace CyleRio.Overlord {
    /// <summary>
    /// The hub window: a row of tab buttons (one per registered mod, by order), the active mod's
    /// content, and the profile buttons that run the active mod's profile provider.
    /// </summary>
    public class OverlordWindow : Window {
        private const int DefaultWidth = 1030;
        private const int DefaultHeight = 1000;

        private readonly Row _tabRow;
        private readonly Column _content;
        private readonly ButtonText _saveProfile;
        private readonly ButtonText _loadProfile;
        private readonly List<ButtonText> _tabButtons = new List<ButtonText>();
        /// <summary>
        /// Keyed by Tab object, so a tab re-registered under the same id gets fresh content from
        /// its new factory.
        /// </summary>
        private readonly Dictionary<OverlordHub.Tab, UiComponent> _contents
            = new Dictionary<OverlordHub.Tab, UiComponent>();
        /// <summary>
        /// -1 never equals TabsVersion, which starts at 0 and only grows, so the first ShowTab
        /// always builds the buttons.
        /// </summary>
        private int _builtVersion = -1;

        /// <summary>
        /// Null when no tab is shown.
        /// </summary>
        public string ActiveModId { get; private set; }

        /// <summary>The active tab's forced width, else 1030.</summary>
        public int BaseWidth {
            get {
                var tab = OverlordHub.FindTab(ActiveModId);
                return tab != null && tab.ForcedWidth > 0 ? tab.ForcedWidth : DefaultWidth;
            }
        }

        /// <summary>The active tab's forced height, else 1000.</summary>
        public int BaseHeight {
            get {
                var tab = OverlordHub.FindTab(ActiveModId);
                return tab != null && tab.ForcedHeight > 0 ? tab.ForcedHeight : DefaultHeight;
            }
        }

        public OverlordWindow() : base(OverlordHub.Tr("Bradelin++ Overlord").AsLoc()) {
            _tabRow = new Row();
            _content = new Column();
            var footer = new Row();
            _saveProfile = new ButtonText(Button.General, OverlordHub.Tr("Save profile").AsLoc(),
                    () => RunProfile(true));
            _loadProfile = new ButtonText(Button.General, OverlordHub.Tr("Load profile").AsLoc(),
                    () => RunProfile(false));
            footer.Add(_saveProfile);
            footer.Add(_loadProfile);
            Body.Add(_tabRow);
            Body.Add(_content);
            Body.Add(footer);

            WindowHelper.MakeDraggable(this);
            OverlordResize.AttachGrip(this, this);
            // No tab is active yet, so this uses the default size.
            ApplySize();
        }

        public void ApplySize() {
            // Example: a tab forcing width 800 with ExtraWidth 50 gives 850; a tab with no forced
            // width gives 1080.
            SetSize(BaseWidth + OverlordResize.ExtraWidth, BaseHeight + OverlordResize.ExtraHeight);
        }

        /// <summary>
        /// Makes modId the active tab: shows its content (built on first use), sizes the window,
        /// updates the grip and runs the tab's onShown.
        /// </summary>
        internal void ShowTab(string modId) {
            // Runs first so that stale content is removed and new tabs have buttons before the
            // requested tab is looked up.
            RebuildTabs();
            var tab = OverlordHub.FindTab(modId);
            ActiveModId = tab != null ? tab.ModId : null;
            // Built content stays in the column; only the active tab's content is shown.
            foreach (var content in _contents.Values) {
                content.Hide();
            }
            if (tab != null) {
                UiComponent content;
                if (!_contents.TryGetValue(tab, out content)) {
                    // Runs once per Tab object, so later visits reuse the component along with its
                    // state.
                    content = tab.Factory();
                    _contents[tab] = content;
                    _content.Add(content);
                }
                content.Show();
            }
            Action save;
            Action load;
            // Each button is enabled only when the active mod registered that particular action.
            bool hasProfile = OverlordHub.TryGetProfile(ActiveModId, out save, out load);
            _saveProfile.RootElement.SetEnabled(hasProfile && save != null);
            _loadProfile.RootElement.SetEnabled(hasProfile && load != null);

            // Must come after ActiveModId is set, since both sizes read the active tab.
            ApplySize();
            OverlordResize.UpdateGripVisibility(ActiveModId);
            // Recorded so a later open with no id returns to this tab.
            OverlordHub.NoteShown(ActiveModId);
            if (tab != null && tab.OnShown != null) {
                // Called after the content is visible and the window is sized.
                tab.OnShown();
            }
        }

        /// <summary>
        /// Rebuilds the tab buttons when tabs were registered since the last build, and drops the
        /// content of tabs that were replaced.
        /// </summary>
        private void RebuildTabs() {
            if (_builtVersion == OverlordHub.TabsVersion) {
                return;
            }
            _builtVersion = OverlordHub.TabsVersion;
            foreach (var button in _tabButtons) {
                _tabRow.Remove(button);
            }
            _tabButtons.Clear();
            var tabs = OverlordHub.Tabs;
            // Copied to a list because entries are removed during the loop.
            foreach (var stale in new List<OverlordHub.Tab>(_contents.Keys)) {
                if (!tabs.Contains(stale)) {
                    _content.Remove(_contents[stale]);
                    _contents.Remove(stale);
                }
            }
            foreach (var tab in tabs) {
                // Captured per iteration so each button opens its own tab; clicking the active tab
                // does nothing.
                string id = tab.ModId;
                var button = new ButtonText(Button.General, OverlordHub.Tr(id).AsLoc(), () => {
                    if (ActiveModId != id) {
                        ShowTab(id);
                    }
                });
                _tabButtons.Add(button);
                _tabRow.Add(button);
            }
        }

        private void RunProfile(bool save) {
            Action saveAction;
            Action loadAction;
            // Does nothing when no tab is active or the active mod has no profile provider.
            if (!OverlordHub.TryGetProfile(ActiveModId, out saveAction, out loadAction)) {
                return;
            }
            var action = save ? saveAction : loadAction;
            if (action != null) {
                action();
            }
        }
    }
}
