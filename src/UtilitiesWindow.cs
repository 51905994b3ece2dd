using Mafi;
using Mafi.Core;
using Mafi.Core.Entities.Dynamic;
using Mafi.Localization;
using Mafi.Unity.UiToolkit;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;
using Mafi.Unity.Ui.Library;
using UnityEngine;
using UnityEngine.UIElements;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Button = Mafi.Unity.UiToolkit.Library.Button;
using Column = Mafi.Unity.UiToolkit.Library.Column;
using Label = Mafi.Unity.UiToolkit.Library.Label;
using Slider = Mafi.Unity.UiToolkit.Library.Slider;
using TextField = Mafi.Unity.UiToolkit.Library.TextField;
using Toggle = Mafi.Unity.UiToolkit.Library.Toggle;
using FlexDirection = UnityEngine.UIElements.FlexDirection;
using Justify = UnityEngine.UIElements.Justify;

namespace UtilitiesPP
{
    // Tabbed utilities window: Belts/Pipes, Tools, Vehicle Mover, Surplus Power, Windows,
    // and Efficiency.
    public class UtilitiesWindow : Column
    {
        private readonly UtilitiesPPManager _manager;
        private readonly TabContainer _tabContainer;

        private readonly Toggle[] _levelToggles = new Toggle[41];
        private DrivingEntityProto _selectedDragProto;
        private VehicleIcon _dragVehicleIcon;
        private Label _dragStatusLabel;
        private Toggle _surplusToggleDefault;
        private Toggle _surplusToggleOn;
        private Toggle _surplusToggleOff;
        private Toggle _windowPositionsToggle;
        private Label _windowPositionsCount;
        private Toggle _efficiencyToggle;
        private Slider _bgAlphaSlider;
        private Slider _textSizeSlider;
        private Slider _bgSizeSlider;
        private Toggle _hideBuildingsToggle;
        private Toggle _hideTreesToggle;
        private Toggle _hideOfficesToggle;
        private Toggle _hideLiftsToggle;
        private Toggle _hideSortersToggle;
        private Toggle _hideBalancersToggle;
        private Toggle _blueprintModeToggle;

        // Toolbar efficiency palette state. _slotSwatches holds the small color swatch button
        // shown next to each state label so the player can see what color each state uses.
        // _selectedColorSlot is the state key (e.g. "working_high") currently being edited via
        // the picker panel.
        private readonly Dictionary<string, Button> _slotSwatches = new Dictionary<string, Button>();
        private string _selectedColorSlot;
        private Label _editingLabel;

        // Mix-your-own color state. The three _mix* ints are the working channel values kept in
        // sync with the RGB sliders and direct entry fields; the Apply button applies
        // them to the selected slot and closes the popup.
        private int _mixR;
        private int _mixG;
        private int _mixB;
        private VisualElement _mixPreview;

        // Inline popup (UIElements, added to base.RootElement) containing the palette grid
        // plus a mix-your-own-color section. The popup auto-closes after a picked color,
        // when Close is clicked, or when the player switches tabs. Inline popups
        // intentionally do not steal focus, so game hotkeys still work.
        private VisualElement _mixSection;
        private VisualElement _colorPopup;

        // Repopulates the RGB sliders and mix preview from the given color. Set while the
        // popup is open so selecting another state slot pulls its color into the sliders.
        private Action<ColorRgba> _syncMixControls;

        // State slot keys and their display labels.
        private static readonly (string Key, string Label)[] COLOR_SLOTS = new (string Key, string Label)[]
        {
            (EfficiencyColorState.WorkingHigh, "Running 75-100%"),
            (EfficiencyColorState.WorkingMid, "Running 50-74%"),
            (EfficiencyColorState.WorkingLow, "Running 1-49%"),
            (EfficiencyColorState.WorkingMin, "Running below 1%"),
            (EfficiencyColorState.OutputFull, "Output full"),
            (EfficiencyColorState.NoInput, "No input"),
            (EfficiencyColorState.NoPower, "No power"),
            (EfficiencyColorState.NoComputing, "No computing"),
            (EfficiencyColorState.NoWorkers, "No workers"),
            (EfficiencyColorState.Broken, "Broken"),
            (EfficiencyColorState.Paused, "Paused / off"),
        };

        // Preset color picker palette, shown 8 swatches per row: saturated shades across
        // the hue spectrum followed by white, gray and brown.
        private static readonly ColorRgba[] COLOR_PALETTE =
        {
            new ColorRgba(230, 60, 60),     new ColorRgba(240, 140, 30),
            new ColorRgba(250, 195, 40),    new ColorRgba(245, 235, 60),    new ColorRgba(140, 220, 60),
            new ColorRgba(70, 200, 80),     new ColorRgba(40, 200, 170),    new ColorRgba(60, 210, 230),
            new ColorRgba(70, 160, 240),    new ColorRgba(70, 110, 235),    new ColorRgba(160, 90, 230),
            new ColorRgba(225, 80, 200),    new ColorRgba(245, 140, 190),   new ColorRgba(240, 240, 240),
            new ColorRgba(150, 150, 150),   new ColorRgba(155, 105, 60),
        };

        // Shared high-contrast colors for note/description/status text.
        private static readonly ColorRgba COLOR_NOTE = new ColorRgba(255, 255, 255, 255);
        private static readonly ColorRgba COLOR_HEADER = new ColorRgba(255, 200, 80, 255);

        // Shared row gap + column gap + label render size for every option row in the
        // window so toggles, sliders, buttons and any future controls sit at the same
        // visual scale. OPTIONS_GAP is the spacing between the toggle/slider element and
        // the label inside an option row. GAP is the spacing between option rows.
        // GAP_SMALL is a tighter list spacing for sequences of short lines that belong
        // together (e.g. the keybind hint group in Vehicle Mover) — still readable, but
        // visually grouped instead of looking like a separate explanation per line.
        private static readonly Px GAP = new Px(6f);
        private static readonly Px GAP_SMALL = new Px(3f);
        private static readonly Px OPTIONS_GAP = 2.pt();

        public DrivingEntityProto SelectedDragProto { get { return _selectedDragProto; } }

        // Mafi's Img asserts a non-null texture, so Feelsgood.png is loaded from the
        // embedded resource and cached statically; a failed load is never retried.
        private static Texture2D s_feelsgoodTexture;

        private static bool s_feelsgoodLoadAttempted;

        // Session-scoped result cache for Loc("..."), keyed by the translated text, so
        // repeated strings reuse one registered localized string.
        private static readonly Dictionary<string, LocStrFormatted> s_locCache
            = new Dictionary<string, LocStrFormatted>();

        // Counter for the "UPP_" localization ids minted by Loc and LocFmt.
        private static int s_locCounter;

