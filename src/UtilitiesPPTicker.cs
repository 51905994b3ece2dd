/*
 * Runs once per Unity frame while a manager is set. Each frame it feeds input to the tools, reacts
 * to hotkeys, runs a window reopen asked for on an earlier frame and steps the toast queue; every
 * 60 frames it checks the efficiency labels and enforces the category filter. Toasts are queued as
 * text with seconds and shown one at a time on a label created on first use, while the banner has
 * its own label and stays until cleared. Hotkey handlers change shared state first and then
 * refresh the window, when there is one.
 */
using System;
using System.Collections.Generic;
using Mafi;
using Mafi.Core.Entities.Dynamic;
using Mafi.Localization;
using Mafi.Unity.UiToolkit;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;
using UnityEngine;
using UnityEngine.UIElements;
using Label = Mafi.Unity.UiToolkit.Library.Label;

namespace UtilitiesPP
{
    /// <summary>
    /// Per-frame driver on the "UtilitiesPP_Ticker" object: the active tool's input, the hotkeys,
    /// the toast queue, the persistent banner, the deferred window reopen and the periodic
    /// efficiency-label and category-filter upkeep.
    /// </summary>
    public class UtilitiesPPTicker : MonoBehaviour
    {
        /// <summary>
        /// Counted in Update calls, so the upkeep runs every 60th frame, not on a timer.
        /// </summary>
        private const int UPKEEP_INTERVAL = 60;

        public UtilitiesPPManager Manager { get; set; }

        private readonly Queue<KeyValuePair<string, float>> _toastQueue = new Queue<KeyValuePair<string, float>>();
        private string _currentToast;
        /// <summary>
        /// Unscaled time, so a toast's length does not change with the game's time scale.
        /// </summary>
        private float _toastEndTime;
        private Label _toastLabel;

        private string _banner;
        private Label _bannerLabel;

        private bool _reopenRequested;
        /// <summary>
        /// Frame of the request; the reopen waits until a later frame.
        /// </summary>
        private int _reopenRequestFrame;

        private VehicleTypeToastPanel _vehicleToast;
        private int _upkeepCounter;

        /// <summary>Text of the toast on screen, or null.</summary>
        public string CurrentToast { get { return _currentToast; } }

        /// <summary>Text of the persistent banner, or null.</summary>
        public string PersistentBanner { get { return _banner; } }

        /// <summary>Queues a toast; toasts are shown one after another, each for its seconds.</summary>
        public void ShowToastPublic(string msg, float seconds)
        {
            _toastQueue.Enqueue(new KeyValuePair<string, float>(msg, seconds));
            // Only starts the queue when nothing is showing; otherwise Update moves on when the
            // current toast ends. Example: 3 s and 2 s toasts queued at time 10 show from 10 to 13
            // and from 13 to 15, each change up to a frame late.
            if (_currentToast == null)
                ShowNextToast();
        }

        public void SetPersistentBanner(string text)
        {
            _banner = text;
            // Created on first use; later calls reuse it and only change its text.
            if (_bannerLabel == null)
                _bannerLabel = CreateLabel(80f);
            SetLabelText(_bannerLabel, text);
            _bannerLabel.Show();
        }

        public void ClearPersistentBanner()
        {
            _banner = null;
            // The label is hidden, not removed, so the next banner reuses it.
            if (_bannerLabel != null)
                _bannerLabel.Hide();
        }

        /// <summary>Manager.ReopenWindowIfClosed runs on the next frame.</summary>
        public void RequestWindowReopenNextFrame()
        {
            _reopenRequested = true;
            _reopenRequestFrame = Time.frameCount;
        }

        private void Update()
        {
            // Manager is assigned from outside; until then tools, hotkeys, toasts and upkeep all
            // wait.
            if (Manager == null) return;

            UpdateTools();
            UpdateHotkeys();

            // Strictly greater: a request made earlier in this same Update, by a tool or hotkey,
            // waits one frame before the reopen runs.
            if (_reopenRequested && Time.frameCount > _reopenRequestFrame)
            {
                _reopenRequested = false;
                Manager.ReopenWindowIfClosed();
            }

            // ShowNextToast either shows the next queued toast or, with the queue empty, clears
            // the current one and hides the label.
            if (_currentToast != null && Time.unscaledTime >= _toastEndTime)
                ShowNextToast();

            _upkeepCounter++;
            // The counter goes 1 to 60; at 60 it resets to 0 and the upkeep runs, so once per 60
            // frames.
            if (_upkeepCounter >= UPKEEP_INTERVAL)
            {
                _upkeepCounter = 0;
                EfficiencyLabels.EnsureHealthy();
                CategoryFilterPatch.EnforceFilter();
            }
        }

        private void UpdateTools()
        {
            if (Manager.DragTool != null) Manager.DragTool.UpdateInput();
            if (Manager.BuildingDragTool != null) Manager.BuildingDragTool.UpdateInput();
            if (Manager.CleanupTool != null) Manager.CleanupTool.UpdateInput();
            if (Manager.CancelDeconstructionTool != null) Manager.CancelDeconstructionTool.UpdateInput();
        }

