using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using TubeContracts.Enums;

namespace Brilato.Core
{
    /// <summary>
    /// The user interface language: set as the UI culture of the current thread and as the
    /// default UI culture of new threads.
    /// </summary>
    public static class TubeScanLanguages
    {
        private static readonly string[] s_CultureNames =
        {
            "de", "en", "fr", "it", "es", "zh", "ja", "nl", "bg", "ru", "pl", "ko", "da", "fi", "pt", "cs"
        };

        public static void InitLanguage(Language language)
        {
            var culture = CultureInfo.GetCultureInfo(s_CultureNames[(int)language]);
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        /// <summary>
        /// Reads the language from a settings file before the settings are loaded: file
        /// (directory, fileName), the value of element valueElement below element rootElement.
        /// False when the file or the value is missing or unreadable.
        /// </summary>
        public static bool InitLanguageFromXml((string directory, string fileName, string rootElement, string valueElement) source)
        {
            try
            {
                var path = Path.Combine(source.directory, source.fileName);
                if (!File.Exists(path))
                {
                    return false;
                }
                var document = new XmlDocument();
                document.Load(path);
                var node = document.SelectSingleNode("//" + source.valueElement);
                if (node == null || !Enum.TryParse(node.InnerText.Trim(), out Language language))
                {
                    return false;
                }
                InitLanguage(language);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static Language GetCurrentThreadLanguage()
        {
            var index = Array.IndexOf(s_CultureNames, Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
            return index < 0 ? Language.nqEnglish : (Language)index;
        }

        public static void SetCurrentThreadLanguage(Language language)
        {
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(s_CultureNames[(int)language]);
        }
    }
}