        public UtilitiesWindow(UtilitiesPPManager manager) : base(null, null, (Px?)null)
        {
            _manager = manager;
            _tabContainer = new TabContainer();
            // Close transient UI when jumping tabs directly instead of closing the whole
            // window.
            _tabContainer.OnTabActivate(CloseEfficiencyColorPopup);
            _tabContainer.Width(new Px(TabWidth()));
            // Registered under the "Utilities++" key; ApplyOverlordSize re-applies TabWidth to the
            // container and to every pinned column.
            CyleRio.Overlord.OverlordResize.RegisterResizeHandler("Utilities++", ApplyOverlordSize);
            TabCompat.AddTab(_tabContainer, Loc("Belts/Pipes"), NormalWidth(FillWidth(BuildHeightFilterContent())), locked: true,
                wideLocked: true);
            TabCompat.AddTab(_tabContainer, Loc("Tools"), NormalWidth(FillWidth(BuildBlueprintBuildersContent())), locked: false,
                wideLocked: true);
            TabCompat.AddTab(_tabContainer, Loc("Vehicle Mover"), NormalWidth(FillWidth(BuildVehicleMoverContent())), locked: false,
                wideLocked: true);
            TabCompat.AddTab(_tabContainer, Loc("Surplus Power"), NormalWidth(FillWidth(BuildSurplusPowerContent())), locked: false,
                wideLocked: true);
            // The Windows tab is added only when the game itself does not keep window positions,
            // so _windowPositionsToggle and _windowPositionsCount may stay null. Their refresh
            // methods check for that.
            if (!WindowPositionPersistence.GameHandlesPositionsNatively)
            {
                TabCompat.AddTab(_tabContainer, Loc("Windows"), NormalWidth(FillWidth(BuildWindowsContent())), locked: false,
                    wideLocked: false);
            }
            TabCompat.AddTab(_tabContainer, Loc("Efficiency"), NormalWidth(FillWidth(BuildEfficiencyOverlayContent())), locked: false,
                wideLocked: true);
            Add(_tabContainer);

            // Sync the category toggles with the live CategoryFilterState once the tabs are built.
            RefreshCategoryToggles();

            var footer = new Row(GAP);
            footer.Add(new ButtonText(Button.General, Loc("Close"),
                () => { _manager.ToggleWindow(); }).MarginLeft(Px.Auto));
            Add(footer);
        }

        // Width of the window's tab container and tab contents in px. The Overlord mod
        // may add extra width (0 when absent); ApplyOverlordSize re-applies it on resize.
        private static int TabWidth() { return 1320 + CyleRio.Overlord.OverlordResize.ExtraWidth; }

        private void ApplyOverlordSize()
        {
            _tabContainer.Width(new Px(TabWidth()));
            for (int i = 0; i < _normalWidthPins.Count; i++)
                _normalWidthPins[i].RootElement.style.width = new StyleLength(new Length(TabWidth(), LengthUnit.Pixel));
        }

        // Tab content columns pinned to the shared tab width, so their width can be
        // re-applied when the Overlord size changes.
        private readonly List<Column> _normalWidthPins =
            new List<Column>();

        /// <summary>
        /// Pins the inner column to the fixed tab width and records it for later resizes. The
        /// returned wrapper is sized at 100% of the tab, so only the inner column carries the pixel
        /// width.
        /// </summary>
        private Column NormalWidth(Column c)
        {
            c.RootElement.style.width = new StyleLength(new Length(TabWidth(), LengthUnit.Pixel));
            _normalWidthPins.Add(c);
            var wrapper = new Column();
            wrapper.RootElement.style.width = new StyleLength(new Length(100, LengthUnit.Percent));
            wrapper.Add(c);
            return wrapper;
        }

        // Sets a content column to the full width of its parent.
        private static Column FillWidth(Column c) { c.RootElement.style.width = new StyleLength(new Length(100, LengthUnit.Percent)); return c; }

        // --- Tab content builders ------------------------------------------------

        private Column BuildHeightFilterContent()
        {
            // Levels are split over 5 columns; the first columns take any remainder.
            var root = new Column(GAP).AlignItemsStretch();
            root.Add(new Label(Loc("Toggle levels to show or hide belts and pipes at each height.")).Color(new ColorRgba(180, 180, 180)));
            root.Add(new Label(Loc(BlueprintBuildersState.DesignerToolkitLoaded
                ? "Hotkeys: Ctrl+PageUp shows one more level, Ctrl+PageDown hides one more level."
                : "Hotkeys: PageUp shows one more level, PageDown hides one more level."))
                .Color(new ColorRgba(130, 200, 255)));
            root.Add(new Label(Loc("Hotkeys: Shift+PageUp shows one more level from the bottom, Shift+PageDown hides one more level from the bottom."))
                .Color(new ColorRgba(130, 200, 255)));
            if (BlueprintBuildersState.DesignerToolkitLoaded)
                root.Add(new Label(Loc("Halvorsen's Blueprint Designer's Toolkit is loaded, so these hotkeys were moved to Ctrl+PageUp / Ctrl+PageDown to avoid clashing with its keybinds."))
                    .Color(new ColorRgba(255, 60, 60)));
            root.Add(new Label(Loc("Note: If you hide levels while placing belts or pipes, connection arrows from hidden levels will still show. Exit and re-enter build mode to refresh."))
                .Color(new ColorRgba(255, 200, 80)));

            // Wider columns for wide-text languages; the default layout stays at 170.
            int colWidth = ModTranslation.IsWideLanguage ? 190 : 170;

            // Height levels span -19..21 inclusive, 41 levels, matching the 41-slot _levelToggles
            // array and the -19 offset in RefreshToggles; changing either bound means changing all
            // three places.
            int minIndex = -19;
            int maxIndex = 21;
            // levelCount is 21 - (-19) + 1 = 41.
            int levelCount = maxIndex - minIndex + 1;
            const int columnCount = 5;
            // 41 levels over 5 columns gives baseColumnSize 8 and columnRemainder 1, so the first
            // column holds 9 levels and the other four hold 8 each.
            int baseColumnSize = levelCount / columnCount;
            int columnRemainder = levelCount % columnCount;
            var columns = new Column[columnCount];
            for (int c = 0; c < columnCount; c++)
            {
                columns[c] = new Column(GAP);
            }

            for (int i = minIndex; i <= maxIndex; i++)
            {
                // The loop variable is copied so each toggle's callback writes its own level, not
                // the last value of i.
                int capturedLevel = i;
                // The label is one below the internal level, so internal level 1 is shown as
                // "Level 0" and -19 is shown as "Level -20". The toggle itself still stores
                // capturedLevel, not displayLevel.
                int displayLevel = i - 1;
                string labelText = ModTranslation.GetFmt("Level {0}", displayLevel);
                // toggleIndex maps level -19 to slot 0 and level 21 to slot 40 in _levelToggles.
                int toggleIndex = i - minIndex;
                // Walks the column sizes in order: for toggleIndex 9 with sizes 9,8,8,8,8 it
                // subtracts 9 and lands in column 1. The final return is only a fallback for an
                // index past the total.
                int GetColumnIndex(int index) {
		int remainingIndex = index;
		for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
		{
			int columnSize = baseColumnSize + ((columnIndex < columnRemainder) ? 1 : 0);
			if (remainingIndex < columnSize)
			{
				return columnIndex;
			}

			remainingIndex -= columnSize;
		}
		return columnCount - 1;
	}

                var row = new Row(OPTIONS_GAP).AlignItemsCenter().Width(new Px(colWidth));
                var toggle = new Toggle(true);
                toggle.Value(HeightFilterState.IsLevelVisible(i));
                // The toggle writes straight to HeightFilterState; Show All / Hide All push the
                // state back into the toggles through RefreshToggles.
                toggle.OnValueChanged(val => HeightFilterState.SetLevelVisible(capturedLevel, val));
                row.Add(toggle);
                row.Add(new Label(Loc(labelText)).Color(COLOR_NOTE));
                _levelToggles[toggleIndex] = toggle;
                columns[GetColumnIndex(toggleIndex)].Add(row);
            }

            var columnsRow = new Row(new Px(10))
                .AlignItemsStart();
            for (int c = 0; c < columnCount; c++)
            {
                columnsRow.Add(columns[c]);
            }
            root.Add(columnsRow);

            // Category toggles (per-save, independent from Level checkboxes above)
            var extrasRow = new Row(new Px(30))
                // AlignItemsStart lets each column size to its natural content height.
                .AlignItemsStart();

            // Left: Lifts, Sorters, Balancers — independent from the 5-column Level grid. Per-save.
            var liftsSortersBalancersCol = new Column(GAP);
            liftsSortersBalancersCol.Add(new Label(Loc("Show lifts, sorters & balancers")).Color(COLOR_HEADER));
            // The toggle is labelled "Show", so its value is the inverse of the stored Hide flag,
            // both when set here and in the callback.
            liftsSortersBalancersCol.Add(MakeToggleRowWithRef("Show Lifts", !CategoryFilterState.HideLifts, out _hideLiftsToggle,
                val => CategoryFilterState.SetHideLifts(!val),
                "When unchecked, hides all Lifts regardless of height level — independent from the Level checkboxes above. Per-save."));
            liftsSortersBalancersCol.Add(MakeToggleRowWithRef("Show Sorters", !CategoryFilterState.HideSorters, out _hideSortersToggle,
                val => CategoryFilterState.SetHideSorters(!val),
                "When unchecked, hides all Sorters regardless of height level — independent from the Level checkboxes above. Per-save."));
            liftsSortersBalancersCol.Add(MakeToggleRowWithRef("Show Balancers", !CategoryFilterState.HideBalancers, out _hideBalancersToggle,
                val => CategoryFilterState.SetHideBalancers(!val),
                "When unchecked, hides all Balancers regardless of height level — independent from the Level checkboxes above. Per-save."));

            // Right: Housing & services, trees and offices.
            var otherSettingsCol = new Column(GAP);
            otherSettingsCol.Add(new Label(Loc("Show buildings & trees")).Color(COLOR_HEADER));
            otherSettingsCol.Add(MakeToggleRowWithRef("Show Housing & Services", !CategoryFilterState.HideBuildings, out _hideBuildingsToggle,
                val => CategoryFilterState.SetHideBuildings(!val),
                "When unchecked, hides all housing (every tier) and the entire Housing & services tab — food markets, modules, water, transformer, waste, clinic, internet, square. Per-save."));
            otherSettingsCol.Add(MakeToggleRowWithRef("Show All Trees", !CategoryFilterState.HideTrees, out _hideTreesToggle,
                val => CategoryFilterState.SetHideTrees(!val),
                "When unchecked, hides every tree on the map (wild and planted) so they don't block the view. Reversible, does not affect harvesting. Per-save."));
            otherSettingsCol.Add(MakeToggleRowWithRef("Show Offices", !CategoryFilterState.HideOffices, out _hideOfficesToggle,
                val => CategoryFilterState.SetHideOffices(!val),
                "When unchecked, hides all office buildings (Office I, II and III) so they don't block your factory view. Reversible. Per-save."));

            extrasRow.Add(liftsSortersBalancersCol);
            extrasRow.Add(otherSettingsCol);
            root.Add(extrasRow);

            var commands = new Row(GAP);
            commands.Add(new ButtonText(Button.Primary, Loc("Show All"), delegate()
            {
                HeightFilterState.ShowAll();
                RefreshToggles();
            }));
            commands.Add(new ButtonText(Button.General, Loc("Hide All"), delegate()
            {
                HeightFilterState.HideAll();
                RefreshToggles();
            }));
            root.Add(commands);
            return root;
        }

