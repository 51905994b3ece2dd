using System.Collections.Generic;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;
using Mafi.Core.Factory.Transports;
using Mafi.Unity.UiStatic.Cursors;

namespace UtilitiesPP;

/// <summary>
/// Drag-box tool that deletes every belt or pipe inside the box that is connected on fewer than two
/// ends. Fully connected runs are left alone.
/// </summary>
public class BeltPipeCleanupTool : BoxDragTool {
    public BeltPipeCleanupTool(
        EntitiesManager entitiesManager,
        DragRectRenderer rectRenderer,
        Cursoor cursor) : base(entitiesManager, rectRenderer, cursor) {
    }

    public void Activate() {
        StartDragSelecting();
    }

    protected override string ActOn(List<StaticEntity> inside) {
        // Pick every stub first, so removing one does not turn its neighbour into a stub in the
        // same drag.
        List<Transport> stubs = new List<Transport>();
        foreach (StaticEntity entity in inside) {
            if (entity is Transport transport && transport.ConnectedEndsCount < 2) {
                stubs.Add(transport);
            }
        }
        foreach (Transport transport in stubs) {
            _entitiesManager.Remove(transport);
        }
        return ModTranslation.GetFmt("Removed {0} disconnected belt/pipe segments", new object[] { stubs.Count });
    }
}
