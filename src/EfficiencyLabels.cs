/*
 * Tracks machines by entity id and, while the overlay is enabled, gives each one a floating status
 * label. A label is a root object with a TextMesh, a billboard that follows the building and an
 * updater, plus a background panel and frame that use shared materials and meshes. Three maps
 * keyed by entity id hold the machine, its building object and its label, and registrations
 * survive HideAll so ShowAll can rebuild labels. RegisterMachine and RescanAllMachinesAndRecreate
 * add and prune entries, EnsureHealthy rebuilds destroyed labels or materials, and the Apply
 * methods push alpha, text size and panel size onto the shared materials and every live label.
 */
using System.Collections.Generic;
using Mafi.Core.Entities;
using Mafi.Core.Factory.Machines;
using UnityEngine;

namespace UtilitiesPP
{
    public static class EfficiencyLabels
    {
        /// <summary>
        /// s_machines is the registration list; an id that is missing from s_labelGos, or mapped
        /// there to a destroyed object, means that label must be rebuilt.
        /// </summary>
        private static readonly Dictionary<int, Machine> s_machines = new Dictionary<int, Machine>();
        private static readonly Dictionary<int, GameObject> s_buildingGos = new Dictionary<int, GameObject>();
        private static readonly Dictionary<int, GameObject> s_labelGos = new Dictionary<int, GameObject>();

        /// <summary>
        /// Height added above the tallest building renderer; LABEL_Y_DEFAULT is used when a
        /// building has no usable renderer.
        /// </summary>
        private const float LABEL_Y_PAD = 2.0f;
        private const float LABEL_Y_DEFAULT = 14f;

        /// <summary>
        /// The Apply methods and EnsureHealthy find children by these names with transform.Find,
        /// and GetLabelY skips renderers that carry them, so renaming one means changing every use.
        /// </summary>
        private const string LABEL_NAME = "UPP_EfficiencyLabel";
        private const string BG_NAME = "UPP_EfficiencyBg";
        private const string FRAME_NAME = "UPP_EfficiencyBg_frame";

        // Overlay background size behind the text label.
        private const float BG_WIDTH = 4.2f;   // horizontal world units
        private const float BG_HEIGHT = 1.6f;   // vertical world units

        // Frame outline thickness on each side (in BG_WIDTH/HEIGHT units).
        private const float FRAME_PAD = 0.18f;

        // Default text character size.
        private const float DEFAULT_CHAR_SIZE = 0.18f;

        // Shared materials and meshes for the background panel and its frame.
        // Material color is mutated at runtime by ApplyBgAlpha without rebuilding meshes.
        private static Material s_bgMaterial;
        private static Material s_frameMaterial;
        /// <summary>
        /// The meshes are unit-sized and each label sets its size through localScale, so one mesh
        /// serves every label.
        /// </summary>
        private static Mesh s_quadMesh;
        private static Mesh s_frameMesh;

        public static void Clear()
        {
            // Only label objects are destroyed; building objects belong to the game, and the
            // shared materials and meshes survive Clear.
            foreach (var kvp in s_labelGos)
            {
                if (kvp.Value != null) Object.Destroy(kvp.Value);
            }
            s_machines.Clear();
            s_buildingGos.Clear();
            s_labelGos.Clear();
        }

        public static void RegisterMachine(int entityId, GameObject buildingGo, Machine machine)
        {
            if (buildingGo == null || machine == null) return;

            if (s_machines.TryGetValue(entityId, out var existing))
            {
                // The same id can be registered again during a rescan; for the same machine
                // instance with a live label, only the billboard target moves, so no destroy and
                // rebuild happens.
                bool sameMachine = ReferenceEquals(existing, machine);
                bool hasLabel = s_labelGos.TryGetValue(entityId, out var existingLabel) && existingLabel != null;
                if (sameMachine && hasLabel)
                {
                    // Same machine, label alive — refresh the tracked building go and bind to fresh target.
                    s_buildingGos[entityId] = buildingGo;
                    var labelBillboard = existingLabel.GetComponent<EfficiencyBillboard>();
                    if (labelBillboard != null) labelBillboard.Target = buildingGo;
                    return;
                }
                else
                {
                    // A different machine under the same id, or a destroyed label, drops the old
                    // label so that a fresh one is built below.
                    if (s_labelGos.TryGetValue(entityId, out var oldLabel))
                    {
                        if (oldLabel != null) Object.Destroy(oldLabel);
                        s_labelGos.Remove(entityId);
                    }
                }
            }

            s_machines[entityId] = machine;
            s_buildingGos[entityId] = buildingGo;

            // With the overlay off the machine is only recorded, and ShowAll creates its label
            // later.
            if (EfficiencyOverlayState.Enabled)
                CreateLabel(entityId);
        }

