// Stand-in for the game's Mafi.Unity assembly (UiToolkit): a plain replacement so the mod runs outside the game.
using Mafi.Localization;
using UnityEngine;
using UnityEngine.UIElements;

namespace Mafi.Unity.UiToolkit.Component
{
    /// <summary>Fluent layout and style helpers: each writes style values and returns the component.</summary>
    public static class UiComponentExtensions
    {
        public static T Hide<T>(this T c) where T : UiComponent
        {
            c.RootElement.style.display = new StyleEnum<DisplayStyle>(DisplayStyle.None);
            return c;
        }

        public static T Show<T>(this T c) where T : UiComponent
        {
            c.RootElement.style.display = new StyleEnum<DisplayStyle>(DisplayStyle.Flex);
            return c;
        }

        public static T VisibleForRender<T>(this T c, bool visible) where T : UiComponent
        {
            c.RootElement.style.visibility = new StyleEnum<Visibility>(visible ? Visibility.Visible : Visibility.Hidden);
            return c;
        }

        public static T Tooltip<T>(this T c, LocStrFormatted text) where T : UiComponent
        {
            c.RootElement.tooltip = text.Value;
            return c;
        }

        public static T AlignItemsCenter<T>(this T c) where T : UiComponent
        {
            c.RootElement.style.alignItems = new StyleEnum<Align>(Align.Center);
            return c;
        }

        public static T AlignItemsStretch<T>(this T c) where T : UiComponent
        {
            c.RootElement.style.alignItems = new StyleEnum<Align>(Align.Stretch);
            return c;
        }

        public static T AlignItemsStart<T>(this T c) where T : UiComponent
        {
            c.RootElement.style.alignItems = new StyleEnum<Align>(Align.FlexStart);
            return c;
        }

        public static T AlignItemsEnd<T>(this T c) where T : UiComponent
        {
            c.RootElement.style.alignItems = new StyleEnum<Align>(Align.FlexEnd);
            return c;
        }

        public static T JustifyItemsCenter<T>(this T c) where T : UiComponent
        {
            c.RootElement.style.justifyContent = new StyleEnum<Justify>(Justify.Center);
            return c;
        }

        /// <summary>Takes the full width of the parent and grows into free space.</summary>
        public static T Fill<T>(this T c) where T : UiComponent
        {
            c.RootElement.style.width = new StyleLength(new Length(100f, LengthUnit.Percent));
            c.RootElement.style.flexGrow = 1f;
            return c;
        }

        public static T FlexGrow<T>(this T c, float grow) where T : UiComponent
        {
            c.RootElement.style.flexGrow = grow;
            return c;
        }

        public static T Width<T>(this T c, Px width) where T : UiComponent
        {
            c.RootElement.style.width = UiStyles.ToLength(width);
            return c;
        }

        public static T Height<T>(this T c, Px height) where T : UiComponent
        {
            c.RootElement.style.height = UiStyles.ToLength(height);
            return c;
        }

        public static T Size<T>(this T c, Px size) where T : UiComponent
        {
            c.RootElement.style.width = UiStyles.ToLength(size);
            c.RootElement.style.height = UiStyles.ToLength(size);
            return c;
        }

        public static T MarginLeft<T>(this T c, Px margin) where T : UiComponent
        {
            c.RootElement.style.marginLeft = UiStyles.ToLength(margin);
            return c;
        }

        public static T MarginTop<T>(this T c, Px margin) where T : UiComponent
        {
            c.RootElement.style.marginTop = UiStyles.ToLength(margin);
            return c;
        }

        public static T Padding<T>(this T c, Px padding) where T : UiComponent
        {
            StyleLength length = UiStyles.ToLength(padding);
            c.RootElement.style.paddingTop = length;
            c.RootElement.style.paddingBottom = length;
            c.RootElement.style.paddingLeft = length;
            c.RootElement.style.paddingRight = length;
            return c;
        }

        /// <summary>Takes the component out of the layout flow, <paramref name="top"/> below its parent's top.</summary>
        public static T AbsolutePosition<T>(this T c, Px top) where T : UiComponent
        {
            c.RootElement.style.position = UnityEngine.UIElements.Position.Absolute;
            c.RootElement.style.top = UiStyles.ToLength(top);
            return c;
        }

        /// <summary>Text colour.</summary>
        public static T Color<T>(this T c, ColorRgba color) where T : UiComponent
        {
            c.RootElement.style.color = new StyleColor(color.ToColor());
            return c;
        }

        public static T Background<T>(this T c, ColorRgba color) where T : UiComponent
        {
            c.RootElement.style.backgroundColor = new StyleColor(color.ToColor());
            return c;
        }

        public static T FontSize<T>(this T c, int size) where T : UiComponent
        {
            c.RootElement.style.fontSize = size;
            return c;
        }

        public static T TextCenterTop<T>(this T c) where T : UiComponent
        {
            c.RootElement.style.unityTextAlign = new StyleEnum<TextAnchor>(TextAnchor.UpperCenter);
            return c;
        }
    }

    /// <summary>Style conversions shared by the components.</summary>
    internal static class UiStyles
    {
        public static StyleLength ToLength(Px px)
        {
            return px.IsAuto ? new StyleLength(StyleKeyword.Auto) : new StyleLength(px.Value);
        }
    }
}