        private Column BuildBlueprintBuildersContent()
        {
            var cont = new Column(GAP).AlignItemsStretch();

            // While the Blueprint Designer's Toolkit is loaded its tools replace these, so a
            // red banner explains why the settings group below is disabled.
            if (BlueprintBuildersState.DesignerToolkitLoaded)
            {
                cont.Add(new Label(Loc("You're using Halvorsen's Blueprint Designer's Toolkit. I gave him my tools to improve them, and his mod has many more nice blueprint features, so use his mod instead. Everything here is permanently turned off while BDT is loaded."))
                    .Color(new ColorRgba(255, 60, 60)));
            }

            // Settings group: blueprint-mode toggle, drag tools and cleanup.
            var settings = new Column(GAP).AlignItemsStretch();
            settings.Add(new Label(Loc("Designed for blueprint builders: edit a fully paused world without trucks or fluids moving items mid-edit.")).Color(COLOR_NOTE));
            settings.Add(MakeToggleRowWithRef("Insta-place & insta-remove (works even when paused)", BlueprintBuildersState.BlueprintMode, out _blueprintModeToggle,
                val => BlueprintBuildersState.SetBlueprintMode(val),
                "When ON, placing and demolishing complete the same frame even while the game is paused — designed for blueprint builders editing a frozen world. Also force-disables Cheat++ 'Instant Build' (this toggle replaces it). Per-save."));

            // Drag Tools: one column, two action buttons (Upgrade / Downgrade).
            settings.Add(new Label(Loc("Drag tools")).Color(COLOR_HEADER).MarginTop(GAP));
            settings.Add(new Label(Loc("Click a button to close this window and start drag-selecting. Drop a box on any group of buildings to upgrade or downgrade them by one tier instantly, free of materials. Tool stays active across drags — press Esc to exit.")).Color(COLOR_NOTE));
            var dragBtnsRow = new Row(GAP);
            var upgradeBtn = new ButtonText(Button.Primary, Loc("Drag Upgrade"), delegate { _manager.ActivateBuildingDragTool(BuildingDragMode.Upgrade); });
            upgradeBtn.Tooltip(Loc("Closes this window. Drag a box on the world to instantly upgrade every building inside by one tier (free). Belts and pipes work too. Press Esc to exit."));
            dragBtnsRow.Add(upgradeBtn);
            var downgradeBtn = new ButtonText(Button.General, Loc("Drag Downgrade"), delegate { _manager.ActivateBuildingDragTool(BuildingDragMode.Downgrade); });
            downgradeBtn.Tooltip(Loc("Closes this window. Drag a box on the world to instantly downgrade every building inside by one tier (free). Buildings flagged 'cannot downgrade' are skipped. Press Esc to exit."));
            dragBtnsRow.Add(downgradeBtn);
            settings.Add(dragBtnsRow);

            // Belt/Pipe cleanup (per-save, no extra toggle: clicking the button is the intent).
            settings.Add(new Label(Loc("Cleanup")).Color(COLOR_HEADER).MarginTop(GAP));
            settings.Add(new Label(Loc("Sweep up disconnected belt/pipe leftovers — segments connected on fewer than 2 ends (dead-end stubs and floating pieces). Fully-connected runs are never touched.")).Color(COLOR_NOTE));
            var cleanupRow = new Row(GAP);
            cleanupRow.Add(new ButtonText(Button.General, Loc("Belt/Pipe Cleanup"), delegate { _manager.ActivateBeltPipeCleanup(); })
                .Tooltip(Loc("Closes this window. Drag a box on the world to delete disconnected belt/pipe stubs inside it (segments connected on fewer than 2 ends). Fully-connected runs are left alone. Press Esc to exit.")));
            settings.Add(cleanupRow);
            cont.Add(settings);

            // Disable the settings group while the Designer Toolkit is loaded.
            if (BlueprintBuildersState.DesignerToolkitLoaded){
                // Disabling the whole group greys out the toggle and every drag button together.
                // Any exception from SetEnabled is swallowed so the tab still builds.
                try { settings.RootElement.SetEnabled(false); } catch { }
            }

            // Cancel-deconstruction tool, its own group: un-marks anything queued for demolition
            // inside a dragged box.
            cont.Add(new Label(Loc("Cancel Deconstruction")).Color(COLOR_HEADER).MarginTop(GAP));
            cont.Add(new Label(Loc("Accidentally marked a whole area for demolition? Drag a box over it to call off every pending deconstruction inside — buildings, belts and pipes stay where they are.")).Color(COLOR_NOTE));
            cont.Add(new Label(Loc("Hotkey: Shift+Alt+D")).Color(new ColorRgba(130, 200, 255)));
            var cancelDeconRow = new Row(GAP);
            var cancelDeconBtn = new ButtonText(Button.General, Loc("Cancel Deconstruction"),
                delegate { _manager.ActivateCancelDeconstruction(); });
            cancelDeconBtn.Tooltip(Loc("Closes this window. Drag a box on the world to cancel the deconstruction of everything inside it, exactly like clicking the cancel button on each one. Nothing is demolished and nothing is refunded — the work order is simply called off. Anything already fully demolished cannot be brought back. Tool stays active across drags — press Esc to exit."));
            cancelDeconRow.Add(cancelDeconBtn);
            cont.Add(cancelDeconRow);
            return cont;
        }

