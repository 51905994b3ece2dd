// Stand-in for the game's Mafi.Unity assembly (UiToolkit): a plain replacement so the mod runs outside the game.
using System;
using System.Globalization;
using Mafi.Localization;
using Mafi.Unity.UiToolkit.Component;
using UnityEngine.UIElements;

namespace Mafi.Unity.UiToolkit.Library
{
    /// <summary>
    /// A number slider with a label and a shown value. <see cref="Value"/> sets the value (kept in
    /// the range) and notifies OnValueChanged(old, new) when it changes.
    /// </summary>
    public class Slider : UiComponent
    {
        private readonly UnityEngine.UIElements.Label m_label = new UnityEngine.UIElements.Label();
        private readonly UnityEngine.UIElements.Label m_valueText = new UnityEngine.UIElements.Label();
        private float m_min;
        private float m_max = 1f;
        private Func<Percent, LocStrFormatted> m_formatter;
        private Action<float, float> m_onValueChanged;

        public Slider()
        {
            RootElement.style.flexDirection = new StyleEnum<FlexDirection>(FlexDirection.Row);
            m_label.style.display = new StyleEnum<DisplayStyle>(DisplayStyle.None);
            RootElement.Add(m_label);
            RootElement.Add(m_valueText);
            UpdateValueText();
        }

        public float CurrentValue { get; private set; }

        public Slider Range(float min, float max)
        {
            m_min = min;
            m_max = max;
            Value(CurrentValue);
            UpdateValueText();
            return this;
        }

        public Slider Label(LocStrFormatted text)
        {
            m_label.text = text.Value;
            m_label.style.display = new StyleEnum<DisplayStyle>(DisplayStyle.Flex);
            return this;
        }

        public Slider LabelWidth(Px width)
        {
            m_label.style.width = UiStyles.ToLength(width);
            return this;
        }

        /// <summary>Formats the shown value from its position in the range (0..1).</summary>
        public Slider ValueFormatter(Option<Func<Percent, LocStrFormatted>> formatter)
        {
            m_formatter = formatter.HasValue ? formatter.Value : null;
            UpdateValueText();
            return this;
        }

        public Slider Value(float value)
        {
            float old = CurrentValue;
            CurrentValue = Math.Clamp(value, Math.Min(m_min, m_max), Math.Max(m_min, m_max));
            UpdateValueText();
            if (CurrentValue != old)
            {
                m_onValueChanged?.Invoke(old, CurrentValue);
            }
            return this;
        }

        public Slider OnValueChanged(Action<float, float> onChanged)
        {
            m_onValueChanged += onChanged;
            return this;
        }

        private void UpdateValueText()
        {
            if (m_formatter == null)
            {
                m_valueText.text = CurrentValue.ToString(CultureInfo.InvariantCulture);
                return;
            }
            float fraction = m_max == m_min ? 0f : (CurrentValue - m_min) / (m_max - m_min);
            m_valueText.text = m_formatter(Percent.FromFloat(fraction)).Value;
        }
    }
}
