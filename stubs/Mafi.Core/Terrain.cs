// Stand-in for the game's Mafi.Core assembly: a plain replacement so the mod runs outside the game.
using System.Collections.Generic;

namespace Mafi.Core.Terrain
{
    /// <summary>Ground height per tile: the stand-in's ground is flat, at height 0.</summary>
    public class TerrainManager
    {
        public HeightTilesF GetHeight(Tile2i tile)
        {
            return new HeightTilesF(Fix32.FromFloat(0f));
        }
    }

    public class TreesManager
    {
        private readonly List<Tile2i> m_trees = new List<Tile2i>();

        public IReadOnlyList<Tile2i> Trees => m_trees;

        public void AddTree(Tile2i tile)
        {
            m_trees.Add(tile);
        }
    }
}