        private Column BuildVehicleMoverContent()
        {
            var cont = new Column(GAP).AlignItemsStretch();

            cont.Add(new Label(Loc("Select a vehicle type and drag to select vehicles on the map, then click a destination to move them.")).Color(new ColorRgba(180, 180, 180)));
            cont.Add(new Label(Loc("Picking a vehicle type includes all its fuel variants (Diesel, Battery, Hydrogen, Synthetic Diesel) — no need to pick each one separately.")).Color(new ColorRgba(150, 150, 150)));

            _dragVehicleIcon = new VehicleIcon()
                .OffsetFuelIconToSide()
                .Size(40.px())
                .Value(Option<DrivingEntityProto>.None);

            var pickerBtn = new DisplayRowWithButton(Button.General);
            pickerBtn.Row.Add(_dragVehicleIcon);
            new ProtoPickerPopup<DrivingEntityProto>(
                () => _manager.GetVehicleProtos(),
                (option) =>
                {
                    var optionIcon = new Icon(option, true, false).Size(60.px());
                    optionIcon.Tooltip(BuildVehicleFuelTooltip(option));
                    var optionBtn = new ButtonColumn(Button.Area, null).Add(styles =>
                    {
                        styles.StyleGroup().AlignItemsCenter().Padding(1.pt());
                    });
                    optionBtn.Add(optionIcon);
                    optionBtn.Add(new Label(option.Strings.Name).FontSize(13).TextCenterTop());
                    return new ProtoPickerOptionButton(optionBtn, 1);
                },
                (proto) =>
                {
                    _selectedDragProto = proto;
                    _dragVehicleIcon.Value(proto, playAnimation: true);
                    _dragVehicleIcon.Tooltip(BuildVehicleFuelTooltip(proto));
                },
                pickerBtn.Btn,
                Loc("Select vehicle type"),
                ProtoPickerConfig.Vehicles);
            cont.Add(pickerBtn);

            var dragBtnsRow = new Row(GAP);
            dragBtnsRow.Add(new ButtonText(Button.General, Loc("All Types"),
                delegate { SelectAllDragVehicleTypes(); }));
            dragBtnsRow.Add(new ButtonText(Button.Primary, Loc("Mass Vehicle Mover"),
                delegate() { _manager.ActivateDragTool(_selectedDragProto); }));
            var recoverBtn = new ButtonText(Button.Primary, Loc("Mass Recover"),
                delegate() { _manager.ActivateRecoverTool(_selectedDragProto); });
            recoverBtn.Tooltip(Loc("Closes this window. Drag a box on the world to recover every selected vehicle inside (sends them back to a depot). If no type is picked, recovers all vehicles in the box. Press Esc to exit."));
            dragBtnsRow.Add(recoverBtn);
            cont.Add(dragBtnsRow);

            // Keybind hint group for the vehicle tools, spaced with GAP_SMALL so the lines
            // read as one group.
            var keybindGroup = new Column(GAP_SMALL).AlignItemsStretch();
            keybindGroup.Add(MakeKeybindHintLabel("Mass Vehicle Mover (Shift+M)"));
            keybindGroup.Add(MakeKeybindHintLabel("Mass Recover (Shift+R)"));
            keybindGroup.Add(MakeKeybindHintLabel("Cycle vehicle types (Alt+T)"));
            keybindGroup.Add(MakeKeybindHintLabel("Reset to all vehicle types (Alt+A)"));
            cont.Add(keybindGroup);

            _dragStatusLabel = new Label(Loc("")).Color(COLOR_HEADER);
            cont.Add(_dragStatusLabel);

            // The status callback is installed only if the drag tool exists when this tab is
            // built. A tool created later gets no status label hookup from here.
            if (_manager.DragTool != null)
            {
                _manager.DragTool.OnStatusChanged = delegate (string status)
                {
                    if (_dragStatusLabel != null)
                        ((IComponentWithText)_dragStatusLabel).SetValue(LocalizationManager.CreateAlreadyLocalizedStr("UPP_status", status).AsFormatted);
                };
            }

            return cont;
        }

        // Switches the preview icon to the next available vehicle type (Alt+T while a drag
        // tool is active). After the last type it wraps back to all vehicle types.
        // Returns the newly chosen proto, or null when the cycle landed on the "all vehicles" state.
        public DrivingEntityProto CycleDragVehicleType()
        {
            List<DrivingEntityProto> protos = _manager.GetVehicleProtos();
            // With no vehicle types available the selection falls back to all types, and null is
            // returned.
            if (protos.Count == 0)
            {
                SelectAllDragVehicleTypes();
                return null;
            }

            // When nothing is selected current becomes -1, so the ++ below starts at index 0. A
            // selected proto no longer in the list also gives -1 and restarts at the first type.
            int current = _selectedDragProto == null ? -1 : protos.IndexOf(_selectedDragProto);
            current++;
            // Past the last type the cycle returns to the "all types" state instead of wrapping
            // straight to index 0. With 3 types the order is all, 0, 1, 2, all.
            if (current >= protos.Count)
            {
                SelectAllDragVehicleTypes();
                return null;
            }

            _selectedDragProto = protos[current];
            if (_dragVehicleIcon != null)
            {
                _dragVehicleIcon.Value(_selectedDragProto, playAnimation: true);
                _dragVehicleIcon.Tooltip(BuildVehicleFuelTooltip(_selectedDragProto));
            }

            return _selectedDragProto;
        }

        private static LocStrFormatted BuildVehicleFuelTooltip(DrivingEntityProto proto)
        {
            string name = proto.Strings.Name.TranslatedString;
            string note = ModTranslation.Get("Includes all fuel variants (Diesel, Battery, Hydrogen, Synthetic Diesel) of this vehicle.");
            // Each vehicle proto gets its own localization id built from its proto id, so tooltips
            // for different vehicles do not overwrite each other.
            return LocalizationManager.CreateAlreadyLocalizedStr("UPP_vfuelnote_" + proto.Id.Value, name + "\n\n" + note).AsFormatted;
        }

        // Compact cue line for keybind hints, with the font size pinned to 15.
        private static Label MakeKeybindHintLabel(string text)
        {
            var lab = new Label(Loc(text)).Color(COLOR_NOTE);
            lab.FontSize(15);
            return lab;
        }

        public void SelectAllDragVehicleTypes()
        {
            _selectedDragProto = null;
            if (_dragVehicleIcon != null)
            {
                _dragVehicleIcon.Value(Option<DrivingEntityProto>.None);
            }
        }

        public void RefreshToggles()
        {
            for (int i = 0; i < _levelToggles.Length; i++)
            {
                // Slot i holds level i - 19, the reverse of toggleIndex = level - minIndex in
                // BuildHeightFilterContent. This assumes every slot was filled when the tab was
                // built.
                _levelToggles[i].Value(HeightFilterState.IsLevelVisible(i - 19));
            }
        }

        // Refresh per-save category toggles. The toggles are rendered inverted: ON means
        // "Show", so each reflects !HideX.
        public void RefreshCategoryToggles()
        {
            if (_hideBuildingsToggle != null) _hideBuildingsToggle.Value(!CategoryFilterState.HideBuildings);
            if (_hideTreesToggle != null) _hideTreesToggle.Value(!CategoryFilterState.HideTrees);
            if (_hideOfficesToggle != null) _hideOfficesToggle.Value(!CategoryFilterState.HideOffices);
            if (_hideLiftsToggle != null) _hideLiftsToggle.Value(!CategoryFilterState.HideLifts);
            if (_hideSortersToggle != null) _hideSortersToggle.Value(!CategoryFilterState.HideSorters);
            if (_hideBalancersToggle != null) _hideBalancersToggle.Value(!CategoryFilterState.HideBalancers);
            if (_blueprintModeToggle != null) _blueprintModeToggle.Value(BlueprintBuildersState.BlueprintMode);
        }

