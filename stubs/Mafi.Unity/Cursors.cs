// Stand-in for the game's Mafi.Unity assembly (mouse cursors): a plain replacement so the mod runs outside the game.
namespace Mafi.Unity.UiStatic.Cursors
{
    /// <summary>The look of a cursor.</summary>
    public sealed class CursorStyle
    {
        public CursorStyle(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }

    public static class CursorsStyles
    {
        public static readonly CursorStyle SelectArea = new CursorStyle("SelectArea");
    }

    /// <summary>Keeps the registered cursors and the one that is shown.</summary>
    public class CursorManager
    {
        public Cursoor ShownCursor { get; internal set; }

        public Cursoor RegisterCursor(CursorStyle style)
        {
            return new Cursoor(this, style);
        }
    }

    /// <summary>A registered cursor (the game spells it this way).</summary>
    public class Cursoor
    {
        private readonly CursorManager m_manager;

        internal Cursoor(CursorManager manager, CursorStyle style)
        {
            m_manager = manager;
            Style = style;
        }

        public CursorStyle Style { get; }

        public bool IsShown => m_manager.ShownCursor == this;

        public void Show()
        {
            m_manager.ShownCursor = this;
        }

        public void Hide()
        {
            if (m_manager.ShownCursor == this)
            {
                m_manager.ShownCursor = null;
            }
        }
    }
}
