/*
 * Reads boost limits and cost-scaling settings from an optional mod type located by reflection,
 * and returns fixed fallback values whenever that type or its members cannot be found or read.
 * Every public getter goes through EnsureResolved, which caches the reflected members once
 * resolution succeeds and, after a failed attempt, retries at most once every 120 frames.
 * GetCostMultiplier turns a boost percentage and a scaling setting into a cost factor.
 */
using System;
using System.Reflection;
using Mafi.Core.Mods;
using UnityEngine;

namespace UtilitiesPP
{
    /// <summary>
    /// Reflection-based bridge to optional BoostPP mod for entity boost limits.
    /// </summary>
    public static class BoostBridge
    {
        public const string BoostConfigKey = "BPP_BoostPct";

        private const string ModTypeName = "BoostPP.BoostPPMod";
        private const string MachineInspectorKey = "MachineInspector";
        private const int FALLBACK_MAX_BOOST = 260;
        private const int FALLBACK_MIN_BOOST = 10;
        private const int FALLBACK_ENERGY_SCALING = 330;
        private const int FALLBACK_WORKER_SCALING = 285;

        private static bool s_resolved;
        /// <summary>
        /// Starting far in the past lets the very first EnsureResolved call pass the 120-frame
        /// throttle at once.
        /// </summary>
        private static int s_lastResolveFrame = -10000;
        private static PropertyInfo s_maxBoostProp;
        private static MethodInfo s_minBoostMethod;
        private static MethodInfo s_maxBoostMethod;
        private static PropertyInfo s_energyScalingProp;
        private static PropertyInfo s_workerScalingProp;

        public static bool IsAvailable => EnsureResolved();

        public static int MaxMachineBoostPercent {
            get {
                if (!EnsureResolved())
                    return FALLBACK_MAX_BOOST;
                try {
                    if (s_maxBoostMethod != null) {
                        // The per-entity maximum is tried first; if that method is absent or
                        // returns zero or less, the global MaxBoostPercent property is used
                        // instead.
                        object result = s_maxBoostMethod.Invoke(null, new object[] { MachineInspectorKey });
                        if (result is int m && m > 0)
                            return m;
                    }
                    // This property is non-null here because EnsureResolved only reports success
                    // when it was found.
                    object val = s_maxBoostProp.GetValue(null);
                    if (val is int i && i > 0)
                        return i;
                }
                catch { }
                return FALLBACK_MAX_BOOST;
            }
        }

        public static int MinMachineBoostPercent {
            get {
                if (!EnsureResolved())
                    return FALLBACK_MIN_BOOST;
                try {
                    // Resolution also requires this method, so it is non-null here; a result of
                    // zero or less falls back to 10.
                    object val = s_minBoostMethod.Invoke(null, new object[] { MachineInspectorKey });
                    if (val is int i && i > 0)
                        return i;
                }
                catch { }
                return FALLBACK_MIN_BOOST;
            }
        }

        public static int EnergyScaling => ReadScaling(s_energyScalingProp, FALLBACK_ENERGY_SCALING);
        public static int WorkerScaling => ReadScaling(s_workerScalingProp, FALLBACK_WORKER_SCALING);

        public static float GetCostMultiplier(int boostPct, int scalingConfig)
        {
            if (boostPct <= 100 || scalingConfig <= 0)
                return 1f;
            // Only the boost above 100% is scaled, e.g. boostPct 200 and scalingConfig 330 give 1
            // + 1.0 × 3.3 = 4.3.
            return 1f + (boostPct - 100) / 100f * (scalingConfig / 100f);
        }

        private static int ReadScaling(PropertyInfo prop, int fallback)
        {
            if (!EnsureResolved())
                return fallback;
            try {
                // The scaling properties are not required for resolution, so prop may be null and
                // then yields the fallback.
                object val = prop?.GetValue(null);
                // Zero is accepted as a valid scaling value here, unlike the boost limits, which
                // must be positive.
                if (val is int i && i >= 0)
                    return i;
            }
            catch { }
            return fallback;
        }

        private static bool EnsureResolved()
        {
            if (s_resolved)
                return true;
            try {
                // After a failed attempt, further lookups are skipped until 120 frames have
                // passed, so repeated getter calls do not rescan every assembly.
                if (Time.frameCount - s_lastResolveFrame < 120)
                    return false;
                s_lastResolveFrame = Time.frameCount;
                Type modType = ResolveType(ModTypeName);
                if (modType == null)
                    return false;
                s_maxBoostProp = modType.GetProperty("MaxBoostPercent", BindingFlags.Public | BindingFlags.Static);
                s_minBoostMethod = modType.GetMethod("GetMinBoostForEntityType",
                    BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
                s_maxBoostMethod = modType.GetMethod("GetMaxBoostForEntityType",
                    BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
                s_energyScalingProp = modType.GetProperty("EnergyScaling", BindingFlags.Public | BindingFlags.Static);
                s_workerScalingProp = modType.GetProperty("WorkerScaling", BindingFlags.Public | BindingFlags.Static);
                // Only the global maximum and the per-entity minimum are mandatory; the other
                // three members may stay null.
                if (s_maxBoostProp == null || s_minBoostMethod == null)
                    return false;
                s_resolved = true;
                return true;
            }
            catch {
                return false;
            }
        }

        private static Type ResolveType(string fullName)
        {
            try {
                // Every loaded assembly is searched and the first one that defines the type wins;
                // any exception yields null.
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) {
                    Type t = asm.GetType(fullName);
                    if (t != null)
                        return t;
                }
            }
            catch { }
            return null;
        }
    }
}
