/*
 * Coordinates a set of box-drag map tools and a settings window. The constructor replaces any old
 * ticker with a persistent Unity ticker object, builds four tools that share one drag renderer and
 * select cursor, and registers the window as an OverlordHub tab with profile callbacks. The window
 * calls the Activate methods, which close the hub and start a tool; the three box tools also put
 * this object on top as the Esc handler and show a persistent banner through the ticker. OnEscape
 * later deactivates the active box tool, and each box tool's OnExit clears the banner and asks for
 * the window to reopen on the next frame. SaveProfile and LoadProfile write and read static
 * settings held by several state classes, using a sectioned key=value text file, then report
 * through ticker toasts and refresh the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mafi;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Blueprints;
using Mafi.Core.Entities.Dynamic;
using Mafi.Core.Entities.Static;
using Mafi.Core.Terrain;
using HarmonyLib;
using Mafi.Core.Input;
using Mafi.Core.Prototypes;
using Mafi.Core.Vehicles;
using Mafi.Unity;
using Mafi.Unity.Ui.Hud;
using Mafi.Unity.UiStatic;
using Mafi.Unity.UiStatic.Cursors;
using Mafi.Unity.UiToolkit.Library;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Core;
using UnityEngine;
using UnityEngine.UIElements;
using Mafi.Unity.Ui.Library;
using Mafi.Unity.UiToolkit;
using CyleRio.Overlord;

namespace UtilitiesPP
{
    /// <summary>
    /// Implements IRootEscapeHandler so that, while registered, it can consume Esc presses to exit
    /// a box tool; EnsureEscHandlerOnTop adds the registration and OnEscape removes it.
    /// </summary>
    public class UtilitiesPPManager : IRootEscapeHandler
    {
        private readonly EntitiesManager _entitiesManager;
        private readonly HudController _hudController;
        private readonly UiRoot _uiRoot;
        private readonly IRootEscapeManager _escapeManager;
        private readonly VehiclesManager _vehiclesManager;
        private readonly IInputScheduler _inputScheduler;
        private readonly UpgradesManager _upgradesManager;
        private readonly UnlockedProtosDb _unlockedProtosDb;
        private readonly BlueprintsLibrary _blueprintsLibrary;
        private readonly ConfigSerializationContext _configContext;
        /// <summary>
        /// Read-only accessors let UtilitiesWindow, which receives this manager, reach the services
        /// and tools it needs.
        /// </summary>
        public UnlockedProtosDb UnlockedProtos { get { return _unlockedProtosDb; } }
        public BlueprintsLibrary BlueprintsLibrary { get { return _blueprintsLibrary; } }
        public ConfigSerializationContext ConfigContext { get { return _configContext; } }
        private UtilitiesWindow _window;
        /// <summary>
        /// True from EnsureEscHandlerOnTop until OnEscape clears the registration, so OnEscape only
        /// clears a handler it added.
        /// </summary>
        private bool _escRegistered = false;
        /// <summary>
        /// Frame in which a box tool was last activated; OnEscape ignores tools activated in the
        /// current frame, so an Esc handled in that same frame does not close the tool just opened.
        /// </summary>
        private int _openFrame;
        /// <summary>
        /// Each tool is created once in the constructor and is only exposed read-only afterwards.
        /// </summary>
        private VehicleDragTool _dragTool;
        private BuildingDragTool _buildingDragTool;
        private BeltPipeCleanupTool _cleanupTool;
        private CancelDeconstructionTool _cancelDeconstructionTool;

        public VehicleDragTool DragTool { get { return _dragTool; } }
        public BuildingDragTool BuildingDragTool { get { return _buildingDragTool; } }
        public BeltPipeCleanupTool CleanupTool { get { return _cleanupTool; } }
        public CancelDeconstructionTool CancelDeconstructionTool { get { return _cancelDeconstructionTool; } }
        public UtilitiesWindow Window { get { return _window; } }
        public UiRoot UiRoot { get { return _uiRoot; } }
        public HudController HudController { get { return _hudController; } }

        // Accepted values are 0, 1 and 2.
        public static int SurplusBlueprintMode = 0;
        /// <summary>
        /// Values outside 0 to 2 are ignored and the previous mode is kept; for example,
        /// SetSurplusBlueprintMode(3) changes nothing. The field is static, so every manager
        /// instance shares it.
        /// </summary>
        public void SetSurplusBlueprintMode(int mode)
        {
            if (mode < 0 || mode > 2) return;
            SurplusBlueprintMode = mode;
        }

        /// <summary>
        /// Fixed profile path under the user's application-data folder, ending in default.txt;
        /// SaveProfile creates the folders on demand.
        /// </summary>
        private static readonly string UtilitiesProfileFile = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Captain of Industry", "Bradelin++ Saved settings", "Profiles", "Utilities++", "default.txt");

        /// <summary>
        /// Stores the services, then builds the ticker, the tools and the window in that order. The
        /// tool callbacks capture the ticker, and the tab and profile registrations capture _window
        /// and this, so those must exist first. terrainManager and cursorManager are used only here
        /// and are not kept in fields.
        /// </summary>
        public UtilitiesPPManager(
            EntitiesManager entitiesManager,
            HudController hudController,
            UiRoot uiRoot,
            IRootEscapeManager escapeManager,
            VehiclesManager vehiclesManager,
            IInputScheduler inputScheduler,
            TerrainManager terrainManager,
            UpgradesManager upgradesManager,
            CursorManager cursorManager,
            UnlockedProtosDb unlockedProtosDb,
            BlueprintsLibrary blueprintsLibrary,
            ConfigSerializationContext configContext)
        {
            _blueprintsLibrary = blueprintsLibrary;
            _configContext = configContext;
            _entitiesManager = entitiesManager;
            _hudController = hudController;
            _uiRoot = uiRoot;
            _escapeManager = escapeManager;
            _vehiclesManager = vehiclesManager;
            _inputScheduler = inputScheduler;
            _upgradesManager = upgradesManager;
            _unlockedProtosDb = unlockedProtosDb;

            // Destroy any existing ticker before adding a new one.
            try
            {
                // Loops because Find returns one match at a time. DestroyImmediate removes the
                // object at once, so the next Find cannot return the same object again; a deferred
                // Destroy would keep it findable and the loop would never end. Any exception
                // quietly ends the cleanup.
                GameObject existingTicker;
                while ((existingTicker = GameObject.Find("UtilitiesPP_Ticker")) != null)
                    UnityEngine.Object.DestroyImmediate(existingTicker);
            }
            catch (Exception) { }

            // DontDestroyOnLoad keeps the ticker across scene loads, which is why older tickers
            // are removed above before this one is made.
            GameObject tickerGo = new GameObject("UtilitiesPP_Ticker");
            UnityEngine.Object.DontDestroyOnLoad(tickerGo);
            UtilitiesPPTicker ticker = tickerGo.AddComponent<UtilitiesPPTicker>();
            ticker.Manager = this;

            // The rectangle renderer lives on the ticker object, and it and the select-area cursor
            // are shared by all four tools.
            DragRectRenderer dragRenderer = tickerGo.AddComponent<DragRectRenderer>();
            Cursoor selectAreaCursor = cursorManager.RegisterCursor(CursorsStyles.SelectArea);
            _dragTool = new VehicleDragTool(_vehiclesManager, _inputScheduler, dragRenderer, terrainManager, selectAreaCursor);
            _buildingDragTool = new BuildingDragTool(_entitiesManager, _upgradesManager, dragRenderer, selectAreaCursor);
            // When a box tool exits, it drops its banner and asks the ticker to reopen the window
            // on the next frame rather than now.
            _buildingDragTool.OnExit = delegate()
            {
                ticker.ClearPersistentBanner();
                ticker.RequestWindowReopenNextFrame();
            };
            // Status messages become 1.5-second toasts; null or empty messages produce nothing.
            // The other two box tools use the same exit and status callbacks.
            _buildingDragTool.OnStatusChanged = delegate(string msg)
            {
                if (!string.IsNullOrEmpty(msg))
                    ticker.ShowToastPublic(msg, 1.5f);
            };
            _cleanupTool = new BeltPipeCleanupTool(_entitiesManager, dragRenderer, selectAreaCursor);
            _cleanupTool.OnExit = delegate()
            {
                ticker.ClearPersistentBanner();
                ticker.RequestWindowReopenNextFrame();
            };
            _cleanupTool.OnStatusChanged = delegate(string msg)
            {
                if (!string.IsNullOrEmpty(msg))
                    ticker.ShowToastPublic(msg, 1.5f);
            };
            _cancelDeconstructionTool = new CancelDeconstructionTool(_entitiesManager, _inputScheduler, dragRenderer, selectAreaCursor);
            _cancelDeconstructionTool.OnExit = delegate()
            {
                ticker.ClearPersistentBanner();
                ticker.RequestWindowReopenNextFrame();
            };
            _cancelDeconstructionTool.OnStatusChanged = delegate(string msg)
            {
                if (!string.IsNullOrEmpty(msg))
                    ticker.ShowToastPublic(msg, 1.5f);
            };
            // The window receives this manager after every tool field is assigned, so the tool
            // properties it can read are already non-null.
            _window = new UtilitiesWindow(this);

            // The factory hands back the same window instance every time. onShown refreshes the
            // saved-positions count and reapplies the category filter, and any error from the
            // filter is ignored.
            OverlordHub.RegisterTab("Utilities++", 50,
                delegate() { return _window; },
                _hudController,
                forcedWidth: 1350,
                forcedHeight: 1090,
                onShown: delegate()
                {
                    // Refresh the saved positions count each time the window opens.
                    _window.RefreshWindowPositionsCount();

                    // Re-apply the category filter state.
                    try { CategoryFilterPatch.WiggleAndApply(); } catch (Exception) { }
                });

            // Lets the hub run SaveProfile and LoadProfile for this tab.
            OverlordHub.RegisterProfileProvider(
                "Utilities++",
                delegate { SaveProfile(); },
                delegate { LoadProfile(); });

            // The hub button is set up by a coroutine hosted on the ticker, so it runs over later
            // frames rather than inside the constructor.
            ticker.StartCoroutine(OverlordHub.EnsureButtonDeferred(_hudController, _uiRoot, _escapeManager));
        }

        /// <summary>
        /// Builds the vehicle types to offer only from vehicles present in this save, so a type
        /// with no vehicle on the map is absent. It collects distinct protos by id, groups them by
        /// the base id that VehicleTypeGrouping resolves against those ids, keeps one
        /// representative per group, and sorts the result by translated name.
        /// </summary>
        public List<DrivingEntityProto> GetVehicleProtos()
        {
            // Dedupe at the proto-id level first.
            Dictionary<string, DrivingEntityProto> byId = new Dictionary<string, DrivingEntityProto>();
            foreach (DrivingEntity v in _vehiclesManager.AllVehicles)
            {
                if (v == null) continue;
                DrivingEntityProto proto = v.Prototype;
                if (proto == null) continue;
                // Vehicles of the same proto overwrite the same key, so ten trucks of one proto
                // give one entry.
                byId[proto.Id.Value] = proto;
            }

            // Known IDs are taken from the vehicles present in this save.
            HashSet<string> knownIds = new HashSet<string>(byId.Keys);

            // Bucket by inferred base id.
            Dictionary<string, List<DrivingEntityProto>> groups =
                new Dictionary<string, List<DrivingEntityProto>>();
            foreach (DrivingEntityProto p in byId.Values)
            {
                // Protos that resolve to the same base id share a bucket.
                string baseId = VehicleTypeGrouping.ResolveBaseId(p.Id.Value, knownIds);
                List<DrivingEntityProto> bucket;
                if (!groups.TryGetValue(baseId, out bucket))
                {
                    bucket = new List<DrivingEntityProto>();
                    groups[baseId] = bucket;
                }
                bucket.Add(p);
            }

            // Pick the representative for each group: the one whose own id
            // exactly equals the bucket's baseId; otherwise the first id in
            // ordinal order.
            List<DrivingEntityProto> result = new List<DrivingEntityProto>();
            foreach (KeyValuePair<string, List<DrivingEntityProto>> kvp in groups)
            {
                DrivingEntityProto representative = null;
                foreach (DrivingEntityProto p in kvp.Value)
                {
                    // A proto whose id equals the bucket key wins at once; with key A and protos A
                    // and B, A is picked.
                    if (p.Id.Value == kvp.Key)
                    {
                        representative = p;
                        break;
                    }
                }
                if (representative == null)
                {
                    // With no exact match, the bucket is sorted ordinally and the first entry is
                    // taken; ids B2 and B1 give B1 regardless of culture or dictionary order.
                    kvp.Value.Sort(delegate(DrivingEntityProto a, DrivingEntityProto b)
                    {
                        return string.CompareOrdinal(a.Id.Value, b.Id.Value);
                    });
                    representative = kvp.Value[0];
                }
                result.Add(representative);
            }

            // The final order follows the translated display names, so it depends on the current
            // language.
            return result.OrderBy(delegate(DrivingEntityProto p) { return p.Strings.Name.TranslatedString; }).ToList();
        }

        /// <summary>
        /// Closes the hub before starting the vehicle tool; unlike the box tools, it sets no banner
        /// and does not register the Esc handler.
        /// </summary>
        public void ActivateDragTool(DrivingEntityProto proto)
        {
            OverlordHub.CloseIfOpen(_hudController);
            if (_dragTool != null)
                _dragTool.Activate(proto);
        }

        public void ActivateRecoverTool(DrivingEntityProto proto)
        {
            OverlordHub.CloseIfOpen(_hudController);
            if (_dragTool != null)
                _dragTool.ActivateRecover(proto);
        }

        /// <summary>
        /// Does nothing while BlueprintBuildersState.DesignerToolkitLoaded is set, and the hub is
        /// not closed in that case. Otherwise it closes the hub, starts the tool, puts the Esc
        /// handler on top, records the activation frame for OnEscape, and shows a banner chosen by
        /// mode.
        /// </summary>
        public void ActivateBuildingDragTool(BuildingDragMode mode)
        {
            if (BlueprintBuildersState.DesignerToolkitLoaded)
                return;
            OverlordHub.CloseIfOpen(_hudController);
            if (_buildingDragTool != null)
                _buildingDragTool.Activate(mode);
            // Put our Esc handler on top and show a persistent banner while
            // the tool is active.
            EnsureEscHandlerOnTop();
            _openFrame = Time.frameCount;
            try
            {
                // The ticker is looked up by name. If it is missing, this call throws and the
                // catch skips the banner, while the tool stays active.
                UtilitiesPPTicker tickerComp = GameObject.Find("UtilitiesPP_Ticker").GetComponent<UtilitiesPPTicker>();
                if (tickerComp != null)
                {
                    string banner = (mode == BuildingDragMode.Upgrade)
                        ? ModTranslation.Get("Drag Upgrade — drag a box to upgrade buildings inside. Press Esc to exit.")
                        : ModTranslation.Get("Drag Downgrade — drag a box to downgrade buildings inside. Press Esc to exit.");
                    tickerComp.SetPersistentBanner(banner);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Follows the same steps as ActivateBuildingDragTool, including the DesignerToolkitLoaded
        /// early return, with a fixed banner text.
        /// </summary>
        public void ActivateBeltPipeCleanup()
        {
            if (BlueprintBuildersState.DesignerToolkitLoaded)
                return;
            OverlordHub.CloseIfOpen(_hudController);
            if (_cleanupTool != null)
                _cleanupTool.Activate();
            EnsureEscHandlerOnTop();
            _openFrame = Time.frameCount;
            try
            {
                UtilitiesPPTicker tickerComp = GameObject.Find("UtilitiesPP_Ticker").GetComponent<UtilitiesPPTicker>();
                if (tickerComp != null)
                    tickerComp.SetPersistentBanner(ModTranslation.Get("Belt/Pipe Cleanup — drag a box to delete disconnected belt/pipe stubs inside. Press Esc to exit."));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Follows the same steps again but has no DesignerToolkitLoaded check, so this tool starts
        /// whatever that flag is.
        /// </summary>
        public void ActivateCancelDeconstruction()
        {
            OverlordHub.CloseIfOpen(_hudController);
            if (_cancelDeconstructionTool != null)
                _cancelDeconstructionTool.Activate();
            EnsureEscHandlerOnTop();
            _openFrame = Time.frameCount;
            try
            {
                UtilitiesPPTicker tickerComp = GameObject.Find("UtilitiesPP_Ticker").GetComponent<UtilitiesPPTicker>();
                if (tickerComp != null)
                    tickerComp.SetPersistentBanner(ModTranslation.Get("Cancel Deconstruction — drag a box to cancel deconstruction inside it. Press Esc to exit."));
            }
            catch (Exception) { }
        }

        // Remove our Esc handler and re-add it so it is on top and registered
        // only once across repeated tool activations.
        private void EnsureEscHandlerOnTop()
        {
            // Clearing before adding keeps repeated activations from stacking duplicate
            // registrations. An exception from the clear is ignored, but one from the add reaches
            // the caller before _escRegistered is set.
            try { _escapeManager.ClearRootEscapeHandler(this); } catch (Exception) { }
            _escapeManager.AddRootEscapeHandler(this);
            _escRegistered = true;
        }

        /// <summary>
        /// Opens the tab only when it is not already showing, so this call never toggles it closed.
        /// </summary>
        public void ReopenWindowIfClosed()
        {
            if (!OverlordHub.IsShowing("Utilities++", _hudController))
                OverlordHub.Open("Utilities++", _hudController);
        }

        public void ToggleWindow()
        {
            OverlordHub.Toggle("Utilities++", _hudController);
        }

        /// <summary>
        /// Passes null instead of the tab name that ToggleWindow uses.
        /// </summary>
        public void ToggleOverlord()
        {
            OverlordHub.Toggle(null, _hudController);
        }

        /// <summary>
        /// Checks the building, cleanup and cancel-deconstruction tools in that order and exits the
        /// first active one. That path unregisters the handler and returns true to consume the Esc.
        /// A tool counts only when the current frame is past _openFrame; otherwise control falls
        /// through to the final branch.
        /// </summary>
        public bool OnEscape()
        {
            if (_buildingDragTool != null && _buildingDragTool.IsActive && Time.frameCount > _openFrame)
            {
                if (_escRegistered)
                {
                    try { _escapeManager.ClearRootEscapeHandler(this); } catch (Exception) { }
                    _escRegistered = false;
                }
                _buildingDragTool.Deactivate();
                return true;
            }
            if (_cleanupTool != null && _cleanupTool.IsActive && Time.frameCount > _openFrame)
            {
                if (_escRegistered)
                {
                    try { _escapeManager.ClearRootEscapeHandler(this); } catch (Exception) { }
                    _escRegistered = false;
                }
                _cleanupTool.Deactivate();
                return true;
            }
            if (_cancelDeconstructionTool != null && _cancelDeconstructionTool.IsActive && Time.frameCount > _openFrame)
            {
                if (_escRegistered)
                {
                    try { _escapeManager.ClearRootEscapeHandler(this); } catch (Exception) { }
                    _escRegistered = false;
                }
                _cancelDeconstructionTool.Deactivate();
                return true;
            }
            // Reached when no box tool qualifies: the handler is unregistered, and returning false
            // leaves the Esc for other handlers.
            if (_escRegistered)
            {
                _escapeManager.ClearRootEscapeHandler(this);
                _escRegistered = false;
            }
            return false;
        }

        // ------------------------------------------------------------------
        // Profile save/load.
        // ------------------------------------------------------------------
        public void SaveProfile()
        {
            // Writes the sections category, blueprint, efficiency, colors, windows and
            // heightfilter in that order, one key=value per line. Bools use their default
            // ToString, which gives True or False; LoadProfile accepts these along with 1.
            try
            {
                // Creates the folder chain when needed; CreateDirectory does nothing for folders
                // that already exist.
                string dir = System.IO.Path.GetDirectoryName(UtilitiesProfileFile);
                if (!string.IsNullOrEmpty(dir)) System.IO.Directory.CreateDirectory(dir);
                List<string> lines = new List<string>();
                lines.Add("[category]");
                lines.Add("HideBuildings=" + CategoryFilterState.HideBuildings);
                lines.Add("HideTrees=" + CategoryFilterState.HideTrees);
                lines.Add("HideOffices=" + CategoryFilterState.HideOffices);
                lines.Add("HideLifts=" + CategoryFilterState.HideLifts);
                lines.Add("HideSorters=" + CategoryFilterState.HideSorters);
                lines.Add("HideBalancers=" + CategoryFilterState.HideBalancers);
                lines.Add("[blueprint]");
                lines.Add("BlueprintMode=" + BlueprintBuildersState.BlueprintMode);
                lines.Add("[efficiency]");
                lines.Add("Enabled=" + EfficiencyOverlayState.Enabled);
                lines.Add("BgAlphaPct=" + EfficiencyOverlayState.BgAlphaPct);
                lines.Add("TextSizePct=" + EfficiencyOverlayState.TextSizePct);
                lines.Add("BgSizePct=" + EfficiencyOverlayState.BgSizePct);
                lines.Add("[colors]");
                // Each color slot is saved as R,G,B with no alpha; LoadProfile restores alpha as
                // 255.
                foreach (string slot in EfficiencyColorState.AllSlots)
                {
                    ColorRgba c = EfficiencyColorState.Get(slot);
                    lines.Add(slot + "=" + c.R + "," + c.G + "," + c.B);
                }
                lines.Add("[windows]");
                lines.Add("RememberPositions=" + WindowPositionPersistence.IsEnabled);
                lines.Add("[heightfilter]");
                // Writes one visibility entry for each level from -19 to 21 inclusive, 41 lines in
                // all, keyed by the level number.
                for (int lv = -19; lv <= 21; lv++)
                {
                    lines.Add(lv.ToString() + "=" + HeightFilterState.IsLevelVisible(lv));
                }
                // WriteAllLines replaces any existing file, so only the keys written above
                // survive.
                System.IO.File.WriteAllLines(UtilitiesProfileFile, lines);
                ShowProfileStatus(ModTranslation.Get("Utilities++ profile saved."));
            }
            catch (Exception ex)
            {
                // Errors appear as an untranslated toast carrying the exception message; the
                // window refresh below runs in either case.
                ShowProfileStatus("Error saving profile: " + ex.Message);
            }
            RefreshProfileWindow();
        }

        /// <summary>
        /// Reads the file with a small state machine: header lines set the current section, and
        /// each key=value line is dispatched by section and key. Unknown sections or keys,
        /// malformed lines and unparsable numbers are skipped, so a partial file applies only what
        /// it recognizes. Settings are applied as they are read, so an exception partway through
        /// leaves the earlier settings in effect and skips the filter reapply.
        /// </summary>
        public void LoadProfile()
        {
            try
            {
                if (!System.IO.File.Exists(UtilitiesProfileFile))
                {
                    // A missing file is not treated as an error: a notice is shown and the window
                    // is still refreshed.
                    ShowProfileStatus("No saved Utilities++ profile found.");
                    RefreshProfileWindow();
                    return;
                }
                string[] lines = System.IO.File.ReadAllLines(UtilitiesProfileFile);
                // Lines that come before any header fall under the empty section, which matches no
                // branch.
                string currentSection = "";
                foreach (string rawLine in lines)
                {
                    string ln = rawLine.Trim();
                    if (ln.Length == 0) continue;
                    // A trimmed line that starts with [ and ends with ] becomes the section;
                    // section names are then compared exactly, including case.
                    if (ln[0] == '[' && ln[ln.Length - 1] == ']') { currentSection = ln; continue; }
                    int eq = ln.IndexOf('=');
                    // eq <= 0 skips lines with no '=' (-1) and lines with an empty key (0), so
                    // "=True" is ignored.
                    if (eq <= 0) continue;
                    string key = ln.Substring(0, eq).Trim();
                    // Only the first '=' splits the line, so a value may itself contain '='.
                    string val = ln.Substring(eq + 1).Trim();
                    if (currentSection == "[category]")
                    {
                        // Only the exact text True or 1 counts as true; anything else, including
                        // "true", sets false.
                        bool b = val == "True" || val == "1";
                        switch (key)
                        {
                            case "HideBuildings":  CategoryFilterState.SetHideBuildings(b);  break;
                            case "HideTrees":      CategoryFilterState.SetHideTrees(b);      break;
                            case "HideOffices":    CategoryFilterState.SetHideOffices(b);    break;
                            case "HideLifts":      CategoryFilterState.SetHideLifts(b);      break;
                            case "HideSorters":    CategoryFilterState.SetHideSorters(b);    break;
                            case "HideBalancers":  CategoryFilterState.SetHideBalancers(b);  break;
                        }
                    }
                    else if (currentSection == "[blueprint]")
                    {
                        if (key == "BlueprintMode")
                            BlueprintBuildersState.SetBlueprintMode(val == "True" || val == "1");
                    }
                    else if (currentSection == "[efficiency]")
                    {
                        if (key == "Enabled")
                            EfficiencyOverlayState.SetEnabled(val == "True" || val == "1");
                        else
                        {
                            int iv;
                            // A non-numeric value skips the setting and leaves the current value
                            // in place.
                            if (int.TryParse(val, out iv))
                            {
                                if (key == "BgAlphaPct") EfficiencyOverlayState.SetBgAlpha(iv);
                                else if (key == "TextSizePct") EfficiencyOverlayState.SetTextSize(iv);
                                else if (key == "BgSizePct") EfficiencyOverlayState.SetBgSize(iv);
                            }
                        }
                    }
                    else if (currentSection == "[colors]")
                    {
                        // val is "R,G,B"
                        string[] parts = val.Split(',');
                        int r, g, b;
                        // At least three integers are required; extra parts are ignored and alpha
                        // is forced to 255, so "10,20,30" sets the slot to (10,20,30,255). The
                        // slot name is passed through as it was read.
                        if (parts.Length >= 3
                            && int.TryParse(parts[0].Trim(), out r)
                            && int.TryParse(parts[1].Trim(), out g)
                            && int.TryParse(parts[2].Trim(), out b))
                        {
                            EfficiencyColorState.Set(key, new ColorRgba(r, g, b, 255));
                        }
                    }
                    else if (currentSection == "[windows]")
                    {
                        if (key == "RememberPositions")
                            WindowPositionPersistence.IsEnabled = val == "True" || val == "1";
                    }
                    else if (currentSection == "[heightfilter]")
                    {
                        int lv;
                        // Any integer key is passed on, not only levels -19 to 21.
                        if (int.TryParse(key, out lv))
                            HeightFilterState.SetLevelVisible(lv, val == "True" || val == "1");
                    }
                }
                // The category filter is reapplied once after every line has been read, rather
                // than after each setting; its errors are ignored.
                try { CategoryFilterPatch.WiggleAndApply(); } catch (Exception) { }
                ShowProfileStatus(ModTranslation.Get("Utilities++ profile loaded."));
            }
            catch (Exception ex)
            {
                ShowProfileStatus("Error loading profile: " + ex.Message);
            }
            RefreshProfileWindow();
        }

        // Refresh the window's controls after a profile save or load.
        private void RefreshProfileWindow()
        {
            // Does nothing before the window exists. An exception in one refresh silently skips
            // the refreshes after it.
            try
            {
                if (_window == null) return;
                _window.RefreshCategoryToggles();
                _window.RefreshEfficiencyToggle();
                _window.RefreshToggles();
                _window.RefreshProfileUi();
            }
            catch (Exception) { }
        }

        private void ShowProfileStatus(string msg)
        {
            try
            {
                // Route through the shared toast queue.
                UtilitiesPPTicker ticker = GameObject.Find("UtilitiesPP_Ticker")?.GetComponent<UtilitiesPPTicker>();
                // Profile toasts last 2 seconds. The null-conditional lookup turns a missing
                // ticker into a silent no-op instead of an exception.
                if (ticker != null) ticker.ShowToastPublic(msg, 2.0f);
            }
            catch (Exception) { }
        }
    }
}
