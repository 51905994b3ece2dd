/*
 * Lets the player drag a screen rectangle over vehicles of one prototype or its grouped variants.
 * It then either schedules a navigate command for each selected vehicle to a clicked terrain tile,
 * or schedules a recover command for each one. UpdateInput must be called every frame. It moves
 * the tool from DragSelecting to ClickDestination (move mode only), and Escape or the right mouse
 * button cancels from any active phase through Deactivate. The terrain cursor and highlighter
 * arrive as untyped objects whose methods are found by reflection. Without them, the tool falls
 * back to a physics raycast and skips highlighting.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Mafi;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Dynamic;
using Mafi.Core.Input;
using Mafi.Core.Prototypes;
using Mafi.Core.Terrain;
using Mafi.Core.Vehicles;
using Mafi.Core.Vehicles.Commands;
using Mafi.Unity.UiStatic.Cursors;
using UnityEngine;

namespace UtilitiesPP;

/// <summary>Manages the drag-select workflow that moves or recovers vehicles of a chosen type.</summary>
public class VehicleDragTool {
    /// <summary>
    /// Vehicles picked by the last drag. It is cleared on activation, on deactivation and before
    /// each rectangle search, and it drives command scheduling and highlight removal.
    /// </summary>
    private readonly List<Vehicle> _selectedVehicles = [];
    private readonly VehiclesManager _vehiclesManager;
    private readonly IInputScheduler _inputScheduler;
    private readonly DragRectRenderer _rectRenderer;
    private readonly TerrainManager _terrainManager;
    private readonly Cursoor _cursor;
    /// <summary>
    /// Set by SetTerrainCursor and queried only through reflection in TryGetTerrainTileUnderMouse.
    /// </summary>
    private object? _terrainCursor;
    private MethodInfo? _tryComputePosition;
    private object? _highlighter;
    private MethodInfo? _highlightMethod;
    private MethodInfo? _removeHighlightMethod;

    private DrivingEntityProto? _selectedProto;
    /// <summary>
    /// Base id of _selectedProto computed by PrepareSelectedBaseId; any vehicle whose id resolves
    /// to the same base counts as a match.
    /// </summary>
    private string? _selectedBaseId;
    /// <summary>
    /// Prototype ids of all vehicles present at activation. A variant groups with a base id only if
    /// a vehicle of that base type existed at that moment.
    /// </summary>
    private HashSet<string>? _eligibleIds;
    private ToolPhase _phase = ToolPhase.Inactive;
    private bool _recoverMode;
    /// <summary>
    /// Press position in top-left-origin screen coordinates, the same space used by the rect
    /// renderer and the projection test.
    /// </summary>
    private Vector2 _dragStartScreen;
    /// <summary>
    /// True only between a left press and its release in DragSelecting, so a release with no
    /// matching press in this phase is ignored.
    /// </summary>
    private bool _dragStarted;

    /// <summary>Called to update status text shown to player.</summary>
    public Action<string>? OnStatusChanged;

    public ToolPhase Phase => _phase;
    public int SelectedCount => _selectedVehicles.Count;

    public VehicleDragTool(
        VehiclesManager vehiclesManager,
        IInputScheduler inputScheduler,
        DragRectRenderer rectRenderer,
        TerrainManager terrainManager,
        Cursoor cursor) {
        _vehiclesManager = vehiclesManager;
        _inputScheduler = inputScheduler;
        _rectRenderer = rectRenderer;
        _terrainManager = terrainManager;
        _cursor = cursor;
    }

    /// <summary>
    /// A null cursor leaves any earlier cached method in place, but TryGetTerrainTileUnderMouse
    /// requires both fields to be non-null, so that method is then never invoked.
    /// </summary>
    public void SetTerrainCursor(object terrainCursor) {
        _terrainCursor = terrainCursor;
        if (terrainCursor != null) {
            Type cursorType = terrainCursor.GetType();
            // TryComputeCurrentPosition(out TerrainCursor.Position position) -> bool
            _tryComputePosition = cursorType.GetMethod(
                "TryComputeCurrentPosition",
                BindingFlags.Public | BindingFlags.Instance);
        }
    }

    /// <summary>
    /// Both methods are matched by exact parameter types. If either is not found, the matching
    /// helper returns early, and vehicles are passed where IRenderedEntity is expected.
    /// </summary>
    public void SetHighlighter(object highlighter) {
        _highlighter = highlighter;
        if (highlighter != null) {
            Type hType = highlighter.GetType();
            _highlightMethod = hType.GetMethod("Highlight",
                BindingFlags.Public | BindingFlags.Instance,
                null, new Type[] { typeof(IRenderedEntity), typeof(ColorRgba) }, null);
            _removeHighlightMethod = hType.GetMethod("RemoveHighlight",
                BindingFlags.Public | BindingFlags.Instance,
                null, new Type[] { typeof(IRenderedEntity) }, null);
        }
    }

    /// <summary>Activate the tool with a selected prototype type.</summary>
    public void Activate(DrivingEntityProto proto) {
        _selectedProto = proto;
        // Reads _selectedProto, so it must run after the assignment above.
        PrepareSelectedBaseId();
        _recoverMode = false;
        _selectedVehicles.Clear();
        _dragStarted = false;
        _phase = ToolPhase.DragSelecting;
        _cursor.Show();
        OnStatusChanged?.Invoke(ModTranslation.Get("Drag to select vehicles..."));
    }

    /// <summary>Activate in recover mode — select vehicles then recover them.</summary>
    public void ActivateRecover(DrivingEntityProto proto) {
        _selectedProto = proto;
        // Differs from Activate only in _recoverMode: releasing the drag recovers the selection at
        // once, with no destination phase.
        PrepareSelectedBaseId();
        _recoverMode = true;
        _selectedVehicles.Clear();
        _dragStarted = false;
        _phase = ToolPhase.DragSelecting;
        _cursor.Show();
        OnStatusChanged?.Invoke(ModTranslation.Get("Drag to select vehicles to recover..."));
    }

    /// <summary>Deactivate and clean up.</summary>
    public void Deactivate() {
        // Must run before the list is cleared, since it walks _selectedVehicles to remove each
        // highlight.
        ClearHighlights();
        _phase = ToolPhase.Inactive;
        _selectedVehicles.Clear();
        _dragStarted = false;
        _rectRenderer.Hide();
        _cursor.Hide();
        // Clears the status; callers such as UpdateDragSelecting may then post a final message
        // after this returns.
        OnStatusChanged?.Invoke("");
    }

    /// <summary>Handle keyboard input for active tool.</summary>
    public void UpdateInput() {
        if (_phase == ToolPhase.Inactive) return;

        // Esc or right-click cancels in any phase
        if (UnityEngine.Input.GetKeyDown(KeyCode.Escape) || UnityEngine.Input.GetMouseButtonDown(1)) {
            Deactivate();
            return;
        }

        if (_phase == ToolPhase.DragSelecting) {
            UpdateDragSelecting();
        } else if (_phase == ToolPhase.ClickDestination) {
            UpdateClickDestination();
        }
    }

    /// <summary>
    /// Press, hold and release are tested in that order within one frame. A click without movement
    /// therefore yields a zero-size rectangle that only catches a vehicle projecting exactly onto
    /// that point.
    /// </summary>
    private void UpdateDragSelecting() {
        if (UnityEngine.Input.GetMouseButtonDown(0)) {
            // Start drag (track screen-space only, no raycast)
            _dragStartScreen = new Vector2(UnityEngine.Input.mousePosition.x, Screen.height - UnityEngine.Input.mousePosition.y);
            _dragStarted = true;
            _rectRenderer.Show();
        }

        if (_dragStarted && UnityEngine.Input.GetMouseButton(0)) {
            // Update rect in screen space
            Vector2 currentScreen = new Vector2(UnityEngine.Input.mousePosition.x, Screen.height - UnityEngine.Input.mousePosition.y);
            _rectRenderer.SetRect(_dragStartScreen, currentScreen);
        }

        if (_dragStarted && UnityEngine.Input.GetMouseButtonUp(0)) {
            // End drag — compute selection
            Vector2 dragEndScreen = new Vector2(UnityEngine.Input.mousePosition.x, Screen.height - UnityEngine.Input.mousePosition.y);

            _rectRenderer.Hide();
            _dragStarted = false;

            // Find vehicles within screen rect
            FindVehiclesInScreenRect(_dragStartScreen, dragEndScreen);
            // In recover mode these highlights are removed again in the same frame by
            // RecoverSelected's Deactivate.
            HighlightSelected();

            if (_selectedVehicles.Count > 0) {
                if (_recoverMode) {
                    RecoverSelected();
                } else {
                    // Highlights remain visible until Deactivate runs after the destination click.
                    _phase = ToolPhase.ClickDestination;
                    OnStatusChanged?.Invoke(ModTranslation.GetFmt("Click destination for {0} vehicles", _selectedVehicles.Count));
                }
            } else {
                // Deactivate first clears the status with an empty string, so the message below is
                // the one left showing.
                Deactivate();
                OnStatusChanged?.Invoke(ModTranslation.Get("No vehicles found in selection"));
            }
        }
    }

    /// <summary>
    /// If no tile is found, the click is ignored and the tool stays in this phase waiting for
    /// another click.
    /// </summary>
    private void UpdateClickDestination() {
        if (UnityEngine.Input.GetMouseButtonDown(0)) {
            // Move mode: click destination
            Tile2i? destTile = TryGetTerrainTileUnderMouse();
            if (destTile != null) {
                // Captured before Deactivate clears the list, so the status message reports the
                // real count.
                int count = _selectedVehicles.Count;
                foreach (Vehicle vehicle in _selectedVehicles) {
                    // Every vehicle gets the same destination tile; commands are only queued with
                    // the scheduler here.
                    NavigateVehicleToPositionCmd cmd = new NavigateVehicleToPositionCmd(vehicle.Id, destTile.Value);
                    _inputScheduler.ScheduleInputCmd(cmd);
                }
                Deactivate();
                OnStatusChanged?.Invoke(ModTranslation.GetFmt("Moved {0} vehicles", count));
            }
        }
    }

    private void RecoverSelected() {
        // Captured before Deactivate empties the list.
        int count = _selectedVehicles.Count;
        foreach (Vehicle vehicle in _selectedVehicles) {
            _inputScheduler.ScheduleInputCmd(new RecoverVehicleCmd(vehicle.Id));
        }
        Deactivate();
        OnStatusChanged?.Invoke(ModTranslation.GetFmt("Recovered {0} vehicles", count));
    }

    /// <summary>
    /// The try wraps the whole loop, so an exception from one call ends highlighting for the
    /// remaining vehicles.
    /// </summary>
    private void HighlightSelected() {
        if (_highlighter == null || _highlightMethod == null) return;
        try {
            foreach (Vehicle vehicle in _selectedVehicles) {
                _highlightMethod.Invoke(_highlighter, new object[] { vehicle, ColorRgba.Yellow });
            }
        } catch {
            // Reflection may fail — highlight is cosmetic only
        }
    }

    /// <summary>
    /// Errors are swallowed so that Deactivate always goes on to reset the phase.
    /// </summary>
    private void ClearHighlights() {
        if (_highlighter == null || _removeHighlightMethod == null) return;
        try {
            foreach (Vehicle vehicle in _selectedVehicles) {
                _removeHighlightMethod.Invoke(_highlighter, new object[] { vehicle });
            }
        } catch {
        }
    }

    /// <summary>
    /// For example, if the selected id is "T1H" and some vehicle of type "T1" exists, the base
    /// becomes "T1", so "T1" and "T1S" vehicles match too. Duplicate ids collapse in the set.
    /// </summary>
    private void PrepareSelectedBaseId() {
        _eligibleIds = null;
        _selectedBaseId = null;
        if (_selectedProto == null) {
            return;
        }

        _eligibleIds = new HashSet<string>();
        foreach (Vehicle vehicle in _vehiclesManager.AllVehicles) {
            DrivingEntityProto? candidateProto = vehicle?.Prototype;
            if (candidateProto != null) {
                _eligibleIds.Add(candidateProto.Id.Value);
            }
        }

        // If the selected id has no known suffix, or its base has no vehicle, the base id is the
        // id itself.
        _selectedBaseId = VehicleTypeGrouping.ResolveBaseId(_selectedProto.Id.Value, _eligibleIds);
    }

    /// <summary>
    /// Corners are normalized so dragging works in any direction; a start of (300,200) and an end
    /// of (100,50) give x 100..300 and y 50..200.
    /// </summary>
    private void FindVehiclesInScreenRect(Vector2 screenStart, Vector2 screenEnd) {
        _selectedVehicles.Clear();

        float minX = Mathf.Min(screenStart.x, screenEnd.x);
        float maxX = Mathf.Max(screenStart.x, screenEnd.x);
        float minY = Mathf.Min(screenStart.y, screenEnd.y);
        float maxY = Mathf.Max(screenStart.y, screenEnd.y);

        Camera cam = Camera.main;
        // With no main camera the selection stays empty, and the caller deactivates with the "No
        // vehicles found" message.
        if (cam == null) return;

        foreach (Vehicle vehicle in _vehiclesManager.AllVehicles) {
            DrivingEntity? drivingEntity = vehicle;
            if (drivingEntity == null) continue;

            // When _selectedProto is null, every vehicle passes the type filter.
            if (_selectedProto != null) {
                DrivingEntityProto? candidateProto = drivingEntity.Prototype;
                if (candidateProto == null) {
                    continue;
                }

                // A reference match skips ResolveBaseId. _eligibleIds is non-null here because
                // PrepareSelectedBaseId fills it whenever _selectedProto is set.
                bool exactMatch = candidateProto == _selectedProto;
                bool groupedMatch = !exactMatch && VehicleTypeGrouping.ResolveBaseId(
                    candidateProto.Id.Value,
                    _eligibleIds!) == _selectedBaseId;

                if (!exactMatch && !groupedMatch) {
                    continue;
                }
            }

            // World position: tile * 2 = meters, Y = height * 2
            Tile2i tile = vehicle.GroundPositionTile2i;
            HeightTilesF terrainHeight = _terrainManager.GetHeight(tile);
            float vehicleY = terrainHeight.Value.ToFloat();
            Vector3 worldPos = new Vector3(tile.X * 2f, vehicleY * 2f, tile.Y * 2f);

            Vector3 screenPos = cam.WorldToScreenPoint(worldPos);
            // Negative z means the point is behind the camera, where the returned x and y would
            // give false hits.
            if (screenPos.z < 0) continue;

            // Same flip as the drag coordinates; the bounds test below includes the edges.
            float screenY = Screen.height - screenPos.y;

            if (screenPos.x >= minX && screenPos.x <= maxX && screenY >= minY && screenY <= maxY) {
                _selectedVehicles.Add(vehicle);
            }
        }
    }

    /// <summary>
    /// Tries the game cursor first by reading Position.Xy.Tile2i through reflection. A false
    /// result, a missing property or any exception falls through to the raycast.
    /// </summary>
    private Tile2i? TryGetTerrainTileUnderMouse() {
        // Try game's location cursor via reflection
        if (_terrainCursor != null && _tryComputePosition != null) {
            try {
                // TryComputeCurrentPosition(out TerrainCursor.Position position) -> bool
                object?[] args = new object?[] { null };
                bool ok = (bool)_tryComputePosition.Invoke(_terrainCursor, args)!;
                if (ok && args[0] != null) {
                    // Position struct: .Xy (Tile2i), .Height
                    PropertyInfo? xyProp = args[0]!.GetType().GetProperty("Xy",
                        BindingFlags.Public | BindingFlags.Instance);
                    if (xyProp != null) {
                        object? xy = xyProp.GetValue(args[0]);
                        PropertyInfo? tileProp = xy!.GetType().GetProperty("Tile2i",
                            BindingFlags.Public | BindingFlags.Instance);
                        if (tileProp != null) {
                            return (Tile2i)tileProp.GetValue(xy)!;
                        }
                    }
                }
            } catch {
                // Position calculation may fail — fall through to raycast
            }
        }

        // Fallback: raycast
        Camera cam = Camera.main;
        if (cam == null) return null;

        Ray ray = cam.ScreenPointToRay(UnityEngine.Input.mousePosition);
        // Hits any collider within 5000 units. Halving and rounding inverts the tile-times-two
        // mapping; for example, x 101.2 becomes 50.6, which rounds to tile 51.
        if (Physics.Raycast(ray, out RaycastHit hit, 5000f)) {
            int tileX = Mathf.RoundToInt(hit.point.x * 0.5f);
            int tileY = Mathf.RoundToInt(hit.point.z * 0.5f);
            return new Tile2i(tileX, tileY);
        }

        // Null keeps UpdateClickDestination waiting for another click.
        return null;
    }
}
