/*
 * Switches the application's language by code and keeps the choice. Each code is mapped to a XAML
 * resource dictionary and a CultureInfo. ReplaceLanguage swaps the merged dictionary, and the
 * current thread's culture and UI culture are then set. SetLanguage handles an explicit choice and
 * always saves it to the appsettings JSON file. SetLanguageCorrespondingToCurrentUi starts from
 * the stored UiCulture, or from the operating system culture when nothing is stored.
 * ConstantsProperties.SelectedLanguage is the shared state: it records which dictionary is
 * currently merged, so it must change only after ReplaceLanguage has removed the old one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Newtonsoft.Json;
using Braroren.Selneren.Common.Constants;
using Application = System.Windows.Application;

namespace Braroren.Selneren.UI.Helpers
{
    public static class LanguageSelection
    {
        /// <summary>
        /// Created on first request and then reused, so every caller gets the same list instance.
        /// </summary>
        private static List<string> _languageOptions;
        private static Dictionary<string, string> _languageMapping;


        /// <summary>
        /// Display names in the order they are listed; these strings are the keys LanguageMapping
        /// expects.
        /// </summary>
        public static List<string> LanguageOptions()
        {
            if (_languageOptions == null)
            {
                _languageOptions = new List<string>
                {
                    "English",
                    "Français",
                    "Deutsch",
                    "Español",
                    "Português",
                    "Polski",
                    "Italian",
                    "中文"
                };
            }

            return _languageOptions;
        }

        /// <summary>
        /// Maps each display name from LanguageOptions to the code that SetLanguage accepts.
        /// Portuguese maps to "PR", matching the PR.xaml file name. The same dictionary instance is
        /// returned on every call.
        /// </summary>
        public static Dictionary<string, string> LanguageMapping()
        {
            if (_languageMapping == null)
            {
                _languageMapping = new Dictionary<string, string>
                {
                    { "English", "EN" },
                    { "Français", "FR" },
                    { "Deutsch", "DE" },
                    { "Español", "ES" },
                    { "Português", "PR" },
                    { "Polski", "PL" },
                    { "中文", "ZH" },
                    { "Italian", "IT" }
                };
            }


            return _languageMapping;
        }

        public static void SetLanguage(string culture)
        {
            Uri languageSource;
            string selectedLanguage;
            CultureInfo cultureInfo;

            // Any code not listed here, including null, falls through to English with en-GB.
            switch (culture)
            {
                case "FR":
                    languageSource = new Uri("..\\Resources\\FR.xaml", UriKind.Relative);
                    selectedLanguage = "FR";
                    cultureInfo = CultureInfo.GetCultureInfo("fr-FR");
                    break;

                case "PR":
                    languageSource = new Uri("..\\Resources\\PR.xaml", UriKind.Relative);
                    selectedLanguage = "PR";
                    cultureInfo = CultureInfo.GetCultureInfo("pt-BR");
                    break;

                case "DE":
                    languageSource = new Uri("..\\Resources\\DE.xaml", UriKind.Relative);
                    selectedLanguage = "DE";
                    cultureInfo = CultureInfo.GetCultureInfo("de-DE");
                    break;

                case "ES":
                    languageSource = new Uri("..\\Resources\\ES.xaml", UriKind.Relative);
                    selectedLanguage = "ES";
                    cultureInfo = CultureInfo.GetCultureInfo("es-ES");
                    break;

                case "ZH":
                    languageSource = new Uri("..\\Resources\\ZH.xaml", UriKind.Relative);
                    selectedLanguage = "ZH";
                    cultureInfo = CultureInfo.GetCultureInfo("zh-Hans");
                    break;

                case "PL":
                    languageSource = new Uri("..\\Resources\\PL.xaml", UriKind.Relative);
                    selectedLanguage = "PL";
                    cultureInfo = CultureInfo.GetCultureInfo("pl-PL");
                    break;

                case "IT":
                    languageSource = new Uri("..\\Resources\\IT.xaml", UriKind.Relative);
                    selectedLanguage = "IT";
                    cultureInfo = CultureInfo.GetCultureInfo("it-IT");
                    break;

                default:
                    languageSource = new Uri("..\\Resources\\EN.xaml", UriKind.Relative);
                    selectedLanguage = "EN";
                    cultureInfo = CultureInfo.GetCultureInfo("en-GB");
                    break;
            }
            ConstantsProperties.SoftwareLanguage.UiCulture = selectedLanguage;
            // The setting is saved before the UI changes. If the appsettings file cannot be read,
            // parsed or updated, the exception escapes after UiCulture has already changed, but
            // before the displayed language does.
            SaveSelectedLanguageInAppSettingsFile(selectedLanguage);
            // This must run before SelectedLanguage is updated. ReplaceLanguage finds the
            // dictionary to remove by searching for the still-current code, so with the new code
            // it would miss the old dictionary and both would stay merged.
            ReplaceLanguage(languageSource);
            ConstantsProperties.SelectedLanguage = selectedLanguage;
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
        }

        /// <summary>
        /// Applies the stored UiCulture, or detects a language from the OS when none is stored.
        /// Unlike SetLanguage, it saves to appsettings only in the detection case. A stored code
        /// that is not recognised falls back to EN for the dictionary and culture, but UiCulture
        /// keeps the unrecognised value.
        /// </summary>
        public static void SetLanguageCorrespondingToCurrentUi()
        {
            var selectedLanguage = ConstantsProperties.SoftwareLanguage.UiCulture;
            Uri languageSource;
            string newLanguage;
            CultureInfo cultureInfo;

            var english = CultureInfo.GetCultureInfo("en-GB");
            var french = CultureInfo.GetCultureInfo("fr-FR");
            var portuguese = CultureInfo.GetCultureInfo("pt-BR");
            var deutch = CultureInfo.GetCultureInfo("de-DE");
            var spanish = CultureInfo.GetCultureInfo("es-ES");
            var chinese = CultureInfo.GetCultureInfo("zh-Hans");
            var polish = CultureInfo.GetCultureInfo("pl-PL");
            var italian = CultureInfo.GetCultureInfo("it-IT");

            if (string.IsNullOrEmpty(selectedLanguage))
            {
                var currentCultureInfo = CultureInfo.CurrentUICulture;
                // Cultures are compared through their parent. A UI culture of fr-CA has parent
                // "fr", which equals the parent of fr-FR, so French is picked. A neutral culture
                // such as "fr" has the invariant culture as parent, with an empty name, so it ends
                // at EN.
                var currentCulture = currentCultureInfo.Parent.Name;

                if (french.Parent.Name == currentCulture)
                    newLanguage = "FR";
                else if (portuguese.Parent.Name == currentCulture)
                    newLanguage = "PR";
                else if (deutch.Parent.Name == currentCulture)
                    newLanguage = "DE";
                else if (spanish.Parent.Name == currentCulture)
                    newLanguage = "ES";
                else if (chinese.Parent.Name == currentCulture || chinese.Name == currentCulture)
                    newLanguage = "ZH";
                else if (polish.Parent.Name == currentCulture)
                    newLanguage = "PL";
                else if (italian.Parent.Name == currentCulture)
                    newLanguage = "IT";
                else
                    newLanguage = "EN";

                ConstantsProperties.SoftwareLanguage.UiCulture = newLanguage;
                SaveSelectedLanguageInAppSettingsFile(newLanguage);
            }
            else
            {
                newLanguage = selectedLanguage;
            }

            if (newLanguage == "FR")
            {
                languageSource = new Uri("..\\Resources\\FR.xaml", UriKind.Relative);
                cultureInfo = french;
            }
            else if (newLanguage == "PR")
            {
                languageSource = new Uri("..\\Resources\\PR.xaml", UriKind.Relative);
                cultureInfo = portuguese;
            }
            else if (newLanguage == "DE")
            {
                languageSource = new Uri("..\\Resources\\DE.xaml", UriKind.Relative);
                cultureInfo = deutch;
            }
            else if (newLanguage == "ES")
            {
                languageSource = new Uri("..\\Resources\\ES.xaml", UriKind.Relative);
                cultureInfo = spanish;
            }
            else if (newLanguage == "ZH")
            {
                languageSource = new Uri("..\\Resources\\ZH.xaml", UriKind.Relative);
                cultureInfo = chinese;
            }
            else if (newLanguage == "PL")
            {
                languageSource = new Uri("..\\Resources\\PL.xaml", UriKind.Relative);
                cultureInfo = polish;
            }
            else if (newLanguage == "IT")
            {
                languageSource = new Uri("..\\Resources\\IT.xaml", UriKind.Relative);
                cultureInfo = italian;
            }
            else
            {
                languageSource = new Uri("..\\Resources\\EN.xaml", UriKind.Relative);
                cultureInfo = english;
            }

            // As in SetLanguage, SelectedLanguage is updated only after the swap, so the old
            // dictionary can still be found by its code.
            ReplaceLanguage(languageSource);
            ConstantsProperties.SelectedLanguage = newLanguage;
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
        }

        /// <summary>
        /// Loads the dictionary at source and merges it in place of the dictionary for the current
        /// SelectedLanguage. The old one is found as the first merged dictionary whose Source
        /// contains that code as a substring. When the resource cannot be loaded with an
        /// IOException, the method returns and the current language stays. Other load errors, or
        /// content that is not a ResourceDictionary, throw to the caller. If no old dictionary
        /// matches, the new one is simply added.
        /// </summary>
        public static void ReplaceLanguage(Uri source)
        {
            ResourceDictionary languageDictionary;

            try
            {
                languageDictionary = (ResourceDictionary)Application.LoadComponent(source);
            }
            catch (IOException)
            {
                return;
            }

            ResourceDictionary languageOldDictionary =
                Application.Current.Resources.MergedDictionaries.FirstOrDefault(x => x.Source != null && x.Source.ToString().Contains(ConstantsProperties.SelectedLanguage));

            if (languageOldDictionary != null)
                Application.Current.Resources.MergedDictionaries.Remove(languageOldDictionary);

            // WPF searches merged dictionaries from the last added, so keys in this dictionary
            // take precedence over earlier ones.
            Application.Current.Resources.MergedDictionaries.Add(languageDictionary);
        }

        /// <summary>
        /// Reads the whole appsettings JSON, sets SoftwareLanguage.ui and writes the file back
        /// indented. Other settings are kept, but the file's original formatting is replaced. If
        /// the file lacks a SoftwareLanguage object, setting the value throws and the file is left
        /// unchanged.
        /// </summary>
        private static void SaveSelectedLanguageInAppSettingsFile(string selectedLanguage)
        {
            var appSettingsContent = File.ReadAllText(ConstantsProperties.AppSettingsLocalApplicationDataFolderFile);
            dynamic jsonData = JsonConvert.DeserializeObject(appSettingsContent);

            jsonData["SoftwareLanguage"]["ui"] = selectedLanguage;

            string newJsonResult = JsonConvert.SerializeObject(jsonData, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(ConstantsProperties.AppSettingsLocalApplicationDataFolderFile, newJsonResult);
        }
    }
}
