/*
 * Hides game objects by category whenever the filter flags in CategoryFilterState change.
 * Buildings are hidden by turning off renderers and colliders on their scene objects, decorations
 * and offices by removing them from the layout renderer and adding them back, and trees by
 * switching the whole tree pass. LateInit resolves the renderers and entity manager through
 * reflection and caches them; ApplyPatches subscribes to the change event and installs a Harmony
 * prefix on IsSelected. Two id sets record what is currently hidden, so each Apply pass only
 * toggles entities whose state differs, and ForceUnhideAll empties both sets. Changes that arrive
 * while the render sync hook is active are deferred to OnRendererSync, which also re-applies
 * periodically while anything is hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Mafi;
using Mafi.Core;
using Mafi.Core.Buildings.Offices;
using Mafi.Core.Buildings.Settlements;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;
using Mafi.Unity.Entities;
using Mafi.Unity.Entities.Static;
using Mafi.Unity.Terrain;
using UnityEngine;

namespace UtilitiesPP {
    /// <summary>
    /// Category filter for Mafi's "Colors & Category" panel. Per-save state lives on CategoryFilterState;
    /// the UI writes to it and raises OnFilterChanged; we react by hiding/showing.
    ///
    /// Techniques:
    ///  - Buildings: renderer/collider toggle on the MBs held by the MB-based entities renderer.
    ///  - Decorations + Offices: layout-renderer removal/re-add via reflection (AddEntityOnSync /
    ///    RemoveEntityOnSync).
    ///  - Trees: TreesRenderer.SetTreeRenderingState(bool) toggles the entire tree pass.
    ///  - StaticEntity.IsSelected gets a prefix patch that returns false for entities we've hidden.
    /// </summary>
    public static class CategoryFilterPatch {
        // Decoration proto-category detection
        private const string HousingCategoryId = "housingCategory";

        /// <summary>
        /// Ids of every entity hidden by any technique here, decorations and offices included; the
        /// IsSelected prefix reads this set.
        /// </summary>
        private static readonly HashSet<int> s_hiddenBuildingIds = new HashSet<int>();
        /// <summary>
        /// Per-prototype result of ShouldHideProto, keyed by ProtoKey; LateInit does not clear it,
        /// so results carry over between games.
        /// </summary>
        private static readonly Dictionary<string, bool> s_protoShouldHide = new Dictionary<string, bool>();
        // Tracks ids currently removed from the layout renderer (decorations + offices), so re-apply
        // is clean and we don't try to add twice.
        private static readonly HashSet<int> s_hiddenLayoutIds = new HashSet<int>();
        // Cached arg-template arrays per method, keyed by the exact MethodInfo (overload-aware).
        private static readonly Dictionary<MethodInfo, object[]> s_argTemplates = new Dictionary<MethodInfo, object[]>();

        // Cached reflection
        private static object s_mbRenderer;
        /// <summary>
        /// Property that returns the renderer's entity-to-MB pairs; it is read and enumerated again
        /// on every buildings pass.
        /// </summary>
        private static PropertyInfo s_renderedEntitiesProp;
        private static object s_treesRenderer;
        private static MethodInfo s_setTreeRenderingState;
        /// <summary>
        /// Key/Value accessors are taken from the first pair enumerated and reused for all later
        /// pairs.
        /// </summary>
        private static PropertyInfo s_kvpKeyProp;
        private static PropertyInfo s_kvpValueProp;

        private static object s_layoutRenderer;
        private static MethodInfo s_layoutAdd;
        private static MethodInfo s_layoutRemove;
        private static object s_entitiesManager;
        /// <summary>
        /// Open generic GetAllEntitiesOfType with no parameters; it is closed with
        /// MakeGenericMethod for the decoration or office type on each use.
        /// </summary>
        private static MethodInfo s_getAllOfType;
        private static Type s_decoType;
        private static Type s_officeType;

        // GameTime instance passed to layout renderer Add/RemoveEntityOnSync. Resolved at late-init.
        private static object s_gameTime;

        /// <summary>
        /// Set only after LateInit's resolves finish without throwing; the sync, enforce and wiggle
        /// entry points do nothing until then.
        /// </summary>
        private static bool s_initialized;

        // Coalescing: while the sync hook is active, a filter change only marks dirty, and the next
        // render sync does the apply.
        private static bool s_dirty;

        // Sync counter — throttles safety check so we don't run heavy collection iterations every frame
        // when nothing's hidden.
        private static int s_syncCounter;
        /// <summary>
        /// While anything is hidden, OnRendererSync counts syncs, re-applies on the 60th, and then
        /// counts again from zero.
        /// </summary>
        private const int SAFETY_INTERVAL = 60; // ~1 second at 60 FPS

        /// <summary>
        /// Unsubscribing first keeps a repeated call from attaching the handler twice, so one
        /// filter change runs one apply.
        /// </summary>
        public static void ApplyPatches(Harmony harmony) {
            CategoryFilterState.OnFilterChanged -= OnFilterChanged;
            CategoryFilterState.OnFilterChanged += OnFilterChanged;

            // Defensive: StaticEntity.IsSelected dereferences AllRenderedEntities[this] and raises
            // MatExpected if no MB. Now that we remove MBs for hidden entities via layout renderer,
            // the game can still call IsSelected on those ids. Prefix returns false if we've hidden it.
            MethodInfo isSelected = typeof(StaticEntity).GetMethod(
                "IsSelected",
                BindingFlags.Instance | BindingFlags.Public);
            // If the method isn't found, no prefix is installed and IsSelected runs unmodified.
            if (isSelected != null) {
                harmony.Patch(isSelected,
                    prefix: new HarmonyMethod(typeof(CategoryFilterPatch), nameof(StaticEntity_IsSelected_Prefix)));
            }
        }

        /// <summary>Skip IsSelected when the entity is one we've hidden — report it as not selected.</summary>
        private static bool StaticEntity_IsSelected_Prefix(StaticEntity __instance, ref bool __result) {
            // Returning false skips the original method, so a hidden id reports not selected
            // without touching its missing MB; every other entity falls through to the original.
            if (s_hiddenBuildingIds.Contains(__instance.Id.Value)) {
                __result = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Must run once the resolver holds the renderers. It rebuilds the cached references for
        /// the current game and then applies the stored filter through OnFilterChanged.
        /// </summary>
        public static void LateInit(DependencyResolver resolver) {
            // Drop cached state from any previous game. Resetting BEFORE resolves means the resolve
            // values below are guaranteed to be from the current game, not stale carryover.
            s_hiddenBuildingIds.Clear();
            s_hiddenLayoutIds.Clear();
            s_mbRenderer = null;
            s_treesRenderer = null;
            s_layoutRenderer = null;
            s_entitiesManager = null;
            s_kvpKeyProp = null;
            s_kvpValueProp = null;
            s_initialized = false;
            s_argTemplates.Clear();
            // Null forces the next ApplyTrees to call the renderer, even when the flag matches the
            // value from the previous game.
            s_lastTreesVisible = null;

            // An exception escaping this block leaves s_initialized false, which disables the
            // sync-driven paths for this game.
            try {
                // MB renderer
                var mbType = UtilitiesReflection.GetTypeOrWarn(
                    "Mafi.Unity.Entities.MbBasedEntitiesRenderer, Mafi.Unity",
                    "Utilities++ category filter (buildings renderer)");
                if (mbType != null) {
                    Option<object> mbRenderer = resolver.TryResolve(mbType);
                    if (mbRenderer.HasValue) {
                        s_mbRenderer = mbRenderer.Value;
                        s_renderedEntitiesProp = mbType.GetProperty(
                            "RenderedEntities",
                            BindingFlags.Instance | BindingFlags.Public);
                    }
                }

                // Trees renderer
                var treesType = UtilitiesReflection.GetTypeOrWarn(
                    "Mafi.Unity.Terrain.TreesRenderer, Mafi.Unity",
                    "Utilities++ category filter (trees renderer)");
                if (treesType != null) {
                    Option<object> treesRenderer = resolver.TryResolve(treesType);
                    if (treesRenderer.HasValue) {
                        s_treesRenderer = treesRenderer.Value;
                        s_setTreeRenderingState = treesType.GetMethod(
                            "SetTreeRenderingState",
                            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    }
                }

                // Layout renderer
                var layoutType = UtilitiesReflection.GetTypeOrWarn(
                    "Mafi.Unity.Entities.Static.InstancedChunkBasedLayoutEntitiesRenderer, Mafi.Unity",
                    "Utilities++ category filter (layout renderer)");
                if (layoutType != null) {
                    Option<object> layoutRenderer = resolver.TryResolve(layoutType);
                    if (layoutRenderer.HasValue) {
                        s_layoutRenderer = layoutRenderer.Value;
                        s_layoutAdd = layoutType.GetMethod(
                            "AddEntityOnSync",
                            BindingFlags.Instance | BindingFlags.Public);
                        s_layoutRemove = layoutType.GetMethod(
                            "RemoveEntityOnSync",
                            BindingFlags.Instance | BindingFlags.Public);
                    }
                }

                // Entity manager + proto types
                s_decoType   = UtilitiesReflection.GetTypeOrWarn(
                    "Mafi.Core.Buildings.Settlements.SettlementDecorationModule, Mafi.Core",
                    "Utilities++ category filter (decoration entity)");
                s_officeType = UtilitiesReflection.GetTypeOrWarn(
                    "Mafi.Core.Buildings.Offices.OfficeBuilding, Mafi.Core",
                    "Utilities++ category filter (office entity)");
                var emType = UtilitiesReflection.GetTypeOrWarn(
                    "Mafi.Core.Entities.EntitiesManager, Mafi.Core",
                    "Utilities++ category filter (entities manager)");
                if (emType != null) {
                    Option<object> entitiesManager = resolver.TryResolve(emType);
                    if (entitiesManager.HasValue) {
                        s_entitiesManager = entitiesManager.Value;
                        foreach (MethodInfo m in emType.GetMethods(BindingFlags.Instance | BindingFlags.Public)) {
                            // The first public, zero-parameter generic overload wins; any other
                            // overload with the same name is skipped.
                            if (m.Name == "GetAllEntitiesOfType" && m.IsGenericMethodDefinition && m.GetParameters().Length == 0) {
                                s_getAllOfType = m; break;
                            }
                        }
                    }
                }

                // GameTime — pass instance to layout Add/Remove. Resolve best-effort.
                try {
                    s_gameTime = resolver.Resolve<GameTime>();
                } catch {
                    // When GameTime can't be resolved, a freshly constructed instance is passed to
                    // the layout calls instead.
                    s_gameTime = new GameTime();
                }

                s_initialized = true;
                // Applies the filter loaded for this save, either immediately or on the next sync
                // if the hook is active.
                OnFilterChanged();
            } catch {
            }
        }

        /// <summary>
        /// Filter state changed. While the sync hook is active, defer the work to the next render
        /// sync; otherwise apply immediately.
        /// </summary>
        private static void OnFilterChanged() {
            // While HeightFilterPatch reports its sync hook active, the change is only flagged for
            // OnRendererSync; several changes before the next sync collapse into one apply.
            if (HeightFilterPatch.SyncHookActive) {
                s_dirty = true;
                return;
            }
            ApplyAll();
        }

        /// <summary>
        /// The order is fixed: MB buildings, then layout decorations, then layout offices, then
        /// trees. Each pass returns early if any of its cached references is missing.
        /// </summary>
        private static void ApplyAll() {
            ApplyBuildings();
            ApplyDecorations();
            ApplyOffices();
            ApplyTrees();
        }

        /// <summary>
        /// Render sync hook. Pending dirty change applies here. Otherwise re-applies hides if anything
        /// is currently hidden and the safety interval has elapsed.
        /// </summary>
        public static void OnRendererSync() {
            if (!s_initialized) {
                return;
            }
            try {
                // A pending change takes priority: it is applied once and the safety counter
                // restarts, which pushes the periodic re-apply back a full interval.
                if (s_dirty) {
                    s_dirty = false;
                    s_syncCounter = 0;
                    ApplyAll();
                    return;
                }
                // Example: with only trees hidden and no further changes, ApplyAll runs on every
                // 60th sync. While no flag is set, the counter stays where it is.
                if (CategoryFilterState.AnyHidden) {
                    s_syncCounter++;
                    if (s_syncCounter >= SAFETY_INTERVAL) {
                        s_syncCounter = 0;
                        ApplyAll();
                    }
                }
            } catch {
            }
        }

        /// <summary>Re-enforcement of any active hide state. Does nothing while the sync hook is active.</summary>
        public static void EnforceFilter() {
            if (!s_initialized) {
                return;
            }
            // While the hook is active, enforcement is left to OnRendererSync.
            if (HeightFilterPatch.SyncHookActive) {
                return;
            }
            ApplyAll();
        }

        /// <summary>Re-show everything we hid, then re-apply visibility from scratch.</summary>
        public static void WiggleAndApply() {
            if (!s_initialized) {
                return;
            }
            try {
                // ForceUnhideAll clears both id sets, so every Apply pass below treats each entity
                // as visible and reissues hides against the current MBs and layout state.
                ForceUnhideAll();
                ApplyBuildings();
                ApplyDecorations();
                ApplyOffices();
                ApplyTrees();
            } catch {
            }
        }

        /// <summary>Re-show every entity we previously hid — called before re-applying, so hidden
        /// entities don't stay invisible after the game re-creates their MBs.</summary>
        private static void ForceUnhideAll() {
            try {
                // Renderers are re-enabled only for hidden ids whose entry is still in
                // RenderedEntities; ids without an MB are simply dropped when the set is cleared.
                if (s_mbRenderer != null && s_renderedEntitiesProp != null && s_hiddenBuildingIds.Count > 0) {
                    var kvps = s_renderedEntitiesProp.GetValue(s_mbRenderer) as IEnumerable;
                    if (kvps != null) {
                        foreach (object kvp in kvps) {
                            if (s_kvpKeyProp == null) {
                                Type t = kvp.GetType();
                                s_kvpKeyProp = t.GetProperty("Key");
                                s_kvpValueProp = t.GetProperty("Value");
                            }
                            // Without Key/Value accessors the pairs can't be read, so the building
                            // loop stops, but the layout and tree steps still run.
                            if (s_kvpKeyProp == null || s_kvpValueProp == null) break;
                            IStaticEntity e = s_kvpKeyProp.GetValue(kvp) as IStaticEntity;
                            if (e != null && s_hiddenBuildingIds.Contains(e.Id.Value)) {
                                EntityMb mb = s_kvpValueProp.GetValue(kvp) as EntityMb;
                                if (mb != null) SetEntityVisible(mb, true);
                            }
                        }
                    }
                }
                // Hidden decorations and offices are added back to the layout renderer before
                // s_hiddenLayoutIds is cleared, so none of them stays removed with no record of
                // it.
                if (s_layoutRenderer != null && s_layoutAdd != null && s_entitiesManager != null
                    && s_getAllOfType != null && s_hiddenLayoutIds.Count > 0) {
                    if (s_decoType != null) {
                        var entities = s_getAllOfType.MakeGenericMethod(s_decoType).Invoke(s_entitiesManager, null) as IEnumerable;
                        if (entities != null) {
                            foreach (object e in entities) {
                                IStaticEntity st = e as IStaticEntity;
                                if (st != null && s_hiddenLayoutIds.Contains(st.Id.Value)) {
                                    InvokeLayout(s_layoutAdd, e);
                                }
                            }
                        }
                    }
                    if (s_officeType != null) {
                        var entities = s_getAllOfType.MakeGenericMethod(s_officeType).Invoke(s_entitiesManager, null) as IEnumerable;
                        if (entities != null) {
                            foreach (object e in entities) {
                                IStaticEntity st = e as IStaticEntity;
                                if (st != null && s_hiddenLayoutIds.Contains(st.Id.Value)) {
                                    InvokeLayout(s_layoutAdd, e);
                                }
                            }
                        }
                    }
                }
                // Trees are switched on unconditionally and the cached state is updated, so
                // ApplyTrees hides them again only if HideTrees is set.
                if (s_treesRenderer != null && s_setTreeRenderingState != null) {
                    s_setTreeRenderingState.Invoke(s_treesRenderer, new object[] { true });
                    s_lastTreesVisible = true;
                }
                // Clearing here also ends the IsSelected short-circuit for all of these ids.
                s_hiddenBuildingIds.Clear();
                s_hiddenLayoutIds.Clear();
            } catch {
            }
        }

        // ----- Decorations: layout renderer remove/add -----
        private static void ApplyDecorations() {
            // Decorations follow the buildings flag, and only those whose prototype
            // ShouldHideProto classifies as housing are removed; all others stay in the layout
            // renderer.
            try {
                if (s_entitiesManager == null || s_getAllOfType == null || s_decoType == null
                    || s_layoutRenderer == null || s_layoutAdd == null || s_layoutRemove == null) return;
                bool want = CategoryFilterState.HideBuildings;
                var entities = s_getAllOfType.MakeGenericMethod(s_decoType).Invoke(s_entitiesManager, null) as IEnumerable;
                if (entities == null) return;
                foreach (object e in entities) {
                    IStaticEntity st = e as IStaticEntity;
                    if (st == null) continue;
                    int id = st.Id.Value;
                    bool hideThis = want && ShouldHideProto(st.Prototype);
                    bool currentlyHidden = s_hiddenLayoutIds.Contains(id);
                    if (hideThis && !currentlyHidden) {
                        // A removed id goes into both sets: s_hiddenLayoutIds drives re-adding,
                        // and s_hiddenBuildingIds makes IsSelected answer false.
                        InvokeLayout(s_layoutRemove, e);
                        s_hiddenLayoutIds.Add(id);
                        s_hiddenBuildingIds.Add(id);
                    } else if (currentlyHidden && !hideThis) {
                        InvokeLayout(s_layoutAdd, e);
                        s_hiddenLayoutIds.Remove(id);
                        s_hiddenBuildingIds.Remove(id);
                    }
                }
            } catch {
            }
        }

        private static void ApplyOffices() {
            try {
                if (s_entitiesManager == null || s_getAllOfType == null || s_officeType == null
                    || s_layoutRenderer == null || s_layoutAdd == null || s_layoutRemove == null) return;
                // Offices follow their own flag and, unlike decorations, are hidden without any
                // prototype check.
                bool want = CategoryFilterState.HideOffices;
                var entities = s_getAllOfType.MakeGenericMethod(s_officeType).Invoke(s_entitiesManager, null) as IEnumerable;
                if (entities == null) return;
                foreach (object e in entities) {
                    IStaticEntity st = e as IStaticEntity;
                    if (st == null) continue;
                    int id = st.Id.Value;
                    bool currentlyHidden = s_hiddenLayoutIds.Contains(id);
                    if (want && !currentlyHidden) {
                        InvokeLayout(s_layoutRemove, e);
                        s_hiddenLayoutIds.Add(id);
                        s_hiddenBuildingIds.Add(id);
                    } else if (currentlyHidden && !want) {
                        InvokeLayout(s_layoutAdd, e);
                        s_hiddenLayoutIds.Remove(id);
                        s_hiddenBuildingIds.Remove(id);
                    }
                }
            } catch {
            }
        }

        // Cache the argument array per method so we only allocate once per overload.
        // Args 1..N: GameTime→cached instance, enum→value 0, value→Activator default, ref→null.
        private static void InvokeLayout(MethodInfo m, object entity) {
            // Slot 0 carries the entity and the other slots are filled once from the parameter
            // types. Example: a method taking (entity, GameTime, an enum) gets the template
            // [entity, s_gameTime, enum value 0]. The same array is reused, so slot 0 is
            // overwritten on every call.
            try {
                object[] template;
                if (!s_argTemplates.TryGetValue(m, out template)) {
                    ParameterInfo[] ps = m.GetParameters();
                    template = new object[ps.Length];
                    // The loop starts at 1 because slot 0 always receives the entity, whatever its
                    // declared type.
                    for (int i = 1; i < ps.Length; i++) {
                        Type t = ps[i].ParameterType;
                        if (t == typeof(GameTime)) {
                            template[i] = s_gameTime;
                        } else if (t.IsEnum) {
                            template[i] = Enum.ToObject(t, 0);
                        } else if (t.IsValueType) {
                            template[i] = Activator.CreateInstance(t);
                        } else {
                            template[i] = null;
                        }
                    }
                    s_argTemplates.Add(m, template);
                }
                template[0] = entity;
                m.Invoke(s_layoutRenderer, template);
                template[0] = null; // release reference so the entity can be GC'd
            } catch {
            }
        }

        // ----- Trees -----
        private static bool? s_lastTreesVisible;
        /// <summary>
        /// s_lastTreesVisible holds the last state sent to the renderer, and null means unknown, so
        /// the first pass always sends. Example: HideTrees true after a reset gives wantVisible
        /// false; null differs from false, so SetTreeRenderingState(false) is invoked and false is
        /// cached.
        /// </summary>
        private static void ApplyTrees() {
            try {
                if (s_treesRenderer == null || s_setTreeRenderingState == null) return;
                bool wantVisible = !CategoryFilterState.HideTrees;
                if (s_lastTreesVisible == wantVisible) {
                    // No change — skip the Mafi call.
                    return;
                }
                s_setTreeRenderingState.Invoke(s_treesRenderer, new object[] { wantVisible });
                s_lastTreesVisible = wantVisible;
            } catch {
            }
        }

        // ----- Buildings (MB visibility toggle) -----
        private static void ApplyBuildings() {
            // Walks the renderer's live entity-to-MB pairs, so only entities that currently have
            // an MB are considered. An entity that should be hidden gets its renderers and
            // colliders turned off and its id recorded.
            try {
                if (s_mbRenderer == null || s_renderedEntitiesProp == null) return;
                bool want = CategoryFilterState.HideBuildings;
                var kvps = s_renderedEntitiesProp.GetValue(s_mbRenderer) as IEnumerable;
                if (kvps == null) return;
                foreach (object kvp in kvps) {
                    if (s_kvpKeyProp == null) {
                        Type t = kvp.GetType();
                        s_kvpKeyProp = t.GetProperty("Key");
                        s_kvpValueProp = t.GetProperty("Value");
                    }
                    // Returning here abandons the whole pass, because the pair type can't be read.
                    if (s_kvpKeyProp == null || s_kvpValueProp == null) return;
                    IStaticEntity e = s_kvpKeyProp.GetValue(kvp) as IStaticEntity;
                    if (e == null) continue;
                    EntityMb mb = s_kvpValueProp.GetValue(kvp) as EntityMb;
                    if (mb == null) continue;

                    int id = e.Id.Value;
                    // Hiding needs both the buildings flag and a housing prototype; with the flag
                    // off, every recorded id found here is shown again.
                    bool hideThis = want && ShouldHideProto(e.Prototype);
                    bool currentlyHidden = s_hiddenBuildingIds.Contains(id);
                    if (hideThis && !currentlyHidden) {
                        SetEntityVisible(mb, false);
                        s_hiddenBuildingIds.Add(id);
                    } else if (currentlyHidden && !hideThis) {
                        SetEntityVisible(mb, true);
                        s_hiddenBuildingIds.Remove(id);
                    }
                }
            } catch {
            }
        }

        /// <summary>
        /// Toggle visibility on an entity MB and all its renderer/collider descendants.
        /// </summary>
        private static void SetEntityVisible(EntityMb mb, bool visible) {
            // The true argument includes inactive children. Only the components' enabled flags
            // change, so the GameObject stays active; turning off colliders as well keeps the
            // object from being hit by clicks or raycasts. The null check on gameObject also
            // catches destroyed objects through Unity's equality override.
            try {
                if (mb == null || mb.gameObject == null) return;
                foreach (Renderer r in mb.gameObject.GetComponentsInChildren<Renderer>(true)) {
                    r.enabled = visible;
                }
                foreach (Collider c in mb.gameObject.GetComponentsInChildren<Collider>(true)) {
                    c.enabled = visible;
                }
            } catch {
            }
        }

    /// <summary>
    /// Returns true if the entity prototype is classified as a "housing" entity (settlement module
    /// interface or "housingCategory" graphics category). Cached per-proto.
    /// </summary>
    private static bool ShouldHideProto(object proto) {
        // Checks first for an implemented interface named ISettlementSquareModuleProto or
        // ISettlementModuleProto, then for a graphics category whose id value is housingCategory;
        // names are compared as strings. A null prototype is never hidden and is not cached.
        if (proto == null) return false;
        string key = ProtoKey(proto);
        bool cached;
        if (s_protoShouldHide.TryGetValue(key, out cached)) {
            return cached;
        }

        bool shouldHide = false;
        try {
            // Match the settlement module proto interfaces.
            Type[] ifaces = proto.GetType().GetInterfaces();
            for (int i = 0; i < ifaces.Length; i++) {
                string name = ifaces[i].Name;
                if (name == "ISettlementSquareModuleProto" || name == "ISettlementModuleProto") {
                    shouldHide = true;
                    break;
                }
            }
            if (!shouldHide) {
                // Fallback: category id "housingCategory" in Graphics.Categories.
                object graphics = GetMemberValue(proto, "Graphics");
                IEnumerable cats = graphics == null ? null : GetMemberValue(graphics, "Categories") as IEnumerable;
                if (cats != null) {
                    var e = cats.GetEnumerator();
                    while (e.MoveNext()) {
                        // Each step goes through GetMemberValue, so a member missing anywhere in
                        // the chain yields null and the category simply doesn't match.
                        object cat = GetMemberValue(e.Current, "CategoryProto");
                        object id = cat == null ? null : GetMemberValue(cat, "Id");
                        string catId = id == null ? null : GetMemberValue(id, "Value") as string;
                        if (catId == HousingCategoryId) {
                            shouldHide = true;
                            break;
                        }
                    }
                }
            }
        } catch {
        }
        // The result is cached even when reflection threw, keeping whatever had been found before
        // the exception.
        s_protoShouldHide[key] = shouldHide;
        return shouldHide;
    }

    /// <summary>
    /// Prefers the prototype's Id.Value string; if it is missing or empty, the type's full name is
    /// used, so id-less prototypes of one type share a cache entry.
    /// </summary>
    private static string ProtoKey(object proto) {
        try {
            object id = GetMemberValue(proto, "Id");
            string name = id == null ? null : GetMemberValue(id, "Value") as string;
            if (!string.IsNullOrEmpty(name)) return name;
        } catch { }
        return proto.GetType().FullName;
    }

        /// <summary>
        /// Tries a public instance property first and a public field second, and returns null if
        /// neither exists, so a missing member ends a lookup chain with null.
        /// </summary>
        private static object GetMemberValue(object obj, string name) {
            if (obj == null) return null;
            Type t = obj.GetType();
            PropertyInfo p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
            if (p != null) return p.GetValue(obj);
            FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public);
            if (f != null) return f.GetValue(obj);
            return null;
        }
    }
}
