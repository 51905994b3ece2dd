// Stand-in for the game's Mafi.Core assembly: a plain replacement so the mod runs outside the game.

namespace Mafi.Localization
{
    /// <summary>A localized string with its id.</summary>
    public readonly struct LocStr
    {
        public readonly string Id;
        public readonly string TranslatedString;

        public LocStr(string id, string translatedString)
        {
            Id = id;
            TranslatedString = translatedString;
        }

        public LocStrFormatted AsFormatted => new LocStrFormatted(TranslatedString);

        public static implicit operator LocStrFormatted(LocStr str)
        {
            return str.AsFormatted;
        }

        public override string ToString()
        {
            return TranslatedString ?? "";
        }
    }

    /// <summary>Final text ready to show.</summary>
    public readonly struct LocStrFormatted
    {
        public static readonly LocStrFormatted Empty = new LocStrFormatted("");

        private readonly string m_value;

        public LocStrFormatted(string value)
        {
            m_value = value;
        }

        public string Value => m_value ?? "";

        public override string ToString()
        {
            return Value;
        }
    }

    public static class LocalizationManager
    {
        /// <summary>Language code of the game's current language.</summary>
        public static string CurrentLanguage { get; set; } = "en";

        public static LocStr CreateAlreadyLocalizedStr(string id, string text)
        {
            return new LocStr(id, text);
        }
    }

    public static class LocExtensions
    {
        public static LocStrFormatted AsLoc(this string text)
        {
            return new LocStrFormatted(text);
        }
    }
}