        // --- Surplus Power tab ---------------------------------------------------

        private Column BuildSurplusPowerContent()
        {
            var cont = new Column(GAP).AlignItemsStretch();

            cont.Add(new Label(Loc("Override the surplus-power setting on every applicable building when placing a blueprint or pasting a copy. 'Default' leaves each building's saved setting alone.")).Color(new ColorRgba(180, 180, 180)));
            cont.Add(new Label(Loc("Hotkey: Ctrl+S cycles between modes.")).Color(new ColorRgba(130, 200, 255)));

            // Mode values: 0 = Default, 1 = Surplus ON, 2 = Surplus OFF. Unchecking a row passes
            // -1 to SelectSurplusMode.
            int mode = UtilitiesPPManager.SurplusBlueprintMode;
            cont.Add(MakeToggleRowWithRef("Default", mode == 0, out _surplusToggleDefault,
                val => SelectSurplusMode(val ? 0 : -1), "Keep each building's saved surplus setting from the blueprint."));
            cont.Add(MakeToggleRowWithRef("Surplus ON", mode == 1, out _surplusToggleOn,
                val => SelectSurplusMode(val ? 1 : -1), "Force every applicable building to consume only when there is surplus power."));
            cont.Add(MakeToggleRowWithRef("Surplus OFF", mode == 2, out _surplusToggleOff,
                val => SelectSurplusMode(val ? 2 : -1), "Force every applicable building to consume power normally (not surplus-only)."));

            // No Close button: this tab is embedded in the main UtilitiesWindow modal,
            // so a second Close would kill the entire window instead of just one tab.
            // Single Close at the bottom of UtilitiesWindow handles exit.
            return cont;
        }

        // Radio-style select: unchecking the active option keeps the current mode and the
        // refresh checks it again, so exactly one mode is always active.
        private void SelectSurplusMode(int requested)
        {
            // A negative request, which comes from unchecking a toggle, keeps the current mode.
            // The refresh then checks that toggle again, so the three toggles act as radio
            // buttons.
            int target = requested >= 0 ? requested : UtilitiesPPManager.SurplusBlueprintMode;
            _manager.SetSurplusBlueprintMode(target);
            RefreshSurplusToggles();
        }

        public void RefreshSurplusToggles()
        {
            int mode = UtilitiesPPManager.SurplusBlueprintMode;
            if (_surplusToggleDefault != null) _surplusToggleDefault.Value(mode == 0);
            if (_surplusToggleOn != null) _surplusToggleOn.Value(mode == 1);
            if (_surplusToggleOff != null) _surplusToggleOff.Value(mode == 2);
        }

        // --- Efficiency overlay tab ---------------------------------------------

        // Refresh the per-save enable toggle (used after the overlay key is pressed).
        public void RefreshEfficiencyToggle()
        {
            if (_efficiencyToggle != null) _efficiencyToggle.Value(EfficiencyOverlayState.Enabled);
        }

        // Option row: toggle followed by its label, spaced by OPTIONS_GAP. The tooltip, if
        // given, goes on the label.
        private Row MakeToggleRowWithRef(string text, bool initialValue, out Toggle toggleRef, Action<bool> onChanged, string tooltip = null)
        {
            var row = new Row(OPTIONS_GAP).AlignItemsCenter();
            var toggle = new Toggle(true);
            toggle.Value(initialValue);
            toggle.OnValueChanged(onChanged);
            row.Add(toggle);
            var label = new Label(Loc(text)).Color(COLOR_NOTE);
            if (tooltip != null) label.Tooltip(Loc(tooltip));
            row.Add(label);
            toggleRef = toggle;
            return row;
        }

        private Column BuildWindowsContent()
        {
            var cont = new Column(GAP).AlignItemsStretch().Fill();

            cont.Add(new Label(Loc("Remember where you drag building windows so the position survives a save reload. Without this, the game resets every window to the center of the screen on load.")).Color(new ColorRgba(180, 180, 180)));
            cont.Add(new Label(Loc("Saved per save game. Drag a building window once, save the game — next time you load the save it opens at the dragged position.")).Color(new ColorRgba(130, 200, 255)));

            var toggleRow = new Row(OPTIONS_GAP).AlignItemsCenter();
            _windowPositionsToggle = new Toggle(true);
            _windowPositionsToggle.Value(WindowPositionPersistence.IsEnabled);
            _windowPositionsToggle.OnValueChanged(val => { WindowPositionPersistence.IsEnabled = val; });
            toggleRow.Add(_windowPositionsToggle);
            toggleRow.Add(new Label(Loc("Remember window positions across save reload")).Color(COLOR_NOTE));
            cont.Add(toggleRow);

            // LocFmt caches by the formatted text, so each distinct count gets its own registered
            // string the first time it is shown.
            _windowPositionsCount = new Label(LocFmt("Positions saved: {0}", WindowPositionPersistence.Count)).Color(COLOR_HEADER);
            cont.Add(_windowPositionsCount);

            var buttonRow = new Row(GAP);
            buttonRow.Add(new ButtonText(Button.General, Loc("Clear all saved positions"),
                () => { WindowPositionPersistence.ClearAll(); RefreshWindowPositionsCount(); }));
            cont.Add(buttonRow);

            // Decorative image filling the bottom of the Windows tab, loaded from the embedded
            // Feelsgood.png resource, shown at 75% of its native size and aligned bottom-right.
            var feelsgoodTex = LoadFeelsgoodTexture();
            if (feelsgoodTex != null)
            {
                // The image is shown at 75% of its pixel size, e.g. a 400x300 texture displays at
                // 300x225, with fractions truncated.
                int feelsgoodWidth = (int)(feelsgoodTex.width * 0.75f);
                int feelsgoodHeight = (int)(feelsgoodTex.height * 0.75f);
                // FlexGrow plus AlignItemsEnd pushes the image to the bottom of the tab's
                // remaining height.
                var feelsgoodRow = new Row().Fill().FlexGrow(1f).AlignItemsEnd();
                feelsgoodRow.Add(new Img(feelsgoodTex).Width(feelsgoodWidth.px()).Height(feelsgoodHeight.px()).MarginLeft(Px.Auto));
                cont.Add(feelsgoodRow);
            }
            return cont;
        }

        private Column BuildEfficiencyOverlayContent()
        {
            var col = new Column(GAP).AlignItemsStretch();
            col.Add(new Label(Loc("Floating labels above every machine show its live operating efficiency. Useful for spotting starved, blocked, or under-powered buildings at a glance.")).Color(new ColorRgba(180, 180, 180)));
            col.Add(new Label(Loc("Default colors: green = running well, amber = slowing down, red = stalled, gray = paused. Customize any state's color below.")).Color(new ColorRgba(130, 200, 255)));
            col.Add(new Label(Loc("Hotkey: Ctrl+E toggles the efficiency overlay on or off.")).Color(new ColorRgba(130, 200, 255)));

            var enableRow = MakeToggleRowWithRef("Show machine efficiency overlay",
                EfficiencyOverlayState.Enabled, out _efficiencyToggle,
                val => EfficiencyOverlayState.SetEnabled(val),
                "Toggle the floating efficiency labels above every machine in the world.");
            col.Add(enableRow);

            // Slider-based controls in integer percentages:
            //   Background transparency: 0..100 %
            //   Number size:             50..300 %
            //   Background size:         50..300 %
            _bgAlphaSlider = BuildEfficiencySlider(col, "Background transparency",
                0, 100, EfficiencyOverlayState.BgAlphaPct,
                v => EfficiencyOverlayState.SetBgAlpha(v));
            _textSizeSlider = BuildEfficiencySlider(col, "Number size",
                50, 300, EfficiencyOverlayState.TextSizePct,
                v => EfficiencyOverlayState.SetTextSize(v));
            _bgSizeSlider = BuildEfficiencySlider(col, "Background size",
                50, 300, EfficiencyOverlayState.BgSizePct,
                v => EfficiencyOverlayState.SetBgSize(v));

            // One row per state with a clickable color swatch, plus the color picker and
            // reset buttons.
            BuildStateColorsSection(col);

            return col;
        }

