// Stand-in for the game's Mafi.Unity assembly (UiToolkit): a plain replacement so the mod runs outside the game.
using System;
using Mafi.Unity.UiToolkit.Component;
using UnityEngine.UIElements;

namespace Mafi.Unity.UiToolkit.Library
{
    /// <summary>A check box: a click flips it and notifies; <see cref="Value"/> sets it silently.</summary>
    public class Toggle : UiComponent
    {
        private Action<bool> m_onValueChanged;

        public Toggle(bool isOn = false)
        {
            IsOn = isOn;
            RootElement.RegisterCallback<ClickEvent>(OnClick);
        }

        public bool IsOn { get; private set; }

        /// <summary>Sets the state without notifying.</summary>
        public Toggle Value(bool isOn)
        {
            IsOn = isOn;
            return this;
        }

        public Toggle OnValueChanged(Action<bool> onChanged)
        {
            m_onValueChanged += onChanged;
            return this;
        }

        private void OnClick(ClickEvent evt)
        {
            if (!RootElement.enabledInHierarchy)
            {
                return;
            }
            IsOn = !IsOn;
            m_onValueChanged?.Invoke(IsOn);
        }
    }
}
