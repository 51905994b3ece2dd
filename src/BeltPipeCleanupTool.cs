using System;
using System.Collections.Generic;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;
using Mafi.Core.Factory.Transports;
using Mafi.Unity.UiStatic.Cursors;
using UnityEngine;

namespace UtilitiesPP;

/// <summary>
/// Drag-box tool that deletes every belt or pipe inside the box that is connected on fewer than two
/// ends. Fully connected runs are left alone. Stays active across drags until Deactivate.
/// </summary>
public class BeltPipeCleanupTool {
    private readonly EntitiesManager _entitiesManager;
    private readonly DragRectRenderer _rectRenderer;
    private readonly Cursoor _cursor;
    private ToolPhase _phase = ToolPhase.Inactive;
    private Vector2 _dragStartScreen;
    private bool _dragStarted;

    /// <summary>Called when the tool is deactivated.</summary>
    public Action? OnExit;
    /// <summary>Called with the result of each drag.</summary>
    public Action<string>? OnStatusChanged;

    public ToolPhase Phase => _phase;
    public bool IsActive => _phase != ToolPhase.Inactive;

    public BeltPipeCleanupTool(
        EntitiesManager entitiesManager,
        DragRectRenderer rectRenderer,
        Cursoor cursor) {
        _entitiesManager = entitiesManager;
        _rectRenderer = rectRenderer;
        _cursor = cursor;
    }

    public void Activate() {
        _dragStarted = false;
        _phase = ToolPhase.DragSelecting;
        _cursor.Show();
    }

    /// <summary>Hides the box and cursor and calls OnExit; does nothing when already inactive.</summary>
    public void Deactivate() {
        if (_phase == ToolPhase.Inactive) return;
        _phase = ToolPhase.Inactive;
        _dragStarted = false;
        _rectRenderer.Hide();
        _cursor.Hide();
        OnExit?.Invoke();
    }

    /// <summary>Called every frame by the ticker.</summary>
    public void UpdateInput() {
        if (_phase != ToolPhase.DragSelecting) return;

        Vector2 mouse = new Vector2(UnityEngine.Input.mousePosition.x, Screen.height - UnityEngine.Input.mousePosition.y);
        if (UnityEngine.Input.GetMouseButtonDown(0)) {
            _dragStartScreen = mouse;
            _dragStarted = true;
            _rectRenderer.Show();
        }

        if (_dragStarted && UnityEngine.Input.GetMouseButton(0)) {
            _rectRenderer.SetRect(_dragStartScreen, mouse);
        }

        if (_dragStarted && UnityEngine.Input.GetMouseButtonUp(0)) {
            _rectRenderer.Hide();
            _dragStarted = false;
            int count = RemoveDisconnected(_dragStartScreen, mouse);
            OnStatusChanged?.Invoke(ModTranslation.GetFmt("Removed {0} disconnected belt/pipe segments", new object[] { count }));
        }
    }

    private int RemoveDisconnected(Vector2 screenStart, Vector2 screenEnd) {
        // Pick every stub first, so removing one does not turn its neighbour into a stub in the
        // same drag.
        List<Transport> stubs = new List<Transport>();
        foreach (StaticEntity entity in ScreenBoxSelection.StaticEntitiesInBox(_entitiesManager, screenStart, screenEnd)) {
            if (entity is Transport transport && transport.ConnectedEndsCount < 2) {
                stubs.Add(transport);
            }
        }
        foreach (Transport transport in stubs) {
            _entitiesManager.Remove(transport);
        }
        return stubs.Count;
    }
}
