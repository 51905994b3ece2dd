// Stand-in for the game's Mafi.Unity assembly (HUD): a plain replacement so the mod runs outside the game.
using System.Collections.Generic;
using Mafi.Unity.UiToolkit;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;

namespace Mafi.Unity.Ui.Hud
{
    /// <summary>
    /// The HUD: a toolbar row that holds toolbar buttons, shown on the TOOLBAR layer of the
    /// current UiRoot once the first button is added.
    /// </summary>
    public class HudController
    {
        private readonly Row m_toolbar = new Row();
        private readonly List<UiComponent> m_buttons = new List<UiComponent>();

        /// <summary>False until the game has run its first frame after the load (the game sets it).</summary>
        public bool IsReady { get; set; }

        public IReadOnlyList<UiComponent> ToolbarButtons => m_buttons;

        public void AddToolbarButton(UiComponent button)
        {
            m_buttons.Add(button);
            m_toolbar.Add(button);
            if (UiRoot.FindRoot(m_toolbar.RootElement) == null)
            {
                UiRoot.Current?.AddComponent(m_toolbar, UiLayer.TOOLBAR);
            }
        }
    }
}
