using System;
using System.Reflection;
using Harmony = HarmonyLib.Harmony;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;
using UnityEngine;
using UnityEngine.UIElements;

namespace UtilitiesPP;

/// <summary>
/// Utility to make UiToolkit windows draggable by their titlebar.
/// Also provides a best-effort patch for persisting drag window positions (see <see cref="WindowPositionPatch"/>).
/// </summary>
public static class WindowHelper {
    /// <summary>Enable window dragging by titlebar using reflection.</summary>
    public static void MakeDraggable(UiComponent window) {
        try {
            // Check if UiToolkit windows have MakeMovable method
            MethodInfo? makeMovableMethod = window.GetType().GetMethod("MakeMovable",
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            // If the window type has no MakeMovable, the window stays where it opens.
            if (makeMovableMethod != null) {
                makeMovableMethod.Invoke(window, null);
            }
        } catch {
            // Method may not exist - window still works in center position
        }
    }
}

/// <summary>
/// Best-effort window position persistence:
/// - Patch: Window.Open(UiRoot, UiLayer) postfix — for BaseInspector&lt;T&gt;-derived windows and
///   tracked mod windows (name heuristic), restore the saved position once per instance.
/// </summary>
public static class WindowPositionPatch {
    private static Type? s_baseInspectorOpenType;

    public static void Apply(Harmony harmony) {
        try {
            Type? windowType = null;
            Type? uiRootType = null;
            Type? uiLayerType = null;
            // Types are found by name across all loaded assemblies; the loop stops once all four
            // are found.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                if (s_baseInspectorOpenType == null) {
                    // The open generic definition is kept so OpenPostfix can match any
                    // BaseInspector<T> subtype.
                    s_baseInspectorOpenType = assembly.GetType("Mafi.Unity.Ui.Library.Inspectors.BaseInspector`1");
                }
                if (windowType == null) {
                    windowType = assembly.GetType("Mafi.Unity.UiToolkit.Library.Window");
                }
                if (uiRootType == null) {
                    uiRootType = assembly.GetType("Mafi.Unity.UiToolkit.UiRoot");
                }
                if (uiLayerType == null) {
                    uiLayerType = assembly.GetType("Mafi.Unity.UiToolkit.UiLayer");
                }
                if (s_baseInspectorOpenType != null && windowType != null && uiRootType != null && uiLayerType != null) {
                    break;
                }
            }

            // If any type is missing, no patch is applied and positions are not restored.
            if (s_baseInspectorOpenType == null || windowType == null || uiRootType == null || uiLayerType == null) {
                return;
            }

            // Matched by exact (UiRoot, UiLayer) parameters so another overload is not patched.
            MethodInfo? openMethod = windowType.GetMethod(
                "Open",
                BindingFlags.Public | BindingFlags.Instance,
                null,
                new[] { uiRootType, uiLayerType },
                null
            );

            if (openMethod == null) {
                return;
            }

            harmony.Patch(
                openMethod,
                postfix: new HarmonyLib.HarmonyMethod(typeof(WindowPositionPatch), nameof(OpenPostfix))
            );
        } catch {
            // Best-effort only: failing to patch Open won't break the mod.
        }
    }

    public static void OpenPostfix(object __instance) {
        try {
            if (!WindowPositionPersistence.IsEnabled) {
                return;
            }
            if (__instance == null) {
                return;
            }

            if (s_baseInspectorOpenType == null) {
                return;
            }

            Type instType = __instance.GetType();
            string? fullName = instType.FullName;
            if (string.IsNullOrEmpty(fullName)) {
                return;
            }

            Type? t = instType;
            bool isBaseInspectorGeneric = false;
            // Walks the base chain because the generic BaseInspector may sit several levels above
            // the concrete type.
            while (t != null && t != typeof(object)) {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == s_baseInspectorOpenType) {
                    isBaseInspectorGeneric = true;
                    break;
                }
                t = t.BaseType;
            }

            // Also register mod windows that are not BaseInspector-derived.
            if (!isBaseInspectorGeneric && WindowPositionPersistence.IsTrackedModWindowType(fullName)) {
                isBaseInspectorGeneric = true;
                WindowPositionPersistence.RegisterTrackedModWindowInstance(__instance);
            }

            if (!isBaseInspectorGeneric) {
                return;
            }

            // Once per instance: UiToolkit Open() may run repeatedly; avoid reapplying (and avoid fighting user drag).
            if (!WindowPositionPersistence.TryMarkRestored(__instance)) {
                return;
            }

            // Saved positions are keyed by the full type name, so all instances of one window type
            // share one position.
            if (WindowPositionPersistence.TryGetSavedPosition(fullName, out Vector2 pos)) {
                WindowPositionPersistence.TryWriteTranslate(__instance, pos);
            }
        } catch {
            // Best-effort only.
        }
    }
}
