// Stand-in for the game's Mafi.Unity assembly (UiToolkit): a plain replacement so the mod runs outside the game.
using System;
using System.Collections.Generic;
using Mafi.Localization;
using Mafi.Unity.UiToolkit.Component;
using UnityEngine.UIElements;

namespace Mafi.Unity.UiToolkit.Library
{
    /// <summary>Settings of a proto picker.</summary>
    public sealed class ProtoPickerConfig
    {
        public static readonly ProtoPickerConfig Vehicles = new ProtoPickerConfig("Vehicles");

        public ProtoPickerConfig(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>One option of a proto picker: its clickable content.</summary>
    public class ProtoPickerOptionButton
    {
        public ProtoPickerOptionButton(UiComponent content, int columnSpan)
        {
            Content = content;
            ColumnSpan = columnSpan;
        }

        public UiComponent Content { get; }

        public int ColumnSpan { get; }
    }

    /// <summary>
    /// A popup window that opens when its anchor button is clicked: it lists the options that the
    /// provider returns (built by the option factory) and, when one is clicked, calls onPicked
    /// with it and closes. It opens on the UiRoot the anchor is shown under (else UiRoot.Current).
    /// </summary>
    public class ProtoPickerPopup<T> : Window
    {
        private readonly Func<IEnumerable<T>> m_optionsProvider;
        private readonly Func<T, ProtoPickerOptionButton> m_optionFactory;
        private readonly Action<T> m_onPicked;
        private readonly Button m_anchor;
        private readonly List<UiComponent> m_options = new List<UiComponent>();

        public ProtoPickerPopup(Func<IEnumerable<T>> optionsProvider, Func<T, ProtoPickerOptionButton> optionFactory,
            Action<T> onPicked, Button anchor, LocStrFormatted title, ProtoPickerConfig config) : base(title)
        {
            m_optionsProvider = optionsProvider;
            m_optionFactory = optionFactory;
            m_onPicked = onPicked;
            m_anchor = anchor;
            Config = config;
            anchor.RootElement.RegisterCallback<ClickEvent>(_ => OpenAtAnchor());
        }

        public ProtoPickerConfig Config { get; }

        private void OpenAtAnchor()
        {
            if (!m_anchor.RootElement.enabledInHierarchy)
            {
                return;
            }
            UiRoot root = UiRoot.FindRoot(m_anchor.RootElement) ?? UiRoot.Current;
            if (root == null)
            {
                return;
            }
            foreach (UiComponent option in m_options)
            {
                Body.Remove(option);
            }
            m_options.Clear();
            foreach (T proto in m_optionsProvider())
            {
                T picked = proto;
                UiComponent content = m_optionFactory(proto).Content;
                content.RootElement.RegisterCallback<ClickEvent>(_ => Pick(picked));
                m_options.Add(content);
                Body.Add(content);
            }
            Open(root, UiLayer.Popups);
        }

        private void Pick(T proto)
        {
            m_onPicked(proto);
            Close();
        }
    }
}
