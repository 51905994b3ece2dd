// Stand-in for the Cheat++ mod (another mod that the code finds by type name): a plain replacement so the mod runs outside the game.
namespace CheatPP
{
    /// <summary>The mod's settings that others may read or change.</summary>
    public static class CheatPPMod
    {
        /// <summary>Constructions and deconstructions finish at once while on.</summary>
        public static bool InstantBuild { get; set; }
    }
}
