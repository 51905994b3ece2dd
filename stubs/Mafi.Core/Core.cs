// Stand-in for the game's Mafi.Core assembly: a plain replacement so the mod runs outside the game.
using System;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Input;
using Mafi.Core.Vehicles;
using Mafi.Localization;

namespace Mafi.Core
{
    /// <summary>The simulation clock.</summary>
    public class GameTime
    {
        public int Tick { get; internal set; }
    }

    /// <summary>Shared game strings.</summary>
    public static class Tr
    {
        public static readonly LocStr ApplyChanges = LocalizationManager.CreateAlreadyLocalizedStr("ApplyChanges", "Apply changes");
    }

    /// <summary>
    /// Advances the world. Pending input commands are applied on every step, also while paused;
    /// the rest only runs when not paused.
    /// </summary>
    public class Simulation
    {
        private readonly DependencyResolver m_resolver;

        public Simulation(DependencyResolver resolver)
        {
            m_resolver = resolver;
        }

        public bool IsPaused { get; set; }

        public void Step()
        {
            Option<object> input = m_resolver.TryResolve(typeof(InputScheduler));
            if (input.HasValue) ((InputScheduler)input.Value).ProcessPending(m_resolver);
            if (IsPaused) return;

            Option<object> construction = m_resolver.TryResolve(typeof(ConstructionManager));
            if (construction.HasValue) ((ConstructionManager)construction.Value).SimStep();

            Option<object> entities = m_resolver.TryResolve(typeof(EntitiesManager));
            if (entities.HasValue)
            {
                foreach (Machine machine in ((EntitiesManager)entities.Value).GetAllEntitiesOfType<Machine>())
                    machine.SimStep();
            }

            Option<object> vehicles = m_resolver.TryResolve(typeof(VehiclesManager));
            if (vehicles.HasValue) ((VehiclesManager)vehicles.Value).SimStep();

            Option<object> time = m_resolver.TryResolve(typeof(GameTime));
            if (time.HasValue) ((GameTime)time.Value).Tick++;
        }
    }

    /// <summary>The loaded save: its name and the event raised when the game is saved.</summary>
    public class SaveGameService
    {
        public SaveGameService(string gameName)
        {
            GameName = gameName;
        }

        public string GameName { get; }

        public event Action GameSaved;

        public void Save()
        {
            GameSaved?.Invoke();
        }
    }
}

namespace Mafi.Core.Mods
{
    /// <summary>A mod that the game loads.</summary>
    public interface IMod
    {
        /// <summary>Called once after each save is loaded, with every service registered.</summary>
        void Initialize(DependencyResolver resolver);
    }
}
