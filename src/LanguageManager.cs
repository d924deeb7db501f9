/*
 * Merges a culture-named resource dictionary from the UIAudioFX assembly's Languages folder into
 * the given dictionary, keeping both in fields so UninitializeUILanguage removes exactly the one
 * it added.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;

namespace LanguageManager
{
    /// <summary>
    /// Merges the string dictionary of Languages/ for the current UI culture, English when the
    /// program ships none for it.
    /// </summary>
    public class Manager
    {
        private ResourceDictionary _resources;
        private ResourceDictionary _language;

        public void InitializeUILanguage(ResourceDictionary resources)
        {
            _resources = resources;
            try
            {
                // A culture named de-DE asks for Languages/de-DE.xaml; a missing resource raises
                // the IOException caught below.
                _language = Load(CultureInfo.CurrentUICulture.Name);
            }
            catch (IOException)
            {
                _language = Load("en-US");
            }
            resources.MergedDictionaries.Add(_language);
        }

        public void UninitializeUILanguage()
        {
            // Needs a prior InitializeUILanguage call, since _resources is set only there.
            _resources.MergedDictionaries.Remove(_language);
        }

        private static ResourceDictionary Load(string cultureName)
        {
            return new ResourceDictionary
            {
                Source = new Uri("/UIAudioFX;component/Languages/" + cultureName + ".xaml", UriKind.Relative)
            };
        }
    }
}
