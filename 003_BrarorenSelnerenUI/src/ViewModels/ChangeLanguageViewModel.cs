/*
 * Language picker. It loads the display names and a display-name-to-code mapping from
 * LanguageSelection, and preselects the name whose code matches the stored global language. Every
 * assignment to SelectedLanguage, the constructor's included, runs ChangeLanguageRequest.
 */
using System.Collections.Generic;
using System.Linq;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.UI.Helpers;

namespace Braroren.Selneren.UI.ViewModels
{
    public class ChangeLanguageViewModel : BaseViewModel
    {
        private string _selectedLanguage;

        public ChangeLanguageViewModel()
        {
            _languageOptions = LanguageSelection.LanguageOptions();
            _languageMapping = LanguageSelection.LanguageMapping();

            // When no language code is stored yet, the selection is left unset and no change
            // request is raised.
            if (ConstantsProperties.SelectedLanguage != null && ConstantsProperties.SelectedLanguage != "")
            {
                // Reverse lookup: the first mapping entry whose value equals the stored code
                // supplies the display name.
                SelectedLanguage = _languageMapping?.Where(x => x.Value == ConstantsProperties.SelectedLanguage).FirstOrDefault() != null ?  _languageMapping?.Where(x => x.Value == ConstantsProperties.SelectedLanguage).FirstOrDefault().Key : "";
            }
        }

        public string SelectedLanguage
        {
            get
            {
                return _selectedLanguage;
            }

            set
            {
                _selectedLanguage = value;
                // Runs before the notification on every assignment, so the global language and the
                // ChangeLanguage event update even when the same name is chosen again.
                ChangeLanguageRequest(SelectedLanguage);
                OnPropertyChanged(nameof(SelectedLanguage));
            }
        }

        public List<string> LanguageOptions
        {
            get { return _languageOptions; }
            set
            {
                _languageOptions = value;
                OnPropertyChanged(nameof(LanguageOptions));
            }
        }
        public override string Name => "ChangeLanguage";

        public override string Title => "Language";

        public override void Awake()
        {
        }

        public override void Initialize()
        {
        }

        public override void OnExit()
        {
        }
    }
}