        private void BuildStateColorsSection(Column col)
        {
            col.Add(new Label(Loc("State label colors")).Color(COLOR_HEADER).MarginTop(GAP));
            col.Add(new Label(Loc("Click a state, then pick a color below. Defaults match the original color scheme.")).Color(new ColorRgba(180, 180, 180)));

            _slotSwatches.Clear();
            // Editing always starts on the first slot whenever the section is rebuilt, and the
            // caption below is built to match.
            _selectedColorSlot = COLOR_SLOTS[0].Key;
            foreach (var (key, label) in COLOR_SLOTS)
            {
                // The key is copied so each swatch's click handler selects its own slot.
                string capturedSlot = key;
                var swatchRow = new Row(GAP).AlignItemsCenter();
                var swatch = new Button(Button.None, delegate { SelectColorSlot(capturedSlot); })
                    .Background(EfficiencyColorState.Get(key))
                    .Size(24.px());
                _slotSwatches[key] = swatch;
                swatchRow.Add(swatch);

                var labelObj = new Label(Loc(label)).Color(COLOR_NOTE);
                swatchRow.Add(labelObj);

                col.Add(swatchRow);
            }

            var editingRow = new Row(GAP).AlignItemsCenter().MarginTop(GAP_SMALL);
            _editingLabel = new Label(LocFmt("Editing: {0}", ModTranslation.Get(COLOR_SLOTS[0].Label))).Color(COLOR_HEADER);
            editingRow.Add(_editingLabel);

            // The palette button's callback needs its own RootElement for positioning, so the
            // variable is declared first and assigned after the button exists. The null check
            // covers a click before assignment.
            VisualElement mixAnchor = null;
            var paletteBtn = new ButtonIcon(Button.General,
                "Assets/Unity/UserInterface/General/ColorPalette.svg",
                delegate { if (mixAnchor != null) ShowEfficiencyColorPopup(mixAnchor); });
            mixAnchor = paletteBtn.RootElement;
            paletteBtn.Tooltip(Loc("Mix your own color with the red, green and blue sliders instead of using the preset colors above. It is applied to the state you are editing."));
            editingRow.Add(paletteBtn);
            col.Add(editingRow);

            var resetRow = new Row(GAP);
            resetRow.Add(new ButtonText(Button.General, Loc("Reset all colors to default"), () =>
            {
                EfficiencyColorState.ResetAll();
                // The reset refreshes every swatch from the state, but the mix sliders keep their
                // values until another slot is selected.
                foreach (var (key, _) in COLOR_SLOTS)
                {
                    if (_slotSwatches.TryGetValue(key, out var swatch))
                        swatch.Background(EfficiencyColorState.Get(key));
                }
            }).Tooltip(Loc("Reset every state's label color back to its default.")));
            col.Add(resetRow);
        }

        // Close the color popup if it's open: removes it from the hierarchy and clears the
        // slider sync handle so no callback reaches a removed popup.
        public void CloseEfficiencyColorPopup()
        {
            // Calling this is harmless when no popup is open. Clearing _syncMixControls keeps
            // SelectColorSlot from driving sliders of a removed popup.
            if (_colorPopup == null) return;
            _colorPopup.RemoveFromHierarchy();
            _colorPopup = null;
            _syncMixControls = null;
        }

        // Inline UIElements popup placed just below the anchor element (the palette button)
        // in window coordinates. Holds the preset palette grid plus a mix-your-own-color
        // section (three sliders and a live preview swatch). Closes when a preset swatch or
        // Apply is clicked, or on Close. It does not take focus, so game hotkeys keep working.
        private void ShowEfficiencyColorPopup(VisualElement anchor)
        {
            // Only one popup exists at a time; opening again replaces the old one.
            CloseEfficiencyColorPopup();

            var popup = new VisualElement();
            _colorPopup = popup;
            popup.style.position = UnityEngine.UIElements.Position.Absolute;

            // worldBound rects are in panel space, so subtracting the window root's origin gives
            // coordinates relative to RootElement, where the popup is added. The +4 leaves a small
            // gap under the button.
            var anchorWorldRect = anchor.worldBound;
            var rootWorldPos = RootElement.worldBound;
            popup.style.left = anchorWorldRect.x - rootWorldPos.x;
            popup.style.top = anchorWorldRect.yMax - rootWorldPos.y + 4;

            // Custom decorated frame: dark fill, thin gray border, rounded corners. Looks
            // like a small floating tooltip rather than the fat modal-window border.
            popup.style.backgroundColor = new StyleColor(new UnityEngine.Color(0.110f, 0.129f, 0.153f, 0.97f));
            popup.style.borderLeftWidth = popup.style.borderRightWidth = popup.style.borderTopWidth = popup.style.borderBottomWidth = 1f;
            popup.style.borderLeftColor = popup.style.borderRightColor = popup.style.borderTopColor = popup.style.borderBottomColor = new StyleColor(new UnityEngine.Color(0.353f, 0.373f, 0.412f, 1.0f));
            popup.style.borderTopLeftRadius = popup.style.borderTopRightRadius = popup.style.borderBottomLeftRadius = popup.style.borderBottomRightRadius = 5f;
            popup.style.paddingTop = popup.style.paddingBottom = 10f;
            popup.style.paddingLeft = popup.style.paddingRight = 10f;

            var heading = new UnityEngine.UIElements.Label();
            heading.text = ModTranslation.Get("State label colors");
            heading.style.color = new StyleColor(new UnityEngine.Color(0.863f, 0.882f, 0.902f));
            heading.style.fontSize = 13f;
            heading.style.unityFontStyleAndWeight = new StyleEnum<FontStyle>(FontStyle.Bold);
            heading.style.marginBottom = 8f;
            popup.Add(heading);

            // Palette rows of 8: the 16 preset colors make exactly two rows, and the inner bound
            // also stops a short final row.
            for (int r = 0; r < COLOR_PALETTE.Length; r += 8)
            {
                var rowEl = new VisualElement();
                rowEl.style.flexDirection = new StyleEnum<FlexDirection>(FlexDirection.Row);
                rowEl.style.marginBottom = 4f;
                for (int c = r; c < r + 8 && c < COLOR_PALETTE.Length; c++)
                {
                    var pickedColor = COLOR_PALETTE[c];
                    var sw = new VisualElement();
                    sw.style.width = 30f;
                    sw.style.height = 30f;
                    sw.style.marginRight = 4f;
                    sw.style.backgroundColor = new StyleColor(new UnityEngine.Color(pickedColor.R / 255f, pickedColor.G / 255f, pickedColor.B / 255f));
                    sw.style.borderTopLeftRadius = sw.style.borderTopRightRadius = sw.style.borderBottomLeftRadius = sw.style.borderBottomRightRadius = 4f;
                    sw.style.borderLeftWidth = sw.style.borderRightWidth = sw.style.borderTopWidth = sw.style.borderBottomWidth = 1f;
                    sw.style.borderLeftColor = sw.style.borderRightColor = sw.style.borderTopColor = sw.style.borderBottomColor = new StyleColor(new UnityEngine.Color(0f, 0f, 0f, 0.35f));
                    // The color is copied into a per-swatch local for the click callback.
                    var picked = pickedColor;
                    // The color is applied before the popup closes; the popup does not need to
                    // stay open for it.
                    sw.RegisterCallback<ClickEvent>(_ => { OnPaletteColorPicked(picked); CloseEfficiencyColorPopup(); });
                    rowEl.Add(sw);
                }
                popup.Add(rowEl);
            }

            var divider = new VisualElement();
            divider.style.height = 2f;
            divider.style.marginTop = 8f;
            divider.style.marginBottom = 8f;
            divider.style.backgroundColor = new StyleColor(new UnityEngine.Color(1f, 1f, 1f, 0.14f));
            popup.Add(divider);

            BuildColorMixerSection(popup);

            var bottomRow = new VisualElement();
            bottomRow.style.flexDirection = new StyleEnum<FlexDirection>(FlexDirection.Row);
            bottomRow.style.justifyContent = new StyleEnum<Justify>(Justify.FlexEnd);
            bottomRow.style.marginTop = 6f;

            var closeLabel = new UnityEngine.UIElements.Label();
            closeLabel.text = ModTranslation.Get("Close");
            closeLabel.style.color = new StyleColor(new UnityEngine.Color(0.667f, 0.686f, 0.725f));
            closeLabel.style.fontSize = 12f;
            closeLabel.RegisterCallback<ClickEvent>(_ => CloseEfficiencyColorPopup());
            bottomRow.Add(closeLabel);

            popup.Add(bottomRow);

            RootElement.Add(popup);
        }