        /// <summary>Re-find all alive Machine entities in the scene, clean up stale labels, ensure visible.</summary>
        public static void RescanAllMachinesAndRecreate(IEntitiesManager entitiesManager)
        {
            try
            {
                // Skip destroyed MonoBehaviours and those without a machine entity.
                var allEntityMbs = Object.FindObjectsByType<Mafi.Unity.Entities.EntityMb>(FindObjectsSortMode.None);
                // Maps entity id to the scene object of each machine entity found in the loaded
                // scene.
                var byEntityId = new Dictionary<int, GameObject>();
                foreach (var mb in allEntityMbs)
                {
                    if (mb == null || mb.Entity == null) continue;
                    if (mb.Entity is Machine m)
                        byEntityId[m.Id.Value] = mb.gameObject;
                }

                int re = 0;
                // Machines with no scene object are not registered here; entries from earlier
                // registrations stay unless the manager no longer lists that machine.
                foreach (var m in entitiesManager.GetAllEntitiesOfType<Machine>())
                {
                    if (byEntityId.TryGetValue(m.Id.Value, out var buildingGo))
                    {
                        RegisterMachine(m.Id.Value, buildingGo, m);
                        re++;
                    }
                }

                var aliveMachineIds = new HashSet<int>();
                foreach (var m in entitiesManager.GetAllEntitiesOfType<Machine>())
                    aliveMachineIds.Add(m.Id.Value);

                // Stale ids are collected first because removing from s_machines while enumerating
                // its keys would throw.
                var staleIds = new List<int>();
                foreach (var key in s_machines.Keys)
                {
                    if (!aliveMachineIds.Contains(key))
                        staleIds.Add(key);
                }
                foreach (var key in staleIds)
                {
                    if (s_labelGos.TryGetValue(key, out var go))
                    {
                        if (go != null) Object.Destroy(go);
                    }
                    s_labelGos.Remove(key);
                    s_machines.Remove(key);
                    s_buildingGos.Remove(key);
                }
            }
            catch { /* rescan is best-effort */ }
        }

        public static void ShowAll()
        {
            // The keys are copied because CreateLabel removes an entry whose building object is
            // gone, which would break enumeration of s_machines.
            var ids = new List<int>(s_machines.Keys);
            foreach (var entityId in ids)
            {
                // ContainsKey is true for a label that was destroyed but is still mapped, so such
                // labels are left for EnsureHealthy to rebuild.
                if (!s_labelGos.ContainsKey(entityId))
                    CreateLabel(entityId);
            }
        }

        /// <summary>Revalidate cached label GameObjects, shared materials, and shared meshes.</summary>
        public static void EnsureHealthy()
        {
            if (!EfficiencyOverlayState.Enabled) return;
            // Runs first so that the materials rebound below are the current ones, including
            // replacements for destroyed ones.
            EnsureMaterialsAndMeshes();

            List<int> needRebuild = null;
            foreach (var kvp in s_machines)
            {
                var entityId = kvp.Key;
                // Ids to rebuild are handled after the loop because CreateLabel writes s_labelGos
                // and may remove from s_machines; the list is only allocated when something needs
                // a rebuild.
                if (!s_labelGos.TryGetValue(entityId, out var label) || label == null)
                {
                    (needRebuild ?? (needRebuild = new List<int>())).Add(entityId);
                    continue;
                }
                var bgT = label.transform.Find(BG_NAME);
                var frameT = label.transform.Find(FRAME_NAME);
                // A label that is missing either child is rebuilt whole rather than patched.
                if (bgT == null || frameT == null)
                {
                    (needRebuild ?? (needRebuild = new List<int>())).Add(entityId);
                    continue;
                }
                RebindRenderer(bgT, s_bgMaterial);
                RebindRenderer(frameT, s_frameMaterial);
            }
            if (needRebuild == null) return;
            foreach (var entityId in needRebuild)
            {
                if (s_labelGos.TryGetValue(entityId, out var stale) && stale != null)
                    Object.Destroy(stale);
                s_labelGos.Remove(entityId);
                CreateLabel(entityId);
            }
        }

