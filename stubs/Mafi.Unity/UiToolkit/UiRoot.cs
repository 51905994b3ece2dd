// Stand-in for the game's Mafi.Unity assembly (UiToolkit): a plain replacement so the mod runs outside the game.
using System;
using Mafi.Unity.UiToolkit.Component;
using UnityEngine.UIElements;

namespace Mafi.Unity.UiToolkit
{
    /// <summary>The layers of the game UI, bottom to top.</summary>
    public enum UiLayer
    {
        Windows,
        TOOLBAR,
        Popups,
    }

    /// <summary>
    /// The root of the game UI, under the screen panel: one element per <see cref="UiLayer"/>.
    /// A new root (a loaded save) replaces the previous one on the screen.
    /// </summary>
    public class UiRoot
    {
        private readonly VisualElement[] m_layers;

        public UiRoot()
        {
            RootElement = new VisualElement { name = "UiRoot", userData = this };
            RootElement.worldBound = Panel.Screen.visualTree.worldBound;
            var layers = (UiLayer[])Enum.GetValues(typeof(UiLayer));
            m_layers = new VisualElement[layers.Length];
            foreach (UiLayer layer in layers)
            {
                var element = new VisualElement { name = layer.ToString() };
                element.worldBound = RootElement.worldBound;
                m_layers[(int)layer] = element;
                RootElement.Add(element);
            }
            Current?.RootElement.RemoveFromHierarchy();
            Panel.Screen.visualTree.Add(RootElement);
            Current = this;
        }

        /// <summary>The root made last.</summary>
        public static UiRoot Current { get; private set; }

        public VisualElement RootElement { get; }

        /// <summary>Shows the component on top of the given layer.</summary>
        public void AddComponent(UiComponent c, UiLayer layer)
        {
            c.Parent?.Remove(c);
            c.RootElement.RemoveFromHierarchy();
            m_layers[(int)layer].Add(c.RootElement);
        }

        public void RemoveComponent(UiComponent c)
        {
            if (FindRoot(c.RootElement) == this)
            {
                c.RootElement.RemoveFromHierarchy();
            }
        }

        /// <summary>The root that the element is shown under, or null.</summary>
        internal static UiRoot FindRoot(VisualElement element)
        {
            for (VisualElement e = element; e != null; e = e.parent)
            {
                if (e.userData is UiRoot root)
                {
                    return root;
                }
            }
            return null;
        }
    }
}
