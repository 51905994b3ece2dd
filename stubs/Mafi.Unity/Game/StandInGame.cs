// Stand-in for the game's host program (Mafi.Unity assembly): a plain replacement so the mod runs outside the game.
using System;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Blueprints;
using Mafi.Core.Entities.Static;
using Mafi.Core.Input;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.Terrain;
using Mafi.Core.Vehicles;
using Mafi.Unity.Camera;
using Mafi.Unity.Entities;
using Mafi.Unity.Entities.Static;
using Mafi.Unity.Terrain;
using Mafi.Unity.Ui.Controllers.LayoutEntityPlacing;
using Mafi.Unity.Ui.Hud;
using Mafi.Unity.Ui.Library.Inspectors;
using Mafi.Unity.UiStatic.Cursors;
using Mafi.Unity.UiToolkit;
using UnityEngine;

namespace Mafi.Unity
{
    /// <summary>
    /// The game's host program: loads a save (new services, the world, then the mod), runs frames and
    /// simulation steps, and saves.
    /// </summary>
    public sealed class StandInGame
    {
        private readonly IMod m_mod;

        public DependencyResolver Resolver { get; private set; }
        public string SaveName { get; private set; }

        public StandInGame(IMod mod)
        {
            m_mod = mod;
        }

        /// <summary>Drops the previous save's scene, registers every service, builds the world and initializes the mod.</summary>
        public void LoadSave(string saveName, Action<DependencyResolver> buildWorld)
        {
            EngineLoop.DestroySceneObjects();
            SaveName = saveName;
            var resolver = new DependencyResolver();
            Resolver = resolver;
            resolver.Instantiate<EntitiesManager>();
            resolver.Instantiate<VehiclesManager>();
            resolver.Instantiate<InputScheduler>();
            resolver.Instantiate<TerrainManager>();
            resolver.Instantiate<TreesManager>();
            resolver.Instantiate<UpgradesManager>();
            resolver.Instantiate<ConstructionManager>();
            resolver.Instantiate<CursorManager>();
            resolver.Instantiate<UnlockedProtosDb>();
            resolver.Instantiate<BlueprintsLibrary>();
            resolver.Instantiate<ConfigSerializationContext>();
            resolver.Instantiate<GameTime>();
            resolver.RegisterInstance(new Simulation(resolver));
            resolver.RegisterInstance(new SaveGameService(saveName));
            resolver.Instantiate<HudController>();
            resolver.Instantiate<UiRoot>();
            resolver.Instantiate<RootEscapeManager>();
            resolver.Instantiate<MbBasedEntitiesRenderer>();
            resolver.Instantiate<InstancedChunkBasedLayoutEntitiesRenderer>();
            resolver.Instantiate<TreesRenderer>();
            resolver.Instantiate<TerrainCursor>();
            resolver.Instantiate<EntityHighlighter>();
            resolver.Instantiate<StaticEntityMassPlacer>();
            resolver.Instantiate<InspectorsManager>();
            resolver.Instantiate<OrbitalCameraModel>();

            buildWorld(resolver);

            new GameObject("GameLoop").AddComponent<GameLoop>().Resolver = resolver;
            m_mod.Initialize(resolver);
        }

        /// <summary>One frame: Esc goes to the escape handlers, then the engine steps.</summary>
        public void Frame()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Resolver.Resolve<RootEscapeManager>().HandleEscape();
            }
            EngineLoop.Step();
        }

        public void SimStep()
        {
            Resolver.Resolve<Simulation>().Step();
        }

        public void Save()
        {
            Resolver.Resolve<SaveGameService>().Save();
        }
    }

    /// <summary>The game's per-frame updates: HUD readiness, camera, renderer syncs.</summary>
    internal class GameLoop : MonoBehaviour
    {
        public DependencyResolver Resolver;

        private void Update()
        {
            Resolver.Resolve<HudController>().IsReady = true;
            Resolver.Resolve<OrbitalCameraModel>().Update();
        }

        private void LateUpdate()
        {
            GameTime time = Resolver.Resolve<GameTime>();
            Resolver.Resolve<InstancedChunkBasedLayoutEntitiesRenderer>().SyncUpdate(time);
            Resolver.Resolve<MbBasedEntitiesRenderer>().SyncUpdate(time);
        }
    }
}
