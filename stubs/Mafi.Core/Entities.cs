// Stand-in for the game's Mafi.Core assembly: a plain replacement so the mod runs outside the game.
using System;
using System.Collections.Generic;
using System.Linq;
using Mafi.Core.Entities.Static;

namespace Mafi.Core.Entities
{
    public readonly struct EntityId : IEquatable<EntityId>
    {
        public readonly int Value;

        public EntityId(int value)
        {
            Value = value;
        }

        public bool Equals(EntityId other) { return Value == other.Value; }
        public override bool Equals(object obj) { return obj is EntityId id && Equals(id); }
        public override int GetHashCode() { return Value; }
        public static bool operator ==(EntityId a, EntityId b) { return a.Value == b.Value; }
        public static bool operator !=(EntityId a, EntityId b) { return a.Value != b.Value; }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    public interface IEntity
    {
        EntityId Id { get; }
        bool IsDestroyed { get; }
    }

    /// <summary>An entity that the game draws.</summary>
    public interface IRenderedEntity : IEntity
    {
    }

    public abstract class Entity : IEntity
    {
        /// <summary>Given by EntitiesManager.Add (ids start at 1).</summary>
        public EntityId Id { get; internal set; }

        public bool IsDestroyed { get; internal set; }
    }

    public interface IEntitiesManager
    {
        IEnumerable<T> GetAllEntitiesOfType<T>();
    }

    /// <summary>Every live entity of the world.</summary>
    public class EntitiesManager : IEntitiesManager
    {
        private readonly List<Entity> m_entities = new List<Entity>();
        private int m_nextId = 1;

        public event Action<Entity> EntityAdded;

        public event Action<Entity> EntityRemoved;

        public IReadOnlyList<Entity> AllEntities => m_entities;

        public T Add<T>(T e) where T : Entity
        {
            e.Id = new EntityId(m_nextId++);
            m_entities.Add(e);
            EntityAdded?.Invoke(e);
            return e;
        }

        public void Remove(Entity e)
        {
            if (!m_entities.Remove(e)) return;
            e.IsDestroyed = true;
            EntityRemoved?.Invoke(e);
        }

        /// <summary>A snapshot, so callers may remove entities while going through it.</summary>
        public IEnumerable<T> GetAllEntitiesOfType<T>()
        {
            return m_entities.OfType<T>().ToList();
        }

        public bool TryGetEntity<T>(EntityId id, out T e)
        {
            foreach (Entity entity in m_entities)
            {
                if (entity.Id == id && entity is T typed)
                {
                    e = typed;
                    return true;
                }
            }
            e = default;
            return false;
        }
    }

    /// <summary>One entity of a blueprint or a copy: what to build and where.</summary>
    public class EntityConfigData
    {
        public StaticEntityProto Prototype { get; set; }

        /// <summary>Tile relative to the placement origin.</summary>
        public Tile2i Position { get; set; }

        public int Height { get; set; }

        /// <summary>Null leaves the new entity's setting as it is.</summary>
        public bool? IsElectricitySurplusConsumer { get; set; }
    }

    public class ConfigSerializationContext
    {
    }
}

namespace Mafi.Core.Entities.Blueprints
{
    public class Blueprint
    {
        public string Name { get; set; }

        public List<EntityConfigData> Items { get; set; } = new List<EntityConfigData>();
    }

    public class BlueprintsLibrary
    {
        public List<Blueprint> Blueprints { get; } = new List<Blueprint>();
    }
}
