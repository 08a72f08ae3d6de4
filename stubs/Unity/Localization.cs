// Stand-in for Unity's Localization package (UnityEngine.Localization): locales, the selected locale and
// string tables, held in memory. Initialization is done at once.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public string Code;
        public LocaleIdentifier(string code) { Code = code; }
    }

    public class Locale : Object
    {
        public LocaleIdentifier Identifier;
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();
    }

    public static class LocalizationSettings
    {
        static Locale selected;

        public static LocalesProvider AvailableLocales { get; } = new LocalesProvider();
        /// <summary>
        /// Gives null here, whereas the Localization package returns an operation handle that
        /// callers can wait on until the settings have loaded.
        /// </summary>
        public static object InitializationOperation => null;

        // Until set: the available locale of the system's language, else the first.
        public static Locale SelectedLocale
        {
            get => selected
                ?? AvailableLocales.Locales.FirstOrDefault(l => l.Identifier.Code == CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                ?? AvailableLocales.Locales.FirstOrDefault();
            set => selected = value;
        }
    }
}

namespace UnityEngine.Localization.Tables
{
    public class StringTableEntry
    {
        readonly string value;
        internal StringTableEntry(string value) { this.value = value; }
        public string GetLocalizedString() => value;
    }

    public class StringTable : Object
    {
        readonly Dictionary<string, StringTableEntry> entries = new Dictionary<string, StringTableEntry>();
        public StringTableEntry GetEntry(string key) => entries.TryGetValue(key, out var entry) ? entry : null;
        public StringTableEntry AddEntry(string key, string value) => entries[key] = new StringTableEntry(value);
    }
}
