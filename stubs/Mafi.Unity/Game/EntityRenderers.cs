// Stand-in for the game's Mafi.Unity assembly (entity renderers): a plain replacement so the mod runs outside the game.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mafi;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;
using UnityEngine;

namespace Mafi.Unity.Entities
{
    /// <summary>The MonoBehaviour on a building's GameObject that knows its entity.</summary>
    public class EntityMb : MonoBehaviour
    {
        public IEntity Entity { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(IEntity entity)
        {
            Entity = entity;
        }
    }

    /// <summary>
    /// Draws every static entity that is not a layout entity as a GameObject with an EntityMb and a
    /// "Model" child (MeshRenderer and Collider). Follows EntitiesManager's add/remove events at once.
    /// </summary>
    public class MbBasedEntitiesRenderer
    {
        private const float BUILDING_SIZE = 6f;

        public Dictionary<IStaticEntity, EntityMb> RenderedEntities { get; } = new Dictionary<IStaticEntity, EntityMb>();

        public MbBasedEntitiesRenderer(EntitiesManager entitiesManager)
        {
            foreach (Entity e in entitiesManager.AllEntities)
            {
                onEntityAdded(e);
            }
            entitiesManager.EntityAdded += onEntityAdded;
            entitiesManager.EntityRemoved += onEntityRemoved;
        }

        /// <summary>Keeps each GameObject's name and position on its entity (upgrades change the prototype).</summary>
        public void SyncUpdate(GameTime time)
        {
            foreach (KeyValuePair<IStaticEntity, EntityMb> pair in RenderedEntities)
            {
                if (pair.Value == null) continue;
                place(pair.Key, pair.Value.gameObject);
            }
        }

        private void onEntityAdded(Entity entity)
        {
            IStaticEntity staticEntity = entity as IStaticEntity;
            if (staticEntity == null || entity is ILayoutEntity || RenderedEntities.ContainsKey(staticEntity)) return;
            GameObject go = new GameObject();
            place(staticEntity, go);
            GameObject model = new GameObject("Model");
            model.transform.SetParent(go.transform, false);
            model.transform.localPosition = new Vector3(0f, 0f, 0f);
            MeshRenderer renderer = model.AddComponent<MeshRenderer>();
            renderer.bounds = new Bounds(go.transform.position + new Vector3(0f, BUILDING_SIZE / 2f, 0f),
                new Vector3(BUILDING_SIZE, BUILDING_SIZE, BUILDING_SIZE));
            model.AddComponent<Collider>();
            EntityMb mb = go.AddComponent<EntityMb>();
            RenderedEntities.Add(staticEntity, mb);
            mb.Initialize(entity);
        }

        private void onEntityRemoved(Entity entity)
        {
            IStaticEntity staticEntity = entity as IStaticEntity;
            if (staticEntity == null || !RenderedEntities.TryGetValue(staticEntity, out EntityMb mb)) return;
            RenderedEntities.Remove(staticEntity);
            if (mb != null) UnityEngine.Object.Destroy(mb.gameObject);
        }

        private static void place(IStaticEntity entity, GameObject go)
        {
            go.name = entity.Prototype.Id.Value + "#" + entity.Id.Value;
            go.transform.position = new Vector3(2f * entity.CenterTile.X, 2f * entity.Height, 2f * entity.CenterTile.Y);
        }
    }

    /// <summary>Keeps the highlight colour of each highlighted entity.</summary>
    public class EntityHighlighter
    {
        private readonly Dictionary<IRenderedEntity, ColorRgba> m_highlighted = new Dictionary<IRenderedEntity, ColorRgba>();

        public void Highlight(IRenderedEntity entity, ColorRgba color)
        {
            m_highlighted[entity] = color;
        }

        public void RemoveHighlight(IRenderedEntity entity)
        {
            m_highlighted.Remove(entity);
        }

        public bool IsHighlighted(IRenderedEntity entity)
        {
            return m_highlighted.ContainsKey(entity);
        }
    }
}

namespace Mafi.Unity.Entities.Static
{
    /// <summary>
    /// The set of drawn layout entities (transports, lifts, sorters, balancers, offices, decorations).
    /// Entities added to or removed from the world are taken in or dropped by the next SyncUpdate.
    /// </summary>
    public class InstancedChunkBasedLayoutEntitiesRenderer
    {
        private readonly HashSet<IStaticEntity> m_drawn = new HashSet<IStaticEntity>();
        private readonly List<IStaticEntity> m_toAdd = new List<IStaticEntity>();
        private readonly List<IStaticEntity> m_toRemove = new List<IStaticEntity>();

        public IReadOnlyCollection<IStaticEntity> DrawnEntities => m_drawn;

        public InstancedChunkBasedLayoutEntitiesRenderer(EntitiesManager entitiesManager)
        {
            foreach (Entity e in entitiesManager.AllEntities)
            {
                onEntityAdded(e);
            }
            entitiesManager.EntityAdded += onEntityAdded;
            entitiesManager.EntityRemoved += onEntityRemoved;
        }

        public bool IsDrawn(IStaticEntity entity)
        {
            return m_drawn.Contains(entity);
        }

        public void AddEntityOnSync(IStaticEntity entity, GameTime time)
        {
            if (!entity.IsDestroyed) m_drawn.Add(entity);
        }

        /// <summary>Also cancels an add that the next SyncUpdate would make.</summary>
        public void RemoveEntityOnSync(IStaticEntity entity, GameTime time)
        {
            m_drawn.Remove(entity);
            m_toAdd.Remove(entity);
        }

        /// <summary>Called by the game once every frame.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SyncUpdate(GameTime time)
        {
            foreach (IStaticEntity e in m_toAdd)
            {
                if (!e.IsDestroyed) m_drawn.Add(e);
            }
            m_toAdd.Clear();
            foreach (IStaticEntity e in m_toRemove)
            {
                m_drawn.Remove(e);
            }
            m_toRemove.Clear();
        }

        private void onEntityAdded(Entity entity)
        {
            if (entity is ILayoutEntity layoutEntity) m_toAdd.Add(layoutEntity);
        }

        private void onEntityRemoved(Entity entity)
        {
            if (entity is ILayoutEntity layoutEntity) m_toRemove.Add(layoutEntity);
        }
    }
}
