// Stand-in for the game's Mafi.Core assembly: a plain replacement so the mod runs outside the game.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mafi.Core.Input;
using Mafi.Core.Prototypes;

namespace Mafi.Core.Entities.Static
{
    /// <summary>Prototype of a building, belt, pipe and the like.</summary>
    public class StaticEntityProto : Proto
    {
        /// <summary>Drawing data: the categories the proto is listed under.</summary>
        public sealed class Gfx
        {
            public List<CategoryRef> Categories { get; } = new List<CategoryRef>();
        }

        public sealed class CategoryRef
        {
            public CategoryRef(Proto categoryProto)
            {
                CategoryProto = categoryProto;
            }

            public Proto CategoryProto { get; }
        }

        public StaticEntityProto(string id, string name) : base(id, name) { }

        public Gfx Graphics { get; } = new Gfx();

        public StaticEntityProto NextTier { get; private set; }

        public StaticEntityProto PreviousTier { get; private set; }

        public bool CannotBeDowngraded { get; set; }

        public bool IsElectricityConsumer { get; set; }

        /// <summary>Links the upgrade chain both ways.</summary>
        public void SetNextTier(StaticEntityProto next)
        {
            NextTier = next;
            next.PreviousTier = this;
        }
    }

    public interface IStaticEntity : IRenderedEntity
    {
        StaticEntityProto Prototype { get; }
        Tile2i CenterTile { get; }
        int Height { get; }
    }

    /// <summary>Drawn by the layout renderer; other static entities are drawn one object each.</summary>
    public interface ILayoutEntity : IStaticEntity
    {
    }

    public enum ConstructionState
    {
        InConstruction,
        Constructed,
        InDeconstruction,
    }

    public class StaticEntity : Entity, IStaticEntity
    {
        public StaticEntity(StaticEntityProto proto, Tile2i tile, int height = 0)
        {
            Prototype = proto;
            CenterTile = tile;
            Height = height;
        }

        public StaticEntityProto Prototype { get; set; }

        public Tile2i CenterTile { get; }

        public int Height { get; }

        public ConstructionState ConstructionState { get; internal set; } = ConstructionState.Constructed;

        /// <summary>Progress 0..1 of the ongoing construction or deconstruction.</summary>
        public float ConstructionProgress { get; internal set; } = 1f;

        public bool IsMarkedForDeconstruction { get; internal set; }

        public bool IsElectricitySurplusConsumer { get; set; }

        /// <summary>Whether the player has this entity selected.</summary>
        public bool IsPicked { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsSelected()
        {
            return IsPicked;
        }

        public override string ToString()
        {
            return GetType().Name + "#" + Id.Value + "(" + Prototype?.Id.Value + " @" + CenterTile + " h" + Height + ")";
        }
    }

    /// <summary>Swaps an entity's prototype one tier up or down the upgrade chain.</summary>
    public class UpgradesManager
    {
        private readonly EntitiesManager m_entitiesManager;

        public UpgradesManager(EntitiesManager entitiesManager)
        {
            m_entitiesManager = entitiesManager;
        }

        /// <summary>Free, instant and in place. True when target is the next or previous tier.</summary>
        public bool TryUpgradeInstantly(StaticEntity e, StaticEntityProto target)
        {
            if (e == null || target == null || e.IsDestroyed) return false;
            if (target != e.Prototype.NextTier && target != e.Prototype.PreviousTier) return false;
            e.Prototype = target;
            return true;
        }
    }

    /// <summary>
    /// Construction and deconstruction jobs. Each simulation step adds 0.25 to every pending job;
    /// a job completes at 1.
    /// </summary>
    public class ConstructionManager
    {
        private const float PROGRESS_PER_STEP = 0.25f;

        private readonly EntitiesManager m_entitiesManager;
        private readonly List<StaticEntity> m_jobs = new List<StaticEntity>();

        public ConstructionManager(EntitiesManager entitiesManager)
        {
            m_entitiesManager = entitiesManager;
        }

        /// <summary>Starts building the entity; adds it to the world if it is new.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartConstruction(StaticEntity entity)
        {
            if (entity.Id.Value == 0) m_entitiesManager.Add(entity);
            entity.ConstructionState = ConstructionState.InConstruction;
            entity.ConstructionProgress = 0f;
            entity.IsMarkedForDeconstruction = false;
            if (!m_jobs.Contains(entity)) m_jobs.Add(entity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartDeconstruction(StaticEntity entity)
        {
            LoadDeconstruction(entity);
        }

        /// <summary>A save's pending deconstruction, resumed as the save loads: no new order is given.</summary>
        public void LoadDeconstruction(StaticEntity entity)
        {
            if (entity.IsDestroyed) return;
            entity.ConstructionState = ConstructionState.InDeconstruction;
            entity.ConstructionProgress = 0f;
            entity.IsMarkedForDeconstruction = true;
            if (!m_jobs.Contains(entity)) m_jobs.Add(entity);
        }

        public void CancelDeconstruction(StaticEntity entity)
        {
            if (entity.IsDestroyed || entity.ConstructionState != ConstructionState.InDeconstruction) return;
            m_jobs.Remove(entity);
            entity.ConstructionState = ConstructionState.Constructed;
            entity.ConstructionProgress = 1f;
            entity.IsMarkedForDeconstruction = false;
        }

        public void CompleteConstruction(StaticEntity entity)
        {
            m_jobs.Remove(entity);
            entity.ConstructionState = ConstructionState.Constructed;
            entity.ConstructionProgress = 1f;
        }

        /// <summary>Removes the entity from the world.</summary>
        public void CompleteDeconstruction(StaticEntity entity)
        {
            m_jobs.Remove(entity);
            entity.ConstructionProgress = 1f;
            entity.IsMarkedForDeconstruction = false;
            m_entitiesManager.Remove(entity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SimStep()
        {
            foreach (StaticEntity entity in m_jobs.ToArray())
            {
                if (entity.IsDestroyed)
                {
                    m_jobs.Remove(entity);
                    continue;
                }
                entity.ConstructionProgress += PROGRESS_PER_STEP;
                if (entity.ConstructionProgress < 1f) continue;
                if (entity.ConstructionState == ConstructionState.InDeconstruction)
                    CompleteDeconstruction(entity);
                else
                    CompleteConstruction(entity);
            }
        }
    }

    /// <summary>Calls off the deconstruction of one entity.</summary>
    public class CancelDeconstructionCmd : IInputCommand
    {
        public CancelDeconstructionCmd(EntityId entityId)
        {
            EntityId = entityId;
        }

        public EntityId EntityId { get; }

        public void Apply(DependencyResolver resolver)
        {
            if (resolver.Resolve<EntitiesManager>().TryGetEntity(EntityId, out StaticEntity entity))
                resolver.Resolve<ConstructionManager>().CancelDeconstruction(entity);
        }
    }
}
