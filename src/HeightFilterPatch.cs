using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Mafi.Core;
using Mafi.Core.Entities.Static;
using Mafi.Core.Factory.Transports;
using Mafi.Unity.Entities.Static;

namespace UtilitiesPP {
    /// <summary>
    /// Height filter for belts and pipes, plus the Lifts / Sorters / Balancers category flags.
    ///
    /// A postfix on the layout renderer's per-frame SyncUpdate removes (RemoveEntityOnSync) every
    /// transport whose Height level is hidden in HeightFilterState, and every lift, sorter or
    /// balancer whose CategoryFilterState hide flag is set; it re-adds (AddEntityOnSync) those that
    /// show again. StaticEntity.IsSelected gets a prefix that reports hidden ones as not selected.
    /// Each sync ends with CategoryFilterPatch.OnRendererSync().
    /// </summary>
    public static class HeightFilterPatch {
        // Entities currently removed from the layout renderer, by id. Holding the entity lets us
        // re-add it without looking it up again.
        private static readonly Dictionary<int, IStaticEntity> s_hidden = new Dictionary<int, IStaticEntity>();

        // The renderer the ids above were removed from. A new renderer means a newly loaded game.
        private static InstancedChunkBasedLayoutEntitiesRenderer s_renderer;

        // Set by a filter change; the next sync applies it.
        private static bool s_dirty;

        private static bool s_syncHookActive;

        /// <summary>True once the render-sync hook is in place.</summary>
        public static bool SyncHookActive { get { return s_syncHookActive; } }

        /// <summary>
        /// Unsubscribing before subscribing keeps repeated calls from attaching the handler twice.
        /// </summary>
        public static void Apply(Harmony harmony) {
            HeightFilterState.OnChanged -= MarkDirty;
            HeightFilterState.OnChanged += MarkDirty;
            CategoryFilterState.OnFilterChanged -= MarkDirty;
            CategoryFilterState.OnFilterChanged += MarkDirty;

            try {
                // A second prefix next to CategoryFilterPatch's: each reports its own hidden
                // entities as not selected.
                MethodInfo isSelected = typeof(StaticEntity).GetMethod(
                    "IsSelected",
                    BindingFlags.Instance | BindingFlags.Public);
                if (isSelected != null) {
                    harmony.Patch(isSelected,
                        prefix: new HarmonyMethod(typeof(HeightFilterPatch), nameof(StaticEntity_IsSelected_Prefix)));
                }

                MethodInfo syncUpdate = typeof(InstancedChunkBasedLayoutEntitiesRenderer).GetMethod(
                    "SyncUpdate",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new Type[] { typeof(GameTime) }, null);
                // Without the hook the filter does nothing, and CategoryFilterPatch keeps
                // applying its changes at once (SyncHookActive stays false).
                if (syncUpdate != null) {
                    harmony.Patch(syncUpdate,
                        postfix: new HarmonyMethod(typeof(HeightFilterPatch), nameof(SyncUpdate_Postfix)));
                    s_syncHookActive = true;
                }
            } catch {
            }
        }

        private static void MarkDirty() {
            s_dirty = true;
        }

        /// <summary>Skip IsSelected when the entity is one we've hidden — report it as not selected.</summary>
        private static bool StaticEntity_IsSelected_Prefix(StaticEntity __instance, ref bool __result) {
            if (s_hidden.ContainsKey(__instance.Id.Value)) {
                __result = false;
                return false;
            }
            return true;
        }

        /// <summary>Render sync hook: runs after the renderer has taken in new and destroyed entities.</summary>
        private static void SyncUpdate_Postfix(InstancedChunkBasedLayoutEntitiesRenderer __instance, GameTime time) {
            try {
                if (!ReferenceEquals(__instance, s_renderer)) {
                    // Ids from the previous game's renderer mean nothing here.
                    s_renderer = __instance;
                    s_hidden.Clear();
                    s_dirty = true;
                }
                // While anything is hidden every sync runs a pass, so entities built at a hidden
                // level or of a hidden kind disappear in the frame they are first drawn.
                if (s_dirty || s_hidden.Count > 0 || HeightFilterState.AnyHidden
                    || CategoryFilterState.HideLifts || CategoryFilterState.HideSorters || CategoryFilterState.HideBalancers) {
                    s_dirty = false;
                    ApplyFilter(__instance, time);
                }
            } catch {
            }
            CategoryFilterPatch.OnRendererSync();
        }

        private static void ApplyFilter(InstancedChunkBasedLayoutEntitiesRenderer renderer, GameTime time) {
            // Re-add the hidden ones that show again; forget destroyed ones (the renderer no
            // longer knows them).
            List<int> done = new List<int>();
            foreach (KeyValuePair<int, IStaticEntity> kv in s_hidden) {
                if (kv.Value.IsDestroyed) {
                    done.Add(kv.Key);
                } else if (!ShouldHide(kv.Value)) {
                    renderer.AddEntityOnSync(kv.Value, time);
                    done.Add(kv.Key);
                }
            }
            foreach (int id in done) {
                s_hidden.Remove(id);
            }

            // Remove the drawn ones that should be hidden. A snapshot, since removing changes the
            // drawn set.
            List<IStaticEntity> drawn = new List<IStaticEntity>(renderer.DrawnEntities);
            foreach (IStaticEntity e in drawn) {
                if (ShouldHide(e)) {
                    renderer.RemoveEntityOnSync(e, time);
                    s_hidden[e.Id.Value] = e;
                }
            }
        }

        /// <summary>
        /// Belts and pipes follow their level; lifts, sorters and balancers follow only their
        /// category flag, regardless of level. Anything else is left alone.
        /// </summary>
        private static bool ShouldHide(IStaticEntity e) {
            if (e is Transport) return !HeightFilterState.IsLevelVisible(e.Height);
            if (e is Lift) return CategoryFilterState.HideLifts;
            if (e is Sorter) return CategoryFilterState.HideSorters;
            if (e is Balancer) return CategoryFilterState.HideBalancers;
            return false;
        }
    }
}
