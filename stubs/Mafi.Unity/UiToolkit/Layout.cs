// Stand-in for the game's Mafi.Unity assembly (UiToolkit): a plain replacement so the mod runs outside the game.
using Mafi.Localization;
using Mafi.Unity.UiToolkit.Component;
using UnityEngine.UIElements;

namespace Mafi.Unity.UiToolkit.Library
{
    /// <summary>Lays its children out top to bottom.</summary>
    public class Column : UiComponent
    {
        public Column(Px? gap = null) : this(null, null, gap)
        {
        }

        /// <summary>With padding on the left and right (<paramref name="paddingX"/>) and top and bottom (<paramref name="paddingY"/>).</summary>
        public Column(Px? paddingX, Px? paddingY, Px? gap)
        {
            RootElement.style.flexDirection = new StyleEnum<FlexDirection>(FlexDirection.Column);
            if (paddingX.HasValue)
            {
                RootElement.style.paddingLeft = UiStyles.ToLength(paddingX.Value);
                RootElement.style.paddingRight = UiStyles.ToLength(paddingX.Value);
            }
            if (paddingY.HasValue)
            {
                RootElement.style.paddingTop = UiStyles.ToLength(paddingY.Value);
                RootElement.style.paddingBottom = UiStyles.ToLength(paddingY.Value);
            }
        }
    }

    /// <summary>Lays its children out left to right.</summary>
    public class Row : UiComponent
    {
        public Row(Px? gap = null)
        {
            RootElement.style.flexDirection = new StyleEnum<FlexDirection>(FlexDirection.Row);
        }
    }

    /// <summary>A text: the root element is a UIElements Label.</summary>
    public class Label : UiComponent, IComponentWithText
    {
        public Label(LocStrFormatted text) : base(new UnityEngine.UIElements.Label())
        {
            TextElement.text = text.Value;
        }

        private UnityEngine.UIElements.Label TextElement => (UnityEngine.UIElements.Label)RootElement;

        public Label Value(LocStrFormatted text)
        {
            TextElement.text = text.Value;
            return this;
        }

        public void SetValue(LocStrFormatted text)
        {
            Value(text);
        }
    }

    /// <summary>A text input: holds a UIElements TextField.</summary>
    public class TextField : UiComponent
    {
        public TextField()
        {
            RootElement.Add(new UnityEngine.UIElements.TextField());
        }
    }
}
