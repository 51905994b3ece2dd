// Stand-in for the game's Mafi.Unity assembly (UiToolkit): a plain replacement so the mod runs outside the game.
using System.Collections.Generic;
using Mafi.Localization;
using UnityEngine.UIElements;

namespace Mafi.Unity.UiToolkit.Component
{
    /// <summary>
    /// A UI component: wraps one VisualElement (<see cref="RootElement"/>, whose userData is the
    /// component) and keeps the components added to it.
    /// </summary>
    public class UiComponent
    {
        private readonly List<UiComponent> m_children = new List<UiComponent>();

        public UiComponent() : this(new VisualElement())
        {
        }

        protected UiComponent(VisualElement rootElement)
        {
            RootElement = rootElement;
            RootElement.userData = this;
        }

        public VisualElement RootElement { get; }

        public UiComponent Parent { get; private set; }

        /// <summary>The components added to this one, in order.</summary>
        public IReadOnlyList<UiComponent> AllChildren => m_children;

        public void Add(UiComponent child)
        {
            child.Parent?.Remove(child);
            m_children.Add(child);
            child.Parent = this;
            RootElement.Add(child.RootElement);
        }

        public void Remove(UiComponent child)
        {
            if (!m_children.Remove(child))
            {
                return;
            }
            child.Parent = null;
            child.RootElement.RemoveFromHierarchy();
        }
    }

    /// <summary>A component that shows a text.</summary>
    public interface IComponentWithText
    {
        void SetValue(LocStrFormatted text);
    }
}
