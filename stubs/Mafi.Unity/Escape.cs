// Stand-in for the game's Mafi.Unity assembly (Esc handling): a plain replacement so the mod runs outside the game.
using System.Collections.Generic;

namespace Mafi.Unity
{
    /// <summary>Something that wants the Esc key; returns true when it used the press.</summary>
    public interface IRootEscapeHandler
    {
        bool OnEscape();
    }

    public interface IRootEscapeManager
    {
        void AddRootEscapeHandler(IRootEscapeHandler h);

        void ClearRootEscapeHandler(IRootEscapeHandler h);
    }

    /// <summary>A stack of Esc handlers: the last added one gets Esc first.</summary>
    public class RootEscapeManager : IRootEscapeManager
    {
        private readonly List<IRootEscapeHandler> m_handlers = new List<IRootEscapeHandler>();

        public IReadOnlyList<IRootEscapeHandler> Handlers => m_handlers;

        public void AddRootEscapeHandler(IRootEscapeHandler h)
        {
            m_handlers.Add(h);
        }

        /// <summary>Removes the handler; one that is not on top is removed with an error logged.</summary>
        public void ClearRootEscapeHandler(IRootEscapeHandler h)
        {
            int index = m_handlers.LastIndexOf(h);
            if (index < 0)
            {
                return;
            }
            if (index != m_handlers.Count - 1)
            {
                Log.Error("Clearing esc handlers out of order");
            }
            m_handlers.RemoveAt(index);
        }

        /// <summary>Offers Esc to the top handler first, then down the stack; true when one used it.</summary>
        public bool HandleEscape()
        {
            var snapshot = m_handlers.ToArray();
            for (int i = snapshot.Length - 1; i >= 0; i--)
            {
                if (snapshot[i].OnEscape())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
