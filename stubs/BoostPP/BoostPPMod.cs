// Stand-in for the BoostPP mod (another mod that the code finds by type name): a plain replacement so the mod runs outside the game.
using System.Collections.Generic;

namespace BoostPP
{
    /// <summary>Boost limits and cost scaling; plain values that the host may change.</summary>
    public static class BoostPPMod
    {
        private const int DEFAULT_MIN_BOOST = 10;

        /// <summary>Global maximum boost, for entity types without their own limits.</summary>
        public static int MaxBoostPercent { get; set; } = 300;

        public static int EnergyScaling { get; set; } = 250;

        public static int WorkerScaling { get; set; } = 200;

        /// <summary>Per entity type (inspector name) limits, in percent.</summary>
        public static readonly Dictionary<string, (int Min, int Max)> EntityTypeLimits = new Dictionary<string, (int Min, int Max)>
        {
            { "MachineInspector", (20, 400) },
        };

        public static int GetMinBoostForEntityType(string entityType)
        {
            return entityType != null && EntityTypeLimits.TryGetValue(entityType, out var limits) ? limits.Min : DEFAULT_MIN_BOOST;
        }

        public static int GetMaxBoostForEntityType(string entityType)
        {
            return entityType != null && EntityTypeLimits.TryGetValue(entityType, out var limits) ? limits.Max : MaxBoostPercent;
        }
    }
}
