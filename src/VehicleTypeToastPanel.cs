/*
 * Shows a toast made of a full-width wrapper row that centers a dark, semi-transparent content row
 * holding a 44-px vehicle icon and a bold white label; it starts hidden. EnsureAttached adds the
 * wrapper to the toolbar layer once, and it must have succeeded before Show can make anything
 * visible. Show sets the icon and text, shows the wrapper, and schedules a hide on the wrapper's
 * own scheduler. It pauses any pending hide first, so only the latest call's timer hides the
 * toast.
 */
using Mafi;
using Mafi.Core.Entities.Dynamic;
using Mafi.Localization;
using Mafi.Unity.Ui.Library;
using Mafi.Unity.UiToolkit;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;
using UnityEngine;
using UnityEngine.UIElements;
using Label = Mafi.Unity.UiToolkit.Library.Label;

namespace UtilitiesPP;

/// <summary>
/// Toast that shows a selected vehicle type's in-game icon and display name.
/// Uses the game's VehicleIcon toolkit component.
/// </summary>
public class VehicleTypeToastPanel {
    private readonly Row _wrapper;
    private readonly Row _content;
    private readonly VehicleIcon _icon;
    private readonly Label _label;

    /// <summary>
    /// Set once and never reset, so a later call with a different root is ignored.
    /// </summary>
    private bool _attached;
    /// <summary>
    /// Handle of the pending hide; repeated Show calls pause it and start a fresh countdown.
    /// </summary>
    private IVisualElementScheduledItem? _hideSchedule;

    public VehicleTypeToastPanel() {
        _icon = new VehicleIcon().Size(44.px());

        _label = new Label(LocStrFormatted.Empty);
        _label.RootElement.style.color = new StyleColor(new Color(1f, 1f, 1f, 1f));
        _label.RootElement.style.fontSize = 22f;
        _label.RootElement.style.unityFontStyleAndWeight = new StyleEnum<FontStyle>(FontStyle.Bold);

        _content = new Row(new Px(10f));
        _content.AlignItemsCenter();
        _content.RootElement.style.paddingTop = 8f;
        _content.RootElement.style.paddingBottom = 8f;
        _content.RootElement.style.paddingLeft = 14f;
        _content.RootElement.style.paddingRight = 18f;
        _content.RootElement.style.backgroundColor = new StyleColor(new Color(0f, 0f, 0f, 0.55f));
        _content.Add(_icon);
        _content.Add(_label);

        _wrapper = new Row(new Px(0f));
        _wrapper.JustifyItemsCenter();
        _wrapper.RootElement.style.width = new StyleLength(new Length(100f, LengthUnit.Percent));
        _wrapper.Add(_content);
        _wrapper.AbsolutePosition(new Px(440f));
        _wrapper.Hide();
    }

    /// <summary>Attach the panel to the given UI root if not already attached.</summary>
    public void EnsureAttached(UiRoot? uiRoot) {
        // A null root leaves _attached false, so a later call with a real root still attaches.
        if (_attached || uiRoot == null) {
            return;
        }
        _attached = true;
        uiRoot.AddComponent(_wrapper, UiLayer.TOOLBAR);
    }

    /// <summary>Show the toast with the given proto icon and status text. Auto-hides after seconds.</summary>
    public void Show(DrivingEntityProto? proto, string text, float seconds) {
        if (proto != null) {
            _icon.Value(proto, true);
        } else {
            // Passing None clears the icon when no prototype is given.
            _icon.Value(Option<DrivingEntityProto>.None, true);
        }
        _label.Value(LocalizationManager.CreateAlreadyLocalizedStr("UPP_vtoast", text).AsFormatted);
        _wrapper.Show();

        _hideSchedule?.Pause();
        // Seconds become milliseconds, so 2.5 gives 2500; the cast drops any fraction of a
        // millisecond.
        _hideSchedule = _wrapper.RootElement.schedule.Execute(() => _wrapper.Hide())
            .StartingIn((long)(seconds * 1000));
    }
}
