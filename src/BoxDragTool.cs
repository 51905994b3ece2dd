using System;
using System.Collections.Generic;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;
using Mafi.Unity.UiStatic.Cursors;
using UnityEngine;

namespace UtilitiesPP;

/// <summary>
/// The drag-box loop shared by the building tools: a left-button drag draws the box through the
/// shared DragRectRenderer, and on release the tool acts on the static entities inside it. Stays
/// active across drags until Deactivate.
/// </summary>
public abstract class BoxDragTool {
    protected readonly EntitiesManager _entitiesManager;
    private readonly DragRectRenderer _rectRenderer;
    private readonly Cursoor _cursor;
    private ToolPhase _phase = ToolPhase.Inactive;
    private Vector2 _dragStartScreen;
    private bool _dragStarted;

    /// <summary>Called when the tool is deactivated.</summary>
    public Action? OnExit;
    /// <summary>Called with the result of each drag.</summary>
    public Action<string>? OnStatusChanged;

    public bool IsActive => _phase != ToolPhase.Inactive;

    protected BoxDragTool(EntitiesManager entitiesManager, DragRectRenderer rectRenderer, Cursoor cursor) {
        _entitiesManager = entitiesManager;
        _rectRenderer = rectRenderer;
        _cursor = cursor;
    }

    /// <summary>Acts on the live static entities inside the released box; returns the status text.</summary>
    protected abstract string ActOn(List<StaticEntity> inside);

    protected void StartDragSelecting() {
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
            OnStatusChanged?.Invoke(ActOn(StaticEntitiesInBox(_dragStartScreen, mouse)));
        }
    }

    /// <summary>
    /// Corners are screen points with y from the top, in any order. Each entity is projected from
    /// world (2 * tile.X, 2 * height, 2 * tile.Y). Returns a snapshot, so callers may remove entities.
    /// </summary>
    private List<StaticEntity> StaticEntitiesInBox(Vector2 screenStart, Vector2 screenEnd) {
        List<StaticEntity> result = new List<StaticEntity>();
        float minX = Mathf.Min(screenStart.x, screenEnd.x);
        float maxX = Mathf.Max(screenStart.x, screenEnd.x);
        float minY = Mathf.Min(screenStart.y, screenEnd.y);
        float maxY = Mathf.Max(screenStart.y, screenEnd.y);

        Camera cam = Camera.main;
        if (cam == null) return result;

        foreach (StaticEntity entity in _entitiesManager.GetAllEntitiesOfType<StaticEntity>()) {
            if (entity.IsDestroyed) continue;
            Vector3 worldPos = new Vector3(entity.CenterTile.X * 2f, entity.Height * 2f, entity.CenterTile.Y * 2f);
            Vector3 screenPos = cam.WorldToScreenPoint(worldPos);
            // Behind the camera.
            if (screenPos.z < 0) continue;
            float screenY = Screen.height - screenPos.y;
            if (screenPos.x >= minX && screenPos.x <= maxX && screenY >= minY && screenY <= maxY) {
                result.Add(entity);
            }
        }
        return result;
    }
}