        private void UpdateHotkeys()
        {
            UtilitiesWindow window = Manager.Window;

            if (KeybindState.ComboDownNow("Util_EfficiencyToggle"))
            {
                EfficiencyOverlayState.SetEnabled(!EfficiencyOverlayState.Enabled);
                if (window != null) window.RefreshEfficiencyToggle();
            }
            if (KeybindState.ComboDownNow("Util_SurplusCycle"))
            {
                // Cycles the mode through 0, 1 and 2: with mode 2, (2 + 1) % 3 gives 0.
                Manager.SetSurplusBlueprintMode((UtilitiesPPManager.SurplusBlueprintMode + 1) % 3);
                if (window != null) window.RefreshSurplusToggles();
            }
            if (KeybindState.ComboDownNow("Util_CancelDeconstruct"))
                Manager.ActivateCancelDeconstruction();

            // Each height hotkey changes HeightFilterState, which raises its own change event; the
            // window's toggles are refreshed here to show the new levels.
            if (KeybindState.ComboDownNow("Util_HeightUp"))
            {
                HeightFilterState.ShowOneMoreFromTop();
                if (window != null) window.RefreshToggles();
            }
            if (KeybindState.ComboDownNow("Util_HeightDown"))
            {
                HeightFilterState.HideOneMoreFromTop();
                if (window != null) window.RefreshToggles();
            }
            if (KeybindState.ComboDownNow("Util_HeightUpBottom"))
            {
                HeightFilterState.ShowOneMoreFromBottom();
                if (window != null) window.RefreshToggles();
            }
            if (KeybindState.ComboDownNow("Util_HeightDownBottom"))
            {
                HeightFilterState.HideOneMoreFromBottom();
                if (window != null) window.RefreshToggles();
            }

            // These hotkeys read the window's vehicle type selection, so they do nothing while
            // there is no window.
            if (window != null)
            {
                if (KeybindState.ComboDownNow("Util_VehicleMover"))
                    Manager.ActivateDragTool(window.SelectedDragProto);
                if (KeybindState.ComboDownNow("Util_MassRecover"))
                    Manager.ActivateRecoverTool(window.SelectedDragProto);
                if (KeybindState.ComboDownNow("Util_CycleVehicleType"))
                    ShowVehicleTypeToast(window.CycleDragVehicleType());
                if (KeybindState.ComboDownNow("Util_SelectAllVehicleTypes"))
                {
                    window.SelectAllDragVehicleTypes();
                    ShowVehicleTypeToast(null);
                }
            }

            // Only the keybind owner handles the shared Overlord toggle.
            if (KeybindState.IsOverlordOwner && KeybindState.ComboDownNow("Overlord_ToggleWindow"))
                Manager.ToggleOverlord();
        }

        // Null proto means all vehicle types.
        private void ShowVehicleTypeToast(DrivingEntityProto proto)
        {
            if (_vehicleToast == null)
                _vehicleToast = new VehicleTypeToastPanel();
            _vehicleToast.EnsureAttached(Manager.UiRoot);
            // A null proto shows the "All Types" text instead of a vehicle name; either way the
            // toast lasts 2 seconds.
            string text = proto != null ? proto.Strings.Name.TranslatedString : ModTranslation.Get("All Types");
            _vehicleToast.Show(proto, text, 2f);
        }

        private void ShowNextToast()
        {
            if (_toastQueue.Count == 0)
            {
                _currentToast = null;
                if (_toastLabel != null) _toastLabel.Hide();
                return;
            }
            KeyValuePair<string, float> next = _toastQueue.Dequeue();
            _currentToast = next.Key;
            // Time of showing plus the toast's seconds sets when Update moves to the next one.
            _toastEndTime = Time.unscaledTime + next.Value;
            // The toast label is created with 140 as its top where the banner's uses 80.
            if (_toastLabel == null)
                _toastLabel = CreateLabel(140f);
            SetLabelText(_toastLabel, next.Key);
            _toastLabel.Show();
        }

        private Label CreateLabel(float top)
        {
            // White 18-point text on black at 55% opacity, created hidden until text is set and
            // Show is called.
            Label label = new Label(LocStrFormatted.Empty);
            label.RootElement.style.color = new StyleColor(new Color(1f, 1f, 1f, 1f));
            label.RootElement.style.fontSize = 18f;
            label.RootElement.style.backgroundColor = new StyleColor(new Color(0f, 0f, 0f, 0.55f));
            label.AbsolutePosition(new Px(top));
            label.Hide();
            // Without a UI root the label is still returned but is not added to any layer.
            if (Manager != null && Manager.UiRoot != null)
                Manager.UiRoot.AddComponent(label, UiLayer.TOOLBAR);
            return label;
        }

        private static void SetLabelText(Label label, string text)
        {
            // Wrapped as an already localized string under the key UPP_toast, so the text appears
            // as given.
            label.Value(LocalizationManager.CreateAlreadyLocalizedStr("UPP_toast", text).AsFormatted);
        }
    }
}