        private static void RebindRenderer(Transform tr, Material mat)
        {
            if (tr == null || mat == null) return;
            var mr = tr.GetComponent<MeshRenderer>();
            if (mr == null) return;
            // Reassigns when the renderer still points at an older material or at one whose shader
            // is gone, for example after EnsureMaterialsAndMeshes replaced a destroyed material.
            if (mr.sharedMaterial != mat || mr.sharedMaterial == null || mr.sharedMaterial.shader == null)
                mr.sharedMaterial = mat;
        }

        public static void HideAll()
        {
            // Entries in s_machines and s_buildingGos are kept so that ShowAll can rebuild the
            // labels.
            var ids = new List<int>(s_labelGos.Keys);
            foreach (var entityId in ids)
            {
                var go = s_labelGos[entityId];
                if (go != null) Object.Destroy(go);
            }
            s_labelGos.Clear();
        }

        /// <summary>Adjust the shared bg material color alpha; 0 = fully transparent.</summary>
        public static void ApplyBgAlpha(int alphaPct)
        {
            // EnsureMaterialsAndMeshes sets alpha from EfficiencyOverlayState.BgAlphaPct on every
            // call, so a value passed here that differs from that setting lasts only until its
            // next call.
            EnsureMaterialsAndMeshes();
            if (s_bgMaterial == null) return;
            // For example 50 gives a panel alpha of 0.5 and a frame alpha of 0.6, while 95 gives
            // 0.95 and a frame clamped to 1; values below 0 clamp to 0.
            float a = Mathf.Clamp01(alphaPct / 100f);
            var c = s_bgMaterial.color;
            s_bgMaterial.color = new Color(c.r, c.g, c.b, a);
            // Slightly more visible frame — clamp to keep it readable even at lower bg alpha.
            var fc = s_frameMaterial.color;
            s_frameMaterial.color = new Color(fc.r, fc.g, fc.b, Mathf.Clamp01(a + 0.10f));
        }

        public static void OnSettingsLoaded()
        {
            // Pushes each stored overlay setting onto the shared materials and all live labels;
            // labels created later read the settings directly in CreateLabel and CreateBackground.
            EnsureMaterialsAndMeshes();
            ApplyBgAlpha(EfficiencyOverlayState.BgAlphaPct);
            ApplyTextScale(EfficiencyOverlayState.TextSizePct);
            ApplyBgScale(EfficiencyOverlayState.BgSizePct);
        }

        /// <summary>Recompute label Y from live renderer bounds and update its billboard YOffset.</summary>
        public static void RepositionLabel(int entityId)
        {
            if (!s_labelGos.TryGetValue(entityId, out var labelGo) || labelGo == null) return;
            if (!s_buildingGos.TryGetValue(entityId, out var buildingGo) || buildingGo == null) return;

            // The billboard applies the new offset on its next LateUpdate.
            float labelY = GetLabelY(buildingGo);
            var billboard = labelGo.GetComponent<EfficiencyBillboard>();
            if (billboard != null) billboard.YOffset = labelY;
        }

        /// <summary>Change text label character size; affects all live labels.</summary>
        public static void ApplyTextScale(int scalePct)
        {
            // The percent becomes a factor with a floor of 0.1: 150 gives 0.18 × 1.5 = 0.27, and 0
            // or below gives 0.018.
            float s = Mathf.Max(0.1f, scalePct / 100f);
            float cs = DEFAULT_CHAR_SIZE * s;
            foreach (var go in s_labelGos.Values)
            {
                if (go == null) continue;
                var tm = go.GetComponent<TextMesh>();
                if (tm != null) tm.characterSize = cs;
            }
        }

