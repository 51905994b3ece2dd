// Stand-in for the game's Mafi.Unity assembly (colour conversion): a plain replacement so the mod runs outside the game.
using UnityEngine;

namespace Mafi.Unity
{
    public static class ColorExtensions
    {
        public static Color ToColor(this ColorRgba color)
        {
            return new Color(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
        }
    }
}
