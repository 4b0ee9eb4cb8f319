// Stand-in for Unity's Localization Locale and LocaleIdentifier (Localization package): a language by its code.
using System;
using System.Globalization;

namespace UnityEngine.Localization
{
    [Serializable]
    public struct LocaleIdentifier
    {
        [SerializeField] private string m_Code;

        public LocaleIdentifier(string code) => m_Code = code;

        public string Code => m_Code;

        public override string ToString() => m_Code;
    }

    /// <summary>
    /// Locale here is a plain class, unlike Unity's Localization package, where Locale is a
    /// ScriptableObject asset.
    /// </summary>
    public class Locale
    {
        [SerializeField] private LocaleIdentifier m_Identifier;
        [SerializeField] private string m_LocaleName;

        public LocaleIdentifier Identifier { get => m_Identifier; set => m_Identifier = value; }
        public string LocaleName { get => m_LocaleName; set => m_LocaleName = value; }

        public static Locale CreateLocale(string code)
        {
            var locale = new Locale();
            locale.m_Identifier = new LocaleIdentifier(code);
            string language = code;
            try
            {
                language = CultureInfo.GetCultureInfo(code).EnglishName;
            }
            catch (CultureNotFoundException)
            {
            }
            locale.m_LocaleName = $"{language} ({code})";
            return locale;
        }

        public override string ToString() => m_LocaleName;
    }
}