        /// <summary>Scale the bg quad and frame around their own pivot; affects all live labels.</summary>
        public static void ApplyBgScale(int scalePct)
        {
            // The frame keeps FRAME_PAD on each side and scales with the panel: at 200 the panel
            // is 8.4 × 3.2 and the frame is (4.2 + 0.36) × 2 = 9.12 by (1.6 + 0.36) × 2 = 3.92.
            float s = Mathf.Max(0.1f, scalePct / 100f);
            foreach (var go in s_labelGos.Values)
            {
                if (go == null) continue;
                var bgT = go.transform.Find(BG_NAME);
                if (bgT != null) bgT.localScale = new Vector3(BG_WIDTH * s, BG_HEIGHT * s, 1f);
                var fT = go.transform.Find(FRAME_NAME);
                if (fT != null) fT.localScale = new Vector3((BG_WIDTH + FRAME_PAD * 2f) * s, (BG_HEIGHT + FRAME_PAD * 2f) * s, 1f);
            }
        }

        private static void CreateLabel(int entityId)
        {
            if (!s_machines.TryGetValue(entityId, out var machine)) return;
            // If the building object was destroyed after registration, the whole registration is
            // dropped and no label is made until the machine is registered again.
            if (!s_buildingGos.TryGetValue(entityId, out var buildingGo)
                || buildingGo == null)
            {
                s_machines.Remove(entityId);
                s_buildingGos.Remove(entityId);
                return;
            }

            float labelY = GetLabelY(buildingGo);

            var gameObject = new GameObject(LABEL_NAME);
            gameObject.layer = buildingGo.layer;
            // Placed here so the label starts above the building before the billboard's first
            // LateUpdate.
            gameObject.transform.position = buildingGo.transform.position
                + new Vector3(0f, labelY, 0f);

            // Frame and bg are children of the label root.
            CreateBackground(gameObject, buildingGo.layer);

            var tm = gameObject.AddComponent<TextMesh>();
            // Placeholder text and the top efficiency color stay until the updater writes real
            // values.
            tm.text = "...";
            tm.fontSize = 80;
            tm.characterSize = DEFAULT_CHAR_SIZE
                             * Mathf.Max(0.1f, EfficiencyOverlayState.TextSizePct / 100f);
            tm.color = EfficiencyColorState.GetUnity(EfficiencyColorState.WorkingHigh);
            tm.anchor = TextAnchor.MiddleCenter;
            tm.alignment = TextAlignment.Center;
            tm.fontStyle = FontStyle.Bold;

            var meshRenderer = gameObject.GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                // Accessing .material clones it per label, so these depth settings do not touch
                // the font's shared material. EfficiencyLabelUpdater destroys the clone with the
                // label.
                var mat = meshRenderer.material;
                mat.renderQueue = 5005; // Overlay queue — always on top
                // 8 is the Always depth test, the same as the background materials; queue 5005 and
                // sorting order 1000 sit above the panel (5000, 999) and the frame (4999, 998), so
                // the text draws over both.
                mat.SetInt("_ZTest", 8);
                mat.SetInt("_ZWrite", 0);
                mat.SetInt("unity_GUIZTestMode", 8);
                meshRenderer.sortingOrder = 1000;
            }

            // The billboard destroys the label once the building object is gone, leaving a
            // destroyed reference in s_labelGos; EnsureHealthy then finds no building and drops
            // the registration.
            var billboard = gameObject.AddComponent<EfficiencyBillboard>();
            billboard.Target = buildingGo;
            billboard.YOffset = labelY;

            var updater = gameObject.AddComponent<EfficiencyLabelUpdater>();
            updater.Init(machine, tm, entityId);

            s_labelGos[entityId] = gameObject;
        }

