/*
 * Sets the mod up each time a save loads. It applies the Harmony patches once per process, then
 * resets every per-save state with the save's name, creates the manager and hands its drag tool
 * the terrain cursor and entity highlighter. Last it rebuilds the efficiency labels from the new
 * save's machines and writes window positions whenever the game is saved.
 */
using System;
using HarmonyLib;
using Mafi;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Mods;
using Mafi.Unity.Entities;
using Mafi.Unity.Terrain;
using Mafi.Unity.Ui.Library.Inspectors;

namespace UtilitiesPP
{
    /// <summary>
    /// Entry class the game loads. Harmony patches are applied once per process; everything else
    /// is set up again for each loaded save.
    /// </summary>
    public class UtilitiesPPMod : IMod
    {
        private static bool s_patched;

        /// <summary>The manager of the currently loaded save.</summary>
        public static UtilitiesPPManager Manager { get; private set; }

        public void Initialize(DependencyResolver resolver)
        {
            ApplyPatchesOnce();

            SaveGameService saveGame = resolver.Resolve<SaveGameService>();
            string saveName = saveGame.GameName;

            KeybindState.Register();
            CategoryFilterState.Initialize(saveName);
            EfficiencyColorState.Initialize(saveName);
            EfficiencyOverlayState.Initialize(saveName);
            HeightFilterState.Initialize(saveName);
            BlueprintBuildersState.Initialize(saveName);
            WindowPositionPersistence.Initialize(saveName, resolver.Resolve<InspectorsManager>());

            // Created through the resolver, so its constructor dependencies come from the loaded
            // save; the drag tool gets its cursor and highlighter right after.
            Manager = resolver.Instantiate<UtilitiesPPManager>();
            Manager.DragTool.SetTerrainCursor(resolver.Resolve<TerrainCursor>());
            Manager.DragTool.SetHighlighter(resolver.Resolve<EntityHighlighter>());

            CategoryFilterPatch.LateInit(resolver);
            // Labels of the previous save are cleared before every machine of the new save is
            // scanned.
            EfficiencyLabels.Clear();
            EfficiencyLabels.RescanAllMachinesAndRecreate(resolver.Resolve<EntitiesManager>());

            saveGame.GameSaved += WindowPositionPersistence.SaveNow;
        }

        private static void ApplyPatchesOnce()
        {
            if (s_patched) return;
            // The flag is set before patching, so a later Initialize skips this block even if one
            // of the calls below throws.
            s_patched = true;
            Harmony harmony = new Harmony("utilities-plus-plus");
            CategoryFilterPatch.ApplyPatches(harmony);
            SurplusBlueprintPatch.ApplyPatches(harmony);
            EntityMbEfficiencyPatch.ApplyPatches(harmony);
            EscapeHandlerGuard.Apply(harmony);
            WindowPositionPatch.Apply(harmony);
            HeightFilterPatch.Apply(harmony);
            BlueprintBuildersState.ApplyPatches(harmony);
        }
    }
}
