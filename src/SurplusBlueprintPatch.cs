using System.Collections;
using System.Reflection;
using Mafi.Core.Entities;
using Mafi.Unity.UiToolkit.Component;
using HarmonyLib;

namespace UtilitiesPP
{
    /// <summary>
    /// Applies the global Surplus Power override to blueprint placement previews.
    /// When "Priority" mode is active we force every cloned entity to
    /// <see cref="EntityConfigData.IsElectricitySurplusConsumer"/> = true; when
    /// "PowerSaver" we write false. With "Default" (mode 0)
    /// we leave the blueprint's stored setting alone, which preserves prior behaviour for
    /// anyone not using this feature.
    ///
    /// The patch targets
    /// <c>Mafi.Unity.Ui.Controllers.LayoutEntityPlacing.StaticEntityMassPlacer</c>
    /// (Mafi.Unity) and patches its <c>SetEntitiesToClone</c> method, found through reflection.
    /// </summary>
    public static class SurplusBlueprintPatch
    {
        public static void ApplyPatches(Harmony harmony)
        {
            try
            {
                // The type is looked up by name in the assembly that defines UiComponent. A
                // missing type or method leaves the game unpatched, and the surplus setting then
                // has no effect on blueprints.
                var placerType = typeof(UiComponent).Assembly.GetType(
                    "Mafi.Unity.Ui.Controllers.LayoutEntityPlacing.StaticEntityMassPlacer");
                if (placerType == null)
                {
                    return;
                }

                var setEntitiesToClone = placerType.GetMethod("SetEntitiesToClone",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (setEntitiesToClone == null)
                {
                    return;
                }

                // The prefix is found by name, so renaming it silently disables the patch. Harmony
                // binds its argument by name, so the original must have a parameter called
                // configs; typing it as object fits any collection type.
                var prefix = typeof(SurplusBlueprintPatch).GetMethod("SetEntitiesToClonePrefix",
                    BindingFlags.NonPublic | BindingFlags.Static);
                var patchMethod = new HarmonyMethod(prefix);

                harmony.Patch(setEntitiesToClone, prefix: patchMethod);
            }
            catch { }
        }

        // Prefix on StaticEntityMassPlacer.SetEntitiesToClone.
        // Skip when surplus override is Default so untouched blueprints don't get rewritten.
        private static void SetEntitiesToClonePrefix(object configs)
        {
            try
            {
                // 0 is Default, 1 Priority and 2 PowerSaver. Any other value leaves entities
                // untouched.
                int mode = UtilitiesPPManager.SurplusBlueprintMode;
                if (mode == 0) return;
                var enumerable = configs as IEnumerable;
                if (enumerable == null) return;
                // The prefix returns void, so the original always runs afterwards, using the
                // configs edited in place. Elements that are not EntityConfigData are skipped.
                foreach (var o in enumerable)
                {
                    var cfg = o as EntityConfigData;
                    if (cfg == null) continue;
                    if (mode == 1) cfg.IsElectricitySurplusConsumer = true;
                    else if (mode == 2) cfg.IsElectricitySurplusConsumer = false;
                }
            }
            catch { }
        }
    }
}