        /// <summary>Build the shared bg/frame materials and quad/frame meshes once. Idempotent;
        /// also recovers from a destroyed material.</summary>
        private static void EnsureMaterialsAndMeshes()
        {
            // Alpha follows the stored setting, for example 80 gives 0.8 for the panel and 0.9 for
            // the frame.
            float a = Mathf.Clamp01(EfficiencyOverlayState.BgAlphaPct / 100f);

            // A material whose shader was lost counts as destroyed and is replaced; live labels
            // pick up the replacement through RebindRenderer in EnsureHealthy.
            if (s_bgMaterial == null || s_bgMaterial.shader == null)
                s_bgMaterial = MakeOverlayMat(new Color(0.08f, 0.09f, 0.11f, a), 5000);

            if (s_frameMaterial == null || s_frameMaterial.shader == null)
                s_frameMaterial = MakeOverlayMat(new Color(0.45f, 0.45f, 0.48f, Mathf.Clamp01(a + 0.10f)), 4999);

            if (s_quadMesh == null)
                s_quadMesh = CreateQuadMesh();

            if (s_frameMesh == null)
                s_frameMesh = CreateFrameMesh(0.04f);

            // Re-assert colors and the alpha setting.
            s_bgMaterial.color = new Color(0.08f, 0.09f, 0.11f, a);
            s_frameMaterial.color = new Color(0.45f, 0.45f, 0.48f, Mathf.Clamp01(a + 0.10f));
        }

        /// <summary>Alpha-blended overlay material that draws regardless of depth.</summary>
        private static Material MakeOverlayMat(Color color, int queue)
        {
            // Shader.Find returns null for a missing shader, so the chain takes the first of these
            // shaders that is found.
            var shader =
                   Shader.Find("Hidden/Internal-Colored")
                ?? Shader.Find("Sprites/Default")
                ?? Shader.Find("UI/Default")
                ?? Shader.Find("Unlit/Transparent");
            var mat = new Material(shader)
            {
                color       = color,
                renderQueue = queue,
            };
            // Standard alpha blending, so the color alpha set from the settings controls
            // transparency; _Cull 0 draws both faces.
            mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            mat.SetInt("_Cull", 0);
            mat.SetInt("_ZTest", 8);   // Always — draw even when the building occludes the label
            mat.SetInt("_ZWrite", 0);
            mat.SetInt("unity_GUIZTestMode", 8);
            Object.DontDestroyOnLoad(mat);
            return mat;
        }

        /// <summary>Unit quad mesh used for the background panel.</summary>
        private static Mesh CreateQuadMesh()
        {
            var mesh = new Mesh();
            // Centered on the origin and one unit wide, so localScale equals the panel size and
            // scaling keeps it centered behind the text.
            mesh.vertices = new[]
            {
                new Vector3(-0.5f, -0.5f, 0),
                new Vector3( 0.5f, -0.5f, 0),
                new Vector3( 0.5f,  0.5f, 0),
                new Vector3(-0.5f,  0.5f, 0),
            };
            mesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
            // Normals face -Z; the billboard copies the camera rotation, so the label's -Z points
            // back toward the camera.
            mesh.normals = new[]
            {
                -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward,
            };
            mesh.uv = new[]
            {
                Vector2.zero, Vector2.right, Vector2.one, Vector2.up,
            };
            Object.DontDestroyOnLoad(mesh);
            return mesh;
        }

        /// <summary>Hollow square-ring mesh — thickness is in half-side units. Used for the
        /// outline around the background panel.</summary>
        private static Mesh CreateFrameMesh(float thickness)
        {
            var mesh = new Mesh();
            float ho = 0.5f;                 // outer half-side
            // With thickness 0.04 the inner half-side is 0.46, which leaves a band 0.04 wide on
            // each side of the unit square.
            float hi = 0.5f - thickness;     // inner half-side
            mesh.vertices = new[]
            {
                // Outer ring (0..3)
                new Vector3(-ho, -ho, 0), new Vector3( ho, -ho, 0),
                new Vector3( ho,  ho, 0), new Vector3(-ho,  ho, 0),
                // Inner ring (4..7)
                new Vector3(-hi, -hi, 0), new Vector3( hi, -hi, 0),
                new Vector3( hi,  hi, 0), new Vector3(-hi,  hi, 0),
            };
            // Two triangles per side join the outer and inner rings, eight in all, which leaves
            // the center open so the panel shows through.
            mesh.triangles = new[]
            {
                0, 4, 1, 1, 4, 5,  // bottom
                1, 5, 2, 2, 5, 6,  // right
                2, 6, 3, 3, 6, 7,  // top
                3, 7, 0, 0, 7, 4,  // left
            };
            mesh.normals = new[]
            {
                -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward,
                -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward,
            };
            Object.DontDestroyOnLoad(mesh);
            return mesh;
        }

