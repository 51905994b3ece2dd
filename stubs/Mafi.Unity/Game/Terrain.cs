// Stand-in for the game's Mafi.Unity assembly (terrain cursor and trees): a plain replacement so the mod runs outside the game.
using Mafi;
using Mafi.Core.Terrain;
using UnityEngine;

namespace Mafi.Unity.Terrain
{
    /// <summary>Finds the terrain point under the mouse.</summary>
    public class TerrainCursor
    {
        /// <summary>A point on the terrain: tile coordinates and terrain height there.</summary>
        public struct Position
        {
            public Tile2f Xy { get; }
            public float Height { get; }

            public Position(Tile2f xy, float height)
            {
                Xy = xy;
                Height = height;
            }
        }

        private readonly TerrainManager m_terrainManager;

        public TerrainCursor(TerrainManager terrainManager)
        {
            m_terrainManager = terrainManager;
        }

        /// <summary>Casts a ray from the mouse through the main camera; the world is 2 units per tile.</summary>
        public bool TryComputeCurrentPosition(out Position position)
        {
            Ray ray = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);
            if (!Physics.Raycast(ray, out RaycastHit hit, 10000f))
            {
                position = default;
                return false;
            }
            Tile2f xy = new Tile2f(hit.point.x / 2f, hit.point.z / 2f);
            position = new Position(xy, m_terrainManager.GetHeight(xy.Tile2i).Value.ToFloat());
            return true;
        }
    }

    /// <summary>Draws the trees, or not.</summary>
    public class TreesRenderer
    {
        public bool TreesRendered { get; private set; } = true;

        private void SetTreeRenderingState(bool render)
        {
            TreesRendered = render;
        }
    }
}