        // R / G / B sliders, each with an editable number field, plus a live preview swatch
        // and an Apply button for the custom color mixer. Starts from the color of the state
        // being edited.
        private void BuildColorMixerSection(VisualElement host)
        {
            // The mixer starts from the selected slot's stored color, so Apply without moving a
            // slider writes back the same color.
            var initial = EfficiencyColorState.Get(_selectedColorSlot);
            _mixR = initial.R;
            _mixG = initial.G;
            _mixB = initial.B;

            var section = new Column(GAP_SMALL);
            _mixSection = section.RootElement;

            var rowsRow = new Row(GAP).AlignItemsCenter();

            var channelSliders = new Column(GAP_SMALL)
            {
                RootElement = { style = { flexShrink = 0f, width = 330f } }
            };

            // Preview uses rounded corners and a thin light border like the preset swatches.
            var preview = new VisualElement();
            preview.style.width = 56f;
            preview.style.height = 56f;
            preview.style.backgroundColor = new StyleColor(new UnityEngine.Color(_mixR / 255f, _mixG / 255f, _mixB / 255f));
            preview.style.borderTopLeftRadius = preview.style.borderTopRightRadius = preview.style.borderBottomLeftRadius = preview.style.borderBottomRightRadius = 4f;
            preview.style.borderLeftWidth = preview.style.borderRightWidth = preview.style.borderTopWidth = preview.style.borderBottomWidth = 2f;
            preview.style.borderLeftColor = preview.style.borderRightColor = preview.style.borderTopColor = preview.style.borderBottomColor = new StyleColor(new UnityEngine.Color(1f, 1f, 1f, 0.45f));
            _mixPreview = preview;

            Action refreshPreview = () => preview.style.backgroundColor = new StyleColor(
                new UnityEngine.Color(_mixR / 255f, _mixG / 255f, _mixB / 255f));

            int lineupLabelWidthPx = 18;

            // The setters are filled through the out parameters of MakeChannelSlider, so
            // _syncMixControls must only be built after all three calls.
            Action<int> setR = null, setG = null, setB = null;

            channelSliders.RootElement.Add(MakeChannelSlider("R", lineupLabelWidthPx, _mixR,
                v => { _mixR = v; refreshPreview(); }, out setR));
            channelSliders.RootElement.Add(MakeChannelSlider("G", lineupLabelWidthPx, _mixG,
                v => { _mixG = v; refreshPreview(); }, out setG));
            channelSliders.RootElement.Add(MakeChannelSlider("B", lineupLabelWidthPx, _mixB,
                v => { _mixB = v; refreshPreview(); }, out setB));

            _syncMixControls = c =>
            {
                _mixR = c.R; _mixG = c.G; _mixB = c.B;
                setR(c.R); setG(c.G); setB(c.B);
                refreshPreview();
            };

            rowsRow.Add(channelSliders);
            rowsRow.RootElement.Add(preview);
            section.Add(rowsRow);
            // Mix values are kept within 0..255 by MakeChannelSlider, so the byte casts do not
            // wrap. Alpha is always fully opaque.
            var applyBtn = new ButtonText(Button.Primary, Mafi.Core.Tr.ApplyChanges.AsFormatted, () =>
            {
                OnPaletteColorPicked(new ColorRgba((byte)_mixR, (byte)_mixG, (byte)_mixB, 255));
                CloseEfficiencyColorPopup();
            });
            section.Add(applyBtn);

            host.Add(section.RootElement);
        }

        // One color channel: a 0..255 slider and a number field kept in sync. Both commit
        // through one path that clamps the value and reports changes; setExternally updates
        // both without reporting.
        private VisualElement MakeChannelSlider(string channel, int lineupLabelWidthPx, int startValue,
            Action<int> onChanged, out Action<int> setExternally)
        {
            // last is the single stored channel value shared by the slider, the field and the
            // setter. Commit compares against it to suppress repeated reports.
            int last = Mathf.Clamp(startValue, 0, 255);

            var row = new Row(GAP_SMALL).AlignItemsCenter();
            row.RootElement.style.width = new StyleLength(new Length(100, LengthUnit.Percent));
            var slider = new Slider()
                .Range(0, 255)
                .Label(Loc(channel))
                .LabelWidth(lineupLabelWidthPx.px())
                .ValueFormatter(Option<Func<Percent, LocStrFormatted>>.Create((Percent v) => Loc("")));
            slider.Value(last);
            slider.RootElement.style.flexGrow = 1f;
            slider.RootElement.style.flexShrink = 1f;
            slider.RootElement.style.minWidth = 190f;

            var field = new TextField();
            field.RootElement.style.flexGrow = 0;
            // Width sized in px to fit the 3-digit RGB value plus the Mafi border+padding.
            field.RootElement.style.width = 62f;

            var tf =field.RootElement.Q<UnityEngine.UIElements.TextField>();
            tf.SetValueWithoutNotify(last.ToString());

           
            Action<int, bool> commit = (value, fromField) =>
            {
                int clampedValue = Mathf.Clamp(value, 0, 255);
                // When the value is unchanged nothing is reported. A slider drag still rewrites
                // the field in case it showed stale text.
                if (clampedValue == last)
                {
                    if (!fromField) tf.SetValueWithoutNotify(clampedValue.ToString());
                    return;
                }
                last = clampedValue;
                // Each source updates only the other control, so no change handler loops back. The
                // slider update from the field still raises OnValueChanged, which then ends at the
                // equality check.
                if (!fromField)
                {
                    tf.SetValueWithoutNotify(clampedValue.ToString());
                }
                else
                {
                    slider.Value(clampedValue);
                }
                onChanged(clampedValue);
            };

            slider.OnValueChanged((oldVal, newVal) =>
            {
                int clampedValue = Mathf.Clamp(Mathf.RoundToInt(newVal), 0, 255);
                // Keep the Slider normalized value tied to the integer channel.
                if (Mathf.Abs(newVal - clampedValue) > 0.001f) slider.Value(clampedValue);
                commit(clampedValue, false);
            });

            // Focusing the field selects its whole number; a typed value commits on focus out.
            tf.RegisterCallback<FocusInEvent>(ignored =>
            {
                // SelectAll is deferred to the next scheduler tick, so the focus handling that
                // follows does not undo the selection.
                tf.schedule.Execute(() => tf.SelectAll());
            });

            tf.RegisterCallback<FocusOutEvent>(ignored =>
            {
                // Text that does not parse is dropped, and the field is always reset to the stored
                // value. Typing 300 is clamped to 255 and "abc" brings back the previous number.
                if (int.TryParse(tf.value, out int typed)) commit(typed, true);
                tf.SetValueWithoutNotify(last.ToString());
            });

            // External updates set last first, so the slider event they raise matches last and
            // onChanged is not called.
            setExternally = v =>
            {
                int clampedValue = Mathf.Clamp(v, 0, 255);
                last = clampedValue;
                slider.Value(clampedValue);
                tf.SetValueWithoutNotify(clampedValue.ToString());
            };

            row.Add(slider);
            row.Add(field);
            return row.RootElement;
        }

