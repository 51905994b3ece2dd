using System;
using System.Collections.Generic;
using Mafi.Localization;

namespace UtilitiesPP
{
    /// <summary>
    /// The mod's text lookup. Keys are the English source text and no translation tables ship,
    /// so every key comes back unchanged.
    /// </summary>
    public static class ModTranslation
    {
        /// <summary>Languages whose text needs more room.</summary>
        private static readonly HashSet<string> s_wideLanguages = new HashSet<string> { "zh", "ja", "ko", "ru", "de", "fr" };

        /// <summary>Returns the text for an English key: the key itself.</summary>
        public static string Get(string englishKey)
        {
            return englishKey;
        }

        /// <summary>string.Format over the looked-up format string.</summary>
        public static string GetFmt(string format, params object[] args)
        {
            return string.Format(Get(format), args);
        }

        /// <summary>True when the game's current language needs wider text columns.</summary>
        public static bool IsWideLanguage
        {
            get { return LocalizationManager.CurrentLanguage != null && s_wideLanguages.Contains(LocalizationManager.CurrentLanguage); }
        }
    }
}
