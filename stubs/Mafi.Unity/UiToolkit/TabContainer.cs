// Stand-in for the game's Mafi.Unity assembly (UiToolkit): a plain replacement so the mod runs outside the game.
using System;
using Mafi.Localization;
using Mafi.Unity.UiToolkit.Component;

namespace Mafi.Unity.UiToolkit.Library
{
    /// <summary>
    /// Tabs: a row of tab buttons above the content of the active tab (the other contents are
    /// hidden). Clicking a tab button switches to it and calls the OnTabActivate callbacks.
    /// </summary>
    public class TabContainer : Column
    {
        private readonly Row m_tabBar = new Row();
        private readonly Column m_contentArea = new Column();
        private Tab m_active;
        private Action m_onTabActivate;

        public TabContainer()
        {
            Add(m_tabBar);
            Add(m_contentArea.Fill());
        }

        /// <summary>
        /// Adds a tab. The first tab, or one added with <paramref name="switchTo"/>, is shown.
        /// <paramref name="scroll"/>, <paramref name="locked"/> and <paramref name="wideLocked"/> only shape the
        /// game's layout (scrolling, fixed width), which the stand-in does not compute.
        /// </summary>
        public void AddTab(LocStrFormatted title, UiComponent content, bool switchTo = false, bool scroll = true,
            bool locked = false, bool wideLocked = false)
        {
            var tab = new Tab(title, content);
            m_tabBar.Add(new ButtonText(Button.General, title, () => SwitchTo(tab)));
            m_contentArea.Add(content.Hide());
            if (m_active == null)
            {
                Activate(tab);
            }
            else if (switchTo)
            {
                SwitchTo(tab);
            }
        }

        public TabContainer OnTabActivate(Action onActivate)
        {
            m_onTabActivate += onActivate;
            return this;
        }

        private void SwitchTo(Tab tab)
        {
            Activate(tab);
            m_onTabActivate?.Invoke();
        }

        private void Activate(Tab tab)
        {
            m_active?.Content.Hide();
            m_active = tab;
            tab.Content.Show();
        }

        private sealed class Tab
        {
            public Tab(LocStrFormatted title, UiComponent content)
            {
                Title = title;
                Content = content;
            }

            public LocStrFormatted Title { get; }
            public UiComponent Content { get; }
        }
    }
}
