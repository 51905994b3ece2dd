// Stand-in for Unity's UnityEngine.UIElements (the engine's UI toolkit): plain replacement so the mod can run outside the game.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Execute puts a one-shot action in a shared static list, due at EngineLoop.Now plus the delay
    /// set by StartingIn. Pause drops the item from the list, and Resume puts it back with the
    /// delay counted again from now. RunDue runs and removes each item that is due, and logs any
    /// exception the item throws.
    /// </summary>
    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action timerUpdateEvent);
    }

    public interface IVisualElementScheduledItem
    {
        IVisualElementScheduledItem StartingIn(long delayMs);

        void Pause();

        void Resume();
    }

    internal sealed class ElementScheduler : IVisualElementScheduler
    {
        private readonly VisualElement m_element;

        public ElementScheduler(VisualElement element)
        {
            m_element = element;
        }

        /// <summary>Due at the next scheduler pass of EngineLoop.Step().</summary>
        public IVisualElementScheduledItem Execute(Action timerUpdateEvent)
        {
            var item = new ScheduledItem(m_element, timerUpdateEvent);
            item.Resume();
            return item;
        }
    }

    /// <summary>A one-shot action run by EngineLoop.Step() once unscaledTime reaches its due time.</summary>
    internal sealed class ScheduledItem : IVisualElementScheduledItem
    {
        private static readonly List<ScheduledItem> s_items = new List<ScheduledItem>();

        private readonly Action m_action;
        private long m_delayMs;
        private double m_due;

        public ScheduledItem(VisualElement element, Action action)
        {
            this.element = element;
            m_action = action;
        }

        public VisualElement element { get; }

        public IVisualElementScheduledItem StartingIn(long delayMs)
        {
            m_delayMs = delayMs;
            m_due = EngineLoop.Now + delayMs / 1000.0;
            return this;
        }

        public void Pause()
        {
            s_items.Remove(this);
        }

        public void Resume()
        {
            m_due = EngineLoop.Now + m_delayMs / 1000.0;
            if (!s_items.Contains(this)) {
                s_items.Add(this);
            }
        }

        internal static void RunDue(double now)
        {
            foreach (var item in s_items.ToArray()) {
                if (item.m_due > now + 1e-6 || !s_items.Remove(item)) {
                    continue;
                }
                try {
                    item.m_action?.Invoke();
                } catch (Exception e) {
                    Console.Error.WriteLine("[EngineLoop] scheduled item: " + e);
                }
            }
        }

        internal static void Clear()
        {
            s_items.Clear();
        }
    }
}
