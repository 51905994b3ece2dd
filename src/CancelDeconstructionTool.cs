using System;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;
using Mafi.Core.Input;
using Mafi.Unity.UiStatic.Cursors;
using UnityEngine;

namespace UtilitiesPP;

/// <summary>
/// Drag-box tool that cancels the deconstruction of every entity inside the box that is marked for
/// it, through the same command as the game's cancel button. Stays active across drags until
/// Deactivate.
/// </summary>
public class CancelDeconstructionTool {
    private readonly EntitiesManager _entitiesManager;
    private readonly IInputScheduler _inputScheduler;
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

    public CancelDeconstructionTool(
        EntitiesManager entitiesManager,
        IInputScheduler inputScheduler,
        DragRectRenderer rectRenderer,
        Cursoor cursor) {
        _entitiesManager = entitiesManager;
        _inputScheduler = inputScheduler;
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
            int count = 0;
            foreach (StaticEntity entity in ScreenBoxSelection.StaticEntitiesInBox(_entitiesManager, _dragStartScreen, mouse)) {
                if (!entity.IsMarkedForDeconstruction) continue;
                _inputScheduler.ScheduleInputCmd(new CancelDeconstructionCmd(entity.Id));
                count++;
            }
            OnStatusChanged?.Invoke(ModTranslation.GetFmt("Cancelled deconstruction of {0} entities", new object[] { count }));
        }
    }
}