        // Show which slot we're now editing. Called by the state swatch buttons so the
        // "Editing: …" caption stays accurate. _syncMixControls pulls the slot's current
        // color into the sliders when the popup is open.
        private void SelectColorSlot(string slot)
        {
            _selectedColorSlot = slot;
            _syncMixControls?.Invoke(EfficiencyColorState.Get(slot));
            // An unknown slot key is shown as the raw key in the caption.
            string label = slot;
            foreach (var (k, l) in COLOR_SLOTS) { if (k == slot) { label = l; break; } }
            if (_editingLabel != null)
                ((IComponentWithText)_editingLabel).SetValue(LocFmt("Editing: {0}", ModTranslation.Get(label)));
        }

        // Apply a picked color to the currently-selected slot and recolor the corresponding
        // swatch. Called by the popup's palette swatches and by the mixer's Apply button.
        private void OnPaletteColorPicked(ColorRgba color)
        {
            // Nothing is applied while no slot is selected.
            if (string.IsNullOrEmpty(_selectedColorSlot)) return;
            EfficiencyColorState.Set(_selectedColorSlot, color);
            if (_slotSwatches.TryGetValue(_selectedColorSlot, out var swatch))
            {
                swatch.Background(color);
            }
        }

        // --- Efficiency slider helper ----------------------------------------------
        // Single-fill helper used by the Transparency / Number size / Background size controls.
        private Slider BuildEfficiencySlider(
            Column col,
            string label,
            int min,
            int max,
            int initial,
            Action<int> onChanged)
        {
            var slider = new Slider()
                .Range(min, max)
                .Label(Loc(label))
                .LabelWidth(new Px(170f))
                .ValueFormatter(Option<Func<Percent, LocStrFormatted>>
                    .Create((Percent v) => Loc(Mathf.RoundToInt(min + (v.ToFloat() * (max - min))).ToString() + "%")));
            slider.Value(Mathf.Clamp(initial, min, max));
            slider.RootElement.style.width = new StyleLength(new Length(100, LengthUnit.Percent));
            var lastStored = Mathf.Clamp(initial, min, max);
            slider.OnValueChanged((_oldVal, newVal) =>
            {
                int clampedValue = Mathf.Clamp(Mathf.RoundToInt(newVal), min, max);
                // A value that rounds to the one already stored only snaps the slider back to the
                // integer and does not call onChanged, so small moves within one step do not
                // trigger saves.
                if (clampedValue == lastStored)
                {
                    if (Mathf.Abs(newVal - clampedValue) > 0.001f) slider.Value(clampedValue);
                    return;
                }
                lastStored = clampedValue;
                // The slider is snapped to the integer before onChanged runs, and the handler that
                // re-enters then matches lastStored and returns.
                slider.Value(clampedValue);
                onChanged(clampedValue);
            });
            col.Add(slider);
            return slider;
        }

        // Sync the efficiency controls, state swatches and window-position toggle with the
        // live state.
        public void RefreshProfileUi()
        {
            // Stored values are clamped to each slider's range before display. The sliders' own
            // lastStored is not updated here.
            if (_bgAlphaSlider != null) _bgAlphaSlider.Value(Mathf.Clamp(EfficiencyOverlayState.BgAlphaPct, 0, 100));
            if (_textSizeSlider != null) _textSizeSlider.Value(Mathf.Clamp(EfficiencyOverlayState.TextSizePct, 50, 300));
            if (_bgSizeSlider != null) _bgSizeSlider.Value(Mathf.Clamp(EfficiencyOverlayState.BgSizePct, 50, 300));
            foreach (var (key, _) in COLOR_SLOTS)
            {
                if (_slotSwatches.TryGetValue(key, out var swatch))
                {
                    swatch.Background(EfficiencyColorState.Get(key));
                }
            }
            if (_windowPositionsToggle != null) _windowPositionsToggle.Value(WindowPositionPersistence.IsEnabled);
        }

        // Reads the embedded UtilitiesPP.Feelsgood.png and decodes it through
        // UnityEngine.ImageConversion.LoadImage, resolved by reflection because that module
        // is not referenced. The result is cached; a failure is not retried.
        private static Texture2D LoadFeelsgoodTexture()
        {
            // A successful load is returned from the static cache. After one failed attempt the
            // method always returns null for the rest of the session.
            if (s_feelsgoodTexture != null) return s_feelsgoodTexture;
            if (s_feelsgoodLoadAttempted) return null;
            s_feelsgoodLoadAttempted = true;
            try
            {
                using (Stream st = typeof(UtilitiesWindow).Assembly.GetManifestResourceStream("UtilitiesPP.Feelsgood.png"))
                {
                    if (st == null) return null;
                    // A single Read call is assumed to fill the buffer with the whole embedded
                    // resource.
                    byte[] bytes = new byte[st.Length];
                    st.Read(bytes, 0, bytes.Length);

                    // Pre-allocate a 2x2 RGBA32 texture without mipmaps; LoadImage replaces
                    // its size with the decoded PNG's.
                    var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    Type imgConv = null;
                    // The first loaded assembly that defines UnityEngine.ImageConversion is used.
                    foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        imgConv = asm.GetType("UnityEngine.ImageConversion");
                        if (imgConv != null) break;
                    }
                    if (imgConv == null) return null;
                    // The two-argument LoadImage(Texture2D, byte[]) overload is picked explicitly
                    // so the lookup is not ambiguous.
                    MethodInfo loadImage = imgConv.GetMethod("LoadImage",
                        BindingFlags.Public | BindingFlags.Static,
                        null, new Type[] { typeof(Texture2D), typeof(byte[]) }, null);
                    if (loadImage == null) return null;
                    // The texture is cached even if decoding fails inside LoadImage; only thrown
                    // exceptions and missing types or methods lead to null.
                    loadImage.Invoke(null, new object[] { tex, bytes });
                    s_feelsgoodTexture = tex;
                    return tex;
                }
            }
            catch { return null; }
        }

       
        public void RefreshWindowPositionsCount()
        {
            if (_windowPositionsCount == null) return;
            ((IComponentWithText)_windowPositionsCount).SetValue(LocFmt("Positions saved: {0}", WindowPositionPersistence.Count));
        }

        // --- Localization helpers -------------------------------------------------
        // Text is translated through ModTranslation, registered once under a fresh "UPP_" id
        // via CreateAlreadyLocalizedStr and cached by its translated text.
        private static LocStrFormatted LocFmt(string template, params object[] args)
        {
            string translated = ModTranslation.GetFmt(template, args);
            // The cache is keyed by translated text, so identical text from different templates
            // shares one registered id.
            if (s_locCache.TryGetValue(translated, out var cached)) return cached;

            // Ids are minted in first-use order and the counter is never reset, so the same text
            // can get different ids in different sessions.
            string s = "UPP_" + s_locCounter++;
            var localized = LocalizationManager.CreateAlreadyLocalizedStr(s, translated).AsFormatted;
            s_locCache[translated] = localized;
            return localized;
        }

        /// <summary>
        /// Same as LocFmt without format arguments, sharing the same cache and counter.
        /// </summary>
        private static LocStrFormatted Loc(string text)
        {
            string translated = ModTranslation.Get(text);
            if (s_locCache.TryGetValue(translated, out var cached)) return cached;

            string s = "UPP_" + s_locCounter++;
            var localized = LocalizationManager.CreateAlreadyLocalizedStr(s, translated).AsFormatted;
            s_locCache[translated] = localized;
            return localized;
        }
    }
}
