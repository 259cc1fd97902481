/*
 * Describes one edited setting for display: its setting-type and setting names as raw strings, the
 * edited value, and localized labels looked up in application resources with those strings as
 * keys.
 */
using System.Windows;

namespace Braroren.Selneren.UI.DTOs
{
    public class EditedSetting : Helpers.NotifyPropertyChanged
    {
        private string _editedValue;
        private string _settingTypeEnum;
        private string _settingEnum;

        public string SettingTypeEnum
        {
            get
            {
                return _settingTypeEnum;
            }
            set
            {
                _settingTypeEnum = value;
                OnPropertyChanged(nameof(SettingTypeEnum));
                // The translated label is derived from this key, so its binding is told to refresh
                // too.
                OnPropertyChanged(nameof(TranslatedSettingTypeEnum));
            }
        }

        public string SettingEnum
        {
            get
            {
                return _settingEnum;
            }
            set
            {
                _settingEnum = value;
                OnPropertyChanged(nameof(SettingEnum));
                OnPropertyChanged(nameof(TranslatedSettingEnum));
            }
        }

        public string TranslatedSettingEnum
        {
            get
            {
                if (SettingEnum != null)
                {
                    // FindResource throws when no resource has this key; a null key gives an empty
                    // string instead.
                    return Application.Current.FindResource(SettingEnum.ToString()).ToString();
                }
                return string.Empty;
            }
        }

        public string TranslatedSettingTypeEnum
        {
            get
            {
                if (SettingTypeEnum != null)
                {
                    // Same lookup as above, keyed by the setting type.
                    return Application.Current.FindResource(SettingTypeEnum.ToString()).ToString();
                }
                return string.Empty;
            }
        }

        public string EditedValue
        {
            get
            {
                return _editedValue;
            }
            set
            {
                _editedValue = value;
                OnPropertyChanged(nameof(EditedValue));
            }
        }
    }
}
