/*
 * Adds the one-tier upgrade and downgrade to BoxDragTool's drag loop. Activate stores the
 * direction and starts drag selecting, and on each release ActOn walks the snapshot of entities
 * inside the box. For each one it takes NextTier or PreviousTier from the prototype and passes it
 * to UpgradesManager.TryUpgradeInstantly, counting only the calls that return true.
 */
using System.Collections.Generic;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;
using Mafi.Unity.UiStatic.Cursors;

namespace UtilitiesPP;

/// <summary>
/// Drag-box tool that upgrades or downgrades every building, belt or pipe inside the box by one
/// tier, free and at once.
/// </summary>
public class BuildingDragTool : BoxDragTool {
    private readonly UpgradesManager _upgradesManager;
    /// <summary>
    /// Stays set across drags, since the base tool remains active between them, and changes only on
    /// the next Activate.
    /// </summary>
    private BuildingDragMode _mode;

    public BuildingDragTool(
        EntitiesManager entitiesManager,
        UpgradesManager upgradesManager,
        DragRectRenderer rectRenderer,
        Cursoor cursor) : base(entitiesManager, rectRenderer, cursor) {
        _upgradesManager = upgradesManager;
    }

    public void Activate(BuildingDragMode mode) {
        _mode = mode;
        StartDragSelecting();
    }

    protected override string ActOn(List<StaticEntity> inside) {
        int count = 0;
        foreach (StaticEntity entity in inside) {
            StaticEntityProto proto = entity.Prototype;
            if (proto == null) continue;
            StaticEntityProto? target;
            if (_mode == BuildingDragMode.Upgrade) {
                target = proto.NextTier;
            } else {
                // Protos flagged as not downgradable are skipped.
                if (proto.CannotBeDowngraded) continue;
                target = proto.PreviousTier;
            }
            // An entity already at its last tier in the chosen direction has no target and is
            // skipped without counting.
            if (target == null) continue;
            if (_upgradesManager.TryUpgradeInstantly(entity, target)) {
                count++;
            }
        }
        // The count covers only successful upgrades; e.g. five entities in the box, two with no
        // target and one refused, gives 2.
        return _mode == BuildingDragMode.Upgrade
            ? ModTranslation.GetFmt("Upgraded {0} buildings", new object[] { count })
            : ModTranslation.GetFmt("Downgraded {0} buildings", new object[] { count });
    }
}
