// Stand-in for the game's Mafi.Unity assembly (UiToolkit): a plain replacement so the mod runs outside the game.
using System;
using Mafi.Localization;
using Mafi.Unity.UiToolkit.Component;
using UnityEngine.UIElements;

namespace Mafi.Unity.UiToolkit.Library
{
    /// <summary>The look of a button.</summary>
    public sealed class ButtonStyle
    {
        public ButtonStyle(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }

    /// <summary>
    /// A clickable box: a ClickEvent on its root element or anything inside it runs the action,
    /// while the button is enabled.
    /// </summary>
    public class Button : UiComponent
    {
        public static readonly ButtonStyle General = new ButtonStyle("General");
        public static readonly ButtonStyle Primary = new ButtonStyle("Primary");
        public static readonly ButtonStyle Area = new ButtonStyle("Area");
        public static readonly ButtonStyle None = new ButtonStyle("None");

        private readonly Action m_onClick;

        public Button(ButtonStyle style, Action onClick)
        {
            Style = style;
            m_onClick = onClick;
            RootElement.RegisterCallback<ClickEvent>(OnClick);
        }

        public ButtonStyle Style { get; }

        private void OnClick(ClickEvent evt)
        {
            if (RootElement.enabledInHierarchy)
            {
                m_onClick?.Invoke();
            }
        }
    }

    /// <summary>A button with a text, held by a UIElements Label inside it.</summary>
    public class ButtonText : Button
    {
        private readonly UnityEngine.UIElements.Label m_text = new UnityEngine.UIElements.Label();

        public ButtonText(ButtonStyle style, LocStrFormatted text, Action onClick) : base(style, onClick)
        {
            m_text.text = text.Value;
            RootElement.Add(m_text);
        }
    }

    /// <summary>A button that shows an icon from a game asset.</summary>
    public class ButtonIcon : Button
    {
        public ButtonIcon(ButtonStyle style, string iconAssetPath, Action onClick) : base(style, onClick)
        {
            IconAssetPath = iconAssetPath;
        }

        public string IconAssetPath { get; }
    }

    /// <summary>A button whose content is laid out top to bottom.</summary>
    public class ButtonColumn : Button
    {
        public ButtonColumn(ButtonStyle style, Action onClick) : base(style, onClick)
        {
            RootElement.style.flexDirection = new StyleEnum<FlexDirection>(FlexDirection.Column);
        }

        /// <summary>Lets <paramref name="styles"/> style the button through <see cref="StyleGroup"/>.</summary>
        public ButtonColumn Add(Action<ButtonColumn> styles)
        {
            styles(this);
            return this;
        }

        /// <summary>The component that carries the button's styles.</summary>
        public ButtonColumn StyleGroup()
        {
            return this;
        }
    }

    /// <summary>A row of content inside a button (<see cref="Btn"/>), e.g. the anchor of a picker.</summary>
    public class DisplayRowWithButton : UiComponent
    {
        public DisplayRowWithButton(ButtonStyle style)
        {
            Btn = new Button(style, null);
            Row = new Row().AlignItemsCenter();
            Btn.Add(Row);
            Add(Btn);
        }

        public Button Btn { get; }

        public Row Row { get; }
    }
}
