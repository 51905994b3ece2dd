// Stand-in for the KeybindFramework mod (another mod that the code finds by type name): a plain replacement so the mod runs outside the game.
using System;
using System.Collections.Generic;

namespace KeybindFramework
{
    /// <summary>
    /// Keeps each mod's registered keybinds and the user's bindings. A descriptor is 8 fields joined
    /// by "~|~": id, name, mode, default, secondary default, category, (unused), description.
    /// </summary>
    public static class KeybindFrameworkApi
    {
        private const string SEP = "~|~";

        private sealed class Bind
        {
            public string Combo;
            public string Secondary;
        }

        private static readonly Dictionary<string, Dictionary<string, Bind>> s_mods = new Dictionary<string, Dictionary<string, Bind>>();

        /// <summary>Registers (or re-registers) a mod's keybinds; each starts bound to its defaults.</summary>
        public static void RegisterRaw(string modId, string display, string[] descriptors)
        {
            var binds = new Dictionary<string, Bind>();
            foreach (string descriptor in descriptors)
            {
                string[] fields = descriptor.Split(SEP);
                string id = fields[0];
                binds[id] = new Bind { Combo = fields[3], Secondary = fields[4] };
            }
            s_mods[modId] = binds;
        }

        /// <summary>The user's primary binding, or null when the id is not registered.</summary>
        public static string GetCombo(string modId, string id)
        {
            return find(modId, id)?.Combo;
        }

        /// <summary>The user's secondary binding ("" when none), or null when the id is not registered.</summary>
        public static string GetComboSecondary(string modId, string id)
        {
            return find(modId, id)?.Secondary;
        }

        /// <summary>Stand-in only: the user rebinds an action (e.g. "LeftControl + K", or "None" to unbind).</summary>
        public static void SetCombo(string modId, string id, string combo)
        {
            Bind bind = find(modId, id);
            if (bind == null) throw new ArgumentException("Keybind not registered: " + modId + "/" + id);
            bind.Combo = combo;
        }

        private static Bind find(string modId, string id)
        {
            if (modId == null || id == null) return null;
            return s_mods.TryGetValue(modId, out Dictionary<string, Bind> binds) && binds.TryGetValue(id, out Bind bind) ? bind : null;
        }
    }
}
