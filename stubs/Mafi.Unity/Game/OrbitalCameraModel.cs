// Stand-in for the game's Mafi.Unity assembly (the camera model): a plain replacement so the mod runs outside the game.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Mafi.Unity.Camera
{
    /// <summary>The game camera's model; here only its edge pan, counted.</summary>
    public class OrbitalCameraModel
    {
        private const float EDGE_PX = 4f;

        /// <summary>Frames on which the camera panned because the mouse was at a screen edge.</summary>
        public int EdgePanCount { get; private set; }

        /// <summary>Called by the game once every frame.</summary>
        public void Update()
        {
            processKeyboardAndEdgePan();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool processKeyboardAndEdgePan()
        {
            Vector3 mouse = Input.mousePosition;
            bool atEdge = mouse.x <= EDGE_PX || mouse.y <= EDGE_PX
                || mouse.x >= Screen.width - EDGE_PX || mouse.y >= Screen.height - EDGE_PX;
            if (atEdge) EdgePanCount++;
            return atEdge;
        }
    }
}
