/*
 * Carries the language the user selected as event data; the value given to the constructor can
 * later be replaced through the setter.
 */
using System;

namespace Braroren.Selneren.UI.Helpers
{
    public class ChangeLanguageEventArgs : EventArgs
    {
        private string _selectedLanguage;
        public ChangeLanguageEventArgs(string language)
        {
            _selectedLanguage = language;
        }

        public string SelectedLanguage
        {
            get => _selectedLanguage;
            set => _selectedLanguage = value;
        }
    }
}