        /// <summary>Background = two child planes: a flat bg-colored panel plus a frame-ring outline
        /// behind it. Both are sized by the runtime bg size setting.</summary>
        private static void CreateBackground(GameObject parent, int layer)
        {
            EnsureMaterialsAndMeshes();
            if (s_bgMaterial == null) return;

            // Reads the size setting so that new labels match what ApplyBgScale gives live ones.
            float s = Mathf.Max(0.1f, EfficiencyOverlayState.BgSizePct / 100f);

            // Frame ring (behind bg, depth z=+0.04)
            var frameGo = new GameObject(FRAME_NAME);
            // worldPositionStays false makes the local position and scale below relative to the
            // label root.
            frameGo.transform.SetParent(parent.transform, false);
            // Local +Z points away from the camera, so the frame at 0.04 sits behind the panel at
            // 0.03, which sits behind the text at 0.
            frameGo.transform.localPosition = new Vector3(0f, 0f, 0.04f);
            frameGo.transform.localScale = new Vector3((BG_WIDTH + FRAME_PAD * 2f) * s, (BG_HEIGHT + FRAME_PAD * 2f) * s, 1f);
            frameGo.layer = layer;
            var frameMf = frameGo.AddComponent<MeshFilter>();
            frameMf.sharedMesh = s_frameMesh;
            var frameMr = frameGo.AddComponent<MeshRenderer>();
            frameMr.sharedMaterial = s_frameMaterial;
            frameMr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            frameMr.receiveShadows = false;
            // Sorting orders 998, 999 and 1000 stack frame, panel and text in the same order as
            // their depths.
            frameMr.sortingOrder = 998;

            // BG panel (between frame and text at z=+0.03)
            var bgGo = new GameObject(BG_NAME);
            bgGo.transform.SetParent(parent.transform, false);
            bgGo.transform.localPosition = new Vector3(0f, 0f, 0.03f);
            bgGo.transform.localScale = new Vector3(BG_WIDTH * s, BG_HEIGHT * s, 1f);
            bgGo.layer = layer;
            var bgMf = bgGo.AddComponent<MeshFilter>();
            bgMf.sharedMesh = s_quadMesh;
            var bgMr = bgGo.AddComponent<MeshRenderer>();
            bgMr.sharedMaterial = s_bgMaterial;
            bgMr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            bgMr.receiveShadows = false;
            bgMr.sortingOrder = 999;
        }

        private static float GetLabelY(GameObject go)
        {
            // Inactive children are not included, so hidden parts of the building do not raise the
            // label.
            var renderers = go.GetComponentsInChildren<MeshRenderer>();
            if (renderers.Length == 0) return LABEL_Y_DEFAULT;

            float maxY = float.NegativeInfinity;
            foreach (var r in renderers)
            {
                var n = r.gameObject.name;
                // Skip our own children — they'd otherwise drag the label up as the bg size scales
                if (n == LABEL_NAME || n == BG_NAME || n == FRAME_NAME) continue;
                if (r.bounds.max.y > maxY)
                    maxY = r.bounds.max.y;
            }

            // If every renderer was skipped by name, maxY stays at negative infinity and the
            // default height is used.
            if (float.IsNegativeInfinity(maxY)) return LABEL_Y_DEFAULT;
            // The offset is relative to the building's pivot: a pivot at y 10 with a top at 22
            // gives 22 − 10 + 2 = 14.
            return maxY - go.transform.position.y + LABEL_Y_PAD;
        }

        internal static Color ColorForPct(int pct)
        {
            // Bands are 75 and up high, 50–74 mid, 1–49 low, and 0 or below min, so 74 maps to mid
            // and 0 to min.
            if (pct >= 75) return EfficiencyColorState.GetUnity(EfficiencyColorState.WorkingHigh);
            if (pct >= 50) return EfficiencyColorState.GetUnity(EfficiencyColorState.WorkingMid);
            if (pct >= 1) return EfficiencyColorState.GetUnity(EfficiencyColorState.WorkingLow);
            return EfficiencyColorState.GetUnity(EfficiencyColorState.WorkingMin);
        }

        /// <summary>
        /// Status slots other than the efficiency bands are looked up directly by slot name.
        /// </summary>
        internal static Color ColorForSlot(string slot) => EfficiencyColorState.GetUnity(slot);
    }
}
