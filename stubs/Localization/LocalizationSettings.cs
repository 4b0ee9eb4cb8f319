// Stand-in for Unity's Localization settings (Localization package): locales, the selected locale, and string/asset tables read through host-set loaders.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        /// <summary>
        /// The locale list is fixed at these five codes, unlike the package, which fills
        /// AvailableLocales from the project's own locale assets.
        /// </summary>
        public List<Locale> Locales { get; } = new List<Locale>
        {
            Locale.CreateLocale("en"), Locale.CreateLocale("pl"), Locale.CreateLocale("de"), Locale.CreateLocale("fr"), Locale.CreateLocale("es"),
        };
    }

    public sealed class LocalizationSettings
    {
        private static Locale s_SelectedLocale;
        private static Func<string, string, IDictionary<string, string>> s_StringTableLoader;
        private static readonly Dictionary<(string, string), IDictionary<string, string>> s_StringTables = new Dictionary<(string, string), IDictionary<string, string>>();

        static LocalizationSettings()
        {
            EngineLoop.Resetting += () =>
            {
                s_SelectedLocale = null;
                SelectedLocaleChanged = null;
            };
        }

        private LocalizationSettings() { }

        public static event Action<Locale> SelectedLocaleChanged;

        public static Func<string, string, IDictionary<string, string>> StringTableLoader
        {
            get => s_StringTableLoader;
            set
            {
                s_StringTableLoader = value;
                s_StringTables.Clear();
            }
        }

        public static Func<string, string, string, Type, Object> AssetTableLoader { get; set; }

        public static LocalesProvider AvailableLocales { get; } = new LocalesProvider();

        public static Locale SelectedLocale
        {
            // With nothing chosen, the first listed locale is used; the package picks its starting
            // locale through its startup selectors instead.
            get => s_SelectedLocale ??= AvailableLocales.Locales.Count > 0 ? AvailableLocales.Locales[0] : null;
            set
            {
                if (ReferenceEquals(value, s_SelectedLocale)) return;
                s_SelectedLocale = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }

        public static AsyncOperationHandle<Locale> SelectedLocaleAsync => new AsyncOperationHandle<Locale>(SelectedLocale);

        /// <summary>
        /// This handle holds null as its result, where the package's initialization operation hands
        /// back the settings instance.
        /// </summary>
        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation => new AsyncOperationHandle<LocalizationSettings>(null);

        internal static bool TryGetString(TableReference table, string key, out string value)
        {
            value = null;
            string code = SelectedLocale?.Identifier.Code ?? string.Empty;
            if (!s_StringTables.TryGetValue((code, table.TableCollectionName), out IDictionary<string, string> entries))
            {
                entries = s_StringTableLoader?.Invoke(code, table.TableCollectionName);
                s_StringTables[(code, table.TableCollectionName)] = entries;
            }
            return entries != null && entries.TryGetValue(key, out value);
        }

        internal static T LoadAsset<T>(TableReference table, string key) where T : Object =>
            AssetTableLoader?.Invoke(SelectedLocale?.Identifier.Code ?? string.Empty, table.TableCollectionName, key, typeof(T)) as T;
    }
}
