using System.Collections.Generic;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;
using Mafi.Core.Input;
using Mafi.Unity.UiStatic.Cursors;

namespace UtilitiesPP;

/// <summary>
/// Drag-box tool that cancels the deconstruction of every entity inside the box that is marked for
/// it, through the same command as the game's cancel button.
/// </summary>
public class CancelDeconstructionTool : BoxDragTool {
    private readonly IInputScheduler _inputScheduler;

    public CancelDeconstructionTool(
        EntitiesManager entitiesManager,
        IInputScheduler inputScheduler,
        DragRectRenderer rectRenderer,
        Cursoor cursor) : base(entitiesManager, rectRenderer, cursor) {
        _inputScheduler = inputScheduler;
    }

    public void Activate() {
        StartDragSelecting();
    }

    protected override string ActOn(List<StaticEntity> inside) {
        int count = 0;
        foreach (StaticEntity entity in inside) {
            if (!entity.IsMarkedForDeconstruction) continue;
            _inputScheduler.ScheduleInputCmd(new CancelDeconstructionCmd(entity.Id));
            count++;
        }
        return ModTranslation.GetFmt("Cancelled deconstruction of {0} entities", new object[] { count });
    }
}
