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

        private readonly Row m_tabRow;
        private readonly Column m_content;
        private readonly ButtonText m_saveProfile;
        private readonly ButtonText m_loadProfile;
        private readonly List<ButtonText> m_tabButtons = new List<ButtonText>();
        private readonly Dictionary<OverlordHub.Tab, UiComponent> m_contents
            = new Dictionary<OverlordHub.Tab, UiComponent>();
        private int m_builtVersion = -1;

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
            m_tabRow = new Row();
            m_content = new Column();
            var footer = new Row();
            m_saveProfile = new ButtonText(Button.General, OverlordHub.Tr("Save profile").AsLoc(),
                    () => RunProfile(true));
            m_loadProfile = new ButtonText(Button.General, OverlordHub.Tr("Load profile").AsLoc(),
                    () => RunProfile(false));
            footer.Add(m_saveProfile);
            footer.Add(m_loadProfile);
            Body.Add(m_tabRow);
            Body.Add(m_content);
            Body.Add(footer);

            WindowHelper.MakeDraggable(this);
            OverlordResize.AttachGrip(this, this);
            ApplySize();
        }

        public void ApplySize() {
            SetSize(BaseWidth + OverlordResize.ExtraWidth, BaseHeight + OverlordResize.ExtraHeight);
        }

        /// <summary>
        /// Makes modId the active tab: shows its content (built on first use), sizes the window,
        /// updates the grip and runs the tab's onShown.
        /// </summary>
        internal void ShowTab(string modId) {
            RebuildTabs();
            var tab = OverlordHub.FindTab(modId);
            ActiveModId = tab != null ? tab.ModId : null;
            foreach (var content in m_contents.Values) {
                content.Hide();
            }
            if (tab != null) {
                UiComponent content;
                if (!m_contents.TryGetValue(tab, out content)) {
                    content = tab.Factory();
                    m_contents[tab] = content;
                    m_content.Add(content);
                }
                content.Show();
            }
            Action save;
            Action load;
            bool hasProfile = OverlordHub.TryGetProfile(ActiveModId, out save, out load);
            m_saveProfile.RootElement.SetEnabled(hasProfile && save != null);
            m_loadProfile.RootElement.SetEnabled(hasProfile && load != null);

            ApplySize();
            OverlordResize.UpdateGripVisibility(ActiveModId);
            OverlordHub.NoteShown(ActiveModId);
            if (tab != null && tab.OnShown != null) {
                tab.OnShown();
            }
        }

        /// <summary>
        /// Rebuilds the tab buttons when tabs were registered since the last build, and drops the
        /// content of tabs that were replaced.
        /// </summary>
        private void RebuildTabs() {
            if (m_builtVersion == OverlordHub.TabsVersion) {
                return;
            }
            m_builtVersion = OverlordHub.TabsVersion;
            foreach (var button in m_tabButtons) {
                m_tabRow.Remove(button);
            }
            m_tabButtons.Clear();
            var tabs = OverlordHub.Tabs;
            foreach (var stale in new List<OverlordHub.Tab>(m_contents.Keys)) {
                if (!tabs.Contains(stale)) {
                    m_content.Remove(m_contents[stale]);
                    m_contents.Remove(stale);
                }
            }
            foreach (var tab in tabs) {
                string id = tab.ModId;
                var button = new ButtonText(Button.General, OverlordHub.Tr(id).AsLoc(), () => {
                    if (ActiveModId != id) {
                        ShowTab(id);
                    }
                });
                m_tabButtons.Add(button);
                m_tabRow.Add(button);
            }
        }

        private void RunProfile(bool save) {
            Action saveAction;
            Action loadAction;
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
