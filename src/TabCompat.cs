/*
 * Adds a tab to a TabContainer by finding, once, the public AddTab overload that takes a
 * LocStrFormatted title followed by UiComponent content, then invoking it by reflection. Init
 * caches that method and the positions of its switchTo, scroll, locked and wideLocked parameters.
 * AddTab calls Init, builds a full argument array and invokes the cached method, so the caller's
 * flags reach only the parameters that overload actually has.
 */
using System;
using System.Reflection;
using Mafi;
using Mafi.Localization;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;

namespace UtilitiesPP
{
    /// <summary>
    /// Bridges the TabContainer.AddTab API across game versions, whose overloads differ in the
    /// optional parameters after (title, content). Reflection finds whichever the loaded game
    /// exposes and synthesises an arg array with defaults, filling in switchTo, scroll,
    /// locked and wideLocked where those parameters exist.
    /// </summary>
    public static class TabCompat
    {
        /// <summary>
        /// Stays null while no overload matches, so Init rescans on every call until one does.
        /// </summary>
        private static MethodInfo s_addTab;
        /// <summary>
        /// Position of the parameter in the cached overload, or -1 when it has none; the three
        /// indices below work the same way.
        /// </summary>
        private static int s_switchToIndex = -1;
        private static int s_scrollIndex = -1;
        private static int s_lockedIndex = -1;
        private static int s_wideLockedIndex = -1;

        private static void Init()
        {
            if (s_addTab != null) return;
            foreach (var m in typeof(TabContainer).GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                if (m.Name != "AddTab") continue;
                var ps = m.GetParameters();
                if (ps.Length < 2) continue;
                if (ps[0].ParameterType != typeof(LocStrFormatted)) continue;
                if (ps[1].ParameterType != typeof(UiComponent)) continue;
                s_addTab = m;
                // Flags are located by parameter name, not position, so each flag still lands in
                // the right slot if the game orders them differently.
                for (int i = 0; i < ps.Length; i++)
                {
                    if (ps[i].Name == "switchTo") s_switchToIndex = i;
                    else if (ps[i].Name == "scroll") s_scrollIndex = i;
                    else if (ps[i].Name == "locked") s_lockedIndex = i;
                    else if (ps[i].Name == "wideLocked") s_wideLockedIndex = i;
                }
                // Only the first matching overload in reflection order is kept.
                return;
            }
        }

        public static void AddTab(TabContainer container,
                                  LocStrFormatted title,
                                  UiComponent content,
                                  bool switchTo = false,
                                  bool scroll = true,
                                  bool locked = false,
                                  bool wideLocked = false)
        {
            Init();
            var ps = s_addTab.GetParameters();
            var args = new object[ps.Length];
            // Invoke needs a value in every slot, so each one gets the declared default, a zeroed
            // struct, or null.
            for (int i = 0; i < ps.Length; i++)
            {
                if (ps[i].HasDefaultValue) args[i] = ps[i].DefaultValue;
                else if (ps[i].ParameterType.IsValueType) args[i] = Activator.CreateInstance(ps[i].ParameterType);
                else args[i] = null;
            }
            args[0] = title;
            args[1] = content;
            // For AddTab(title, content, switchTo), only index 2 is set here, and scroll, locked
            // and wideLocked are dropped.
            if (s_switchToIndex >= 0) args[s_switchToIndex] = switchTo;
            if (s_scrollIndex >= 0) args[s_scrollIndex] = scroll;
            if (s_lockedIndex >= 0) args[s_lockedIndex] = locked;
            if (s_wideLockedIndex >= 0) args[s_wideLockedIndex] = wideLocked;
            s_addTab.Invoke(container, args);
        }
    }
}
