/*
 * Holds one on/off alarm setting for a bound view. It keeps the current and saved on/off text, the
 * display text and edited flag derived from them, and a collection of AlarmSettingValue rows. The
 * setters of the on/off value, saved value, row collection and button visibility raise change
 * notifications through NotifyPropertyChanged. Priority, Index and the two custom-alarm text
 * fields only store their values and raise no notification.
 */
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.Helpers;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Braroren.Selneren.UI.DTOs
{
    public class AlarmSettingEnergy: NotifyPropertyChanged
    {
        /// <summary>
        /// Rows of values that belong to this setting. Replacing the collection raises a
        /// notification; additions and removals inside it are reported by the ObservableCollection
        /// itself.
        /// </summary>
        private ObservableCollection<AlarmSettingValue> _alarmSettingsValueList;
        public AlarmSettingEnum Setting { get; set; }
        public ObservableCollection<AlarmSettingValue> AlarmSettingsValueList
        {
            get
            {
                return this._alarmSettingsValueList;
            }

            set
            {
                _alarmSettingsValueList = value;
                OnPropertyChanged("AlarmSettingsValueList");
            }
        }
        public AlarmSettingTypeEnum SettingType { get; set; }

        private string _onOffValue;
        private string _priority;
        private string _savedonOffValue;
        private bool _isOnOffButtonVisible;
        private string _index;
        private string _displayTextCustmAlarm;
        private string _customAlarmText;

        public string Priority
        {
            get
            { return _priority; }
            set
            { _priority = value; }
        }
        public string Index
        {
            get
            { return _index; }
            set
            { _index = value; }
        }
        public string DisplayTextCustomAlarm
        {
            get { return _displayTextCustmAlarm; }
            set { _displayTextCustmAlarm = value; }
        }
        public string CustomAlarmText
        {
            get { return _customAlarmText; }
            set
            {
                _customAlarmText = value;
            }
        }

        public string OnOffValueText
        {
            get
            {
                // Compares to "True" ignoring case, so "true" or "TRUE" give "ON", while null,
                // "False" or any other text give "OFF".
                return string.Compare(OnOffValue, "True", true, CultureInfo.CurrentCulture)==0 ? "ON" : "OFF";
            }
        }

        public string OnOffValue
        {
            get
            {
                return this._onOffValue;
            }
            set
            {
                this._onOffValue = value;
                OnPropertyChanged("OnOffValue");
                // OnOffValueText is derived from this value, so it is announced here as well.
                OnPropertyChanged("OnOffValueText");

            }
        }
        public string SavedOnOffValue
        {
            get
            {
                return this._savedonOffValue;
            }
            set
            {
                this._savedonOffValue = value;
                OnPropertyChanged("SavedOnOffValue");
            }
        }

        public bool IsValueEdited
        {
            get
            {
                // Uses an ordinal string comparison, so "true" against a saved "True" counts as
                // edited. It is computed on each read, and no setter announces it.
                return OnOffValue != this.SavedOnOffValue;
            }
        }

        public bool IsOnOffButtonVisible {
            get
            {
                return this._isOnOffButtonVisible;

            }
            set
            {
                this._isOnOffButtonVisible = value;
                OnPropertyChanged("IsOnOffButtonVisible");
            }
        }


    }
}
