// Stand-in for the game's Mafi.Unity assembly (blueprint placing): a plain replacement so the mod runs outside the game.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Mafi;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;

namespace Mafi.Unity.Ui.Controllers.LayoutEntityPlacing
{
    /// <summary>Places copies of a blueprint's entities.</summary>
    public class StaticEntityMassPlacer
    {
        private readonly EntitiesManager m_entitiesManager;
        private readonly ConstructionManager m_constructionManager;
        private List<EntityConfigData> m_configs = new List<EntityConfigData>();

        public StaticEntityMassPlacer(EntitiesManager entitiesManager, ConstructionManager constructionManager)
        {
            m_entitiesManager = entitiesManager;
            m_constructionManager = constructionManager;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetEntitiesToClone(IEnumerable<EntityConfigData> configs)
        {
            m_configs = configs.ToList();
        }

        /// <summary>Creates each kept entity offset by origin and starts its construction.</summary>
        public IReadOnlyList<StaticEntity> PlaceAt(Tile2i origin)
        {
            var placed = new List<StaticEntity>();
            foreach (EntityConfigData config in m_configs)
            {
                var tile = new Tile2i(origin.X + config.Position.X, origin.Y + config.Position.Y);
                StaticEntity entity = m_entitiesManager.Add(new StaticEntity(config.Prototype, tile, config.Height));
                if (config.IsElectricitySurplusConsumer.HasValue)
                {
                    entity.IsElectricitySurplusConsumer = config.IsElectricitySurplusConsumer.Value;
                }
                m_constructionManager.StartConstruction(entity);
                placed.Add(entity);
            }
            return placed;
        }
    }
}
