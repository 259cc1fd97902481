/*
 * Builds the editable trip settings for the currently selected breaker, shows them grouped by
 * setting type, and writes the entered values back when the user moves on. Initialize reads the
 * shared ConstantsProperties project and DeviceSelected item and creates one Ir1 row and one Ii
 * row for a TM product. It binds that list to a grouped CollectionViewSource. The next-page
 * command copies each row's value into DeviceSelected, resets its test fields and stamps its
 * commissioning status before navigating. Initialize must run before the bound properties or the
 * save are used, because those read DeviceSettingsList.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Data;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.DTOs;

namespace Braroren.Selneren.UI.ViewModels
{
    public class CommissioningNoConnectionMccbTmDeviceSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Appended to the pole count to form the displayed text, so a pole count of 3 shows as
        /// "3P".
        /// </summary>
        private const string PoleSufix = "P";
        /// <summary>
        /// Resolves to the text "SettingType", the property the view groups rows by.
        /// </summary>
        private const string SettingType = nameof(DeviceSetting.SettingType);
        private string _in;
        private string _numberOfPoles;
        private DeviceSetting _selectedDevice;
        private ProductInformationItem _selectedProductInformationItem;

        #region "Commands Declaration"

        public ICommand Navigate { get; set; }
        public ICommand NextPageCommand { get; set; }

        #endregion

        #region "Property Declarations"

        private ObservableCollection<DeviceSetting> _deviceSettingsList;

        public ObservableCollection<DeviceSetting> DeviceSettingsList
        {
            get => _deviceSettingsList;
            set
            {
                _deviceSettingsList = value;
                OnPropertyChanged(nameof(DeviceSettingsList));
            }
        }

        /// <summary>
        /// These two checks have no null guard, unlike Ir1Setting and IiSetting below, so they rely
        /// on Initialize having assigned a list.
        /// </summary>
        public bool DoesLtdSettingExist => DeviceSettingsList.Any(s => s.SettingType == DeviceSettingTypeEnum.LongConnect);

        public bool DoesInstSettingExist => DeviceSettingsList.Any(s => s.SettingType == DeviceSettingTypeEnum.Instantaneous);

        public string In 
        {
            get => _in;
            set { _in = value; OnPropertyChanged(nameof(In)); }
        }

        /// <summary>
        /// Returns null before Initialize has run, or when the product is not a TM type and no rows
        /// were built.
        /// </summary>
        public DeviceSetting Ir1Setting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ir1);

        public DeviceSetting IiSetting => DeviceSettingsList?.FirstOrDefault(s => s.Setting == DeviceSettingEnum.Ii);

        public override string Name => nameof(CommissioningNoConnectionMccbTmDeviceSettingsViewModel);

        /// <summary>
        /// Reads and writes the selected project's notes directly. When no project is selected, the
        /// setter drops the value but still raises the change notification.
        /// </summary>
        public string Notes
        {
            get => ConstantsProperties.SelectedBrarorenCadProject?.Notes;
            set 
            {
                if (ConstantsProperties.SelectedBrarorenCadProject != null)
                    ConstantsProperties.SelectedBrarorenCadProject.Notes = value;
                
                OnPropertyChanged(nameof(Notes));
            }
        }

        public string NumberOfPoles
        {
            get => _numberOfPoles;
            set {_numberOfPoles = value; OnPropertyChanged(nameof(NumberOfPoles));}
        }

        public DeviceSetting SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                _selectedDevice = value;
                OnPropertyChanged(nameof(SelectedDevice));
            }
        }

        public ProductInformationItem SelectedProductInformationItem
        {
            get => _selectedProductInformationItem;
            set { _selectedProductInformationItem = value; OnPropertyChanged(nameof(SelectedProductInformationItem));}
        }

        public override string Title => nameof(CommissioningNoConnectionMccbTmDeviceSettingsViewModel);

        #endregion
        
        /// <summary>
        /// The view binds to this source rather than to the list itself, so the grouping set up in
        /// Initialize applies.
        /// </summary>
        public CollectionViewSource CollectionViewSource { get; set; } = new CollectionViewSource();

        public CommissioningNoConnectionMccbTmDeviceSettingsViewModel()
        {
            Navigate = new RelayCommand(OnNavigate);
            NextPageCommand = new RelayCommand(x => { OnNextPageCommandClicked(); });
        }

        /// <summary>
        /// Returns an empty list when no project is selected. Returns null when a list already
        /// exists or no product item is set. Returns an empty list for a non-TM product, and two
        /// rows for a TM product.
        /// </summary>
        private ObservableCollection<DeviceSetting> InitDefaultValues()
        {
            ObservableCollection<DeviceSetting> deviceSettings = null;
            In = null;
            SelectedProductInformationItem = null;

            if (ConstantsProperties.SelectedBrarorenCadProject == null)
                return new ObservableCollection<DeviceSetting>();

            if (ConstantsProperties.SelectedBrarorenCadProject.ProductInformations != null)
            {
                // The item comes from DeviceSelected, not from ProductInformations. The next two
                // lines dereference it, so DeviceSelected must be set whenever the project has
                // product information.
                SelectedProductInformationItem = ConstantsProperties.DeviceSelected;
                
                // The pole enum is cast to its number before the suffix is added, so a value of 4
                // yields "4P".
                NumberOfPoles = $"{(int) SelectedProductInformationItem.NumberOfPoles}{PoleSufix}";
                
                In = SelectedProductInformationItem.DictionaryOfSettingsWithValues.In_A;
            }

            // Initialize nulls the list before calling this method, so this branch always runs
            // from there.
            if (DeviceSettingsList == null || DeviceSettingsList.Count <= 0)
            {
                if (SelectedProductInformationItem != null)
                {
                    deviceSettings = new ObservableCollection<DeviceSetting>();
                    
                    if (ProductService.IsProductMCCBTm(SelectedProductInformationItem.ProductType))
                    {
                        // A previously commissioned value is reused only when it has text. Blank
                        // or whitespace entries become null, so the editor starts empty.
                        string actualValue = !string.IsNullOrWhiteSpace(SelectedProductInformationItem
                            .CommissionedDeviceSettings?.Ir1)
                            ? SelectedProductInformationItem.CommissionedDeviceSettings.Ir1
                            : null;

                        deviceSettings.Add(new DeviceSetting
                        {
                            EditableDeviceSettingValue = actualValue,
                            TargetValue = SelectedProductInformationItem.DictionaryOfSettingsWithValues.Ir1,
                            Setting = DeviceSettingEnum.Ir1,
                            SettingType = DeviceSettingTypeEnum.LongConnect
                        });

                        actualValue = !string.IsNullOrWhiteSpace(SelectedProductInformationItem
                            .CommissionedDeviceSettings?.Ii)
                            ? SelectedProductInformationItem.CommissionedDeviceSettings.Ii
                            : null;

                        deviceSettings.Add(new DeviceSetting
                        {
                            EditableDeviceSettingValue = actualValue,
                            TargetValue = SelectedProductInformationItem.DictionaryOfSettingsWithValues.Ii,
                            Setting = DeviceSettingEnum.Ii,
                            SettingType = DeviceSettingTypeEnum.Instantaneous
                        });
                    }
                }
            }

            // This is still null when the list already existed or no item was selected, and
            // Initialize replaces that null with an empty list.
            return deviceSettings;
        }

        private void OnNextPageCommandClicked()
        {
            // The save runs first, so the next page sees the updated status and values.
            SaveCommissionedDeviceSettings();
            
            NavigateEvent("CommissioningCompletedWithoutElectronicCheckPage");
        }

        private void SaveCommissionedDeviceSettings()
        {
            // A new dictionary replaces the old one, so any setting without a row in the list ends
            // up unset.
            ConstantsProperties.DeviceSelected.CommissionedDeviceSettings =
                new DictionaryOfSettingsWithValuesItem();

            foreach (DeviceSetting deviceSetting in DeviceSettingsList)
            {
                // Each row's ActualValue is stored under its matching key. Rows whose Setting is
                // neither Ii nor Ir1 are ignored.
                string value = deviceSetting.ActualValue;
                switch (deviceSetting.Setting)
                {
                    case DeviceSettingEnum.Ii:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Ii = value;
                        break;
                    case DeviceSettingEnum.Ir1:
                        ConstantsProperties.DeviceSelected.CommissionedDeviceSettings.Ir1 = value;
                        break;
                }
            }

            // reset properties
            ConstantsProperties.DeviceSelected.TestResults = null;
            ConstantsProperties.DeviceSelected.SerialNumber = null;
            // On this path the status strings are fixed: protection settings are marked Compliant
            // and both trip tests are marked NotDone.
            ConstantsProperties.DeviceSelected.ProtectionSettingsStatus = "Compliant";
            ConstantsProperties.DeviceSelected.TripCommandStatus = "NotDone";
            ConstantsProperties.DeviceSelected.TripCurveTestStatus = "NotDone";

            // A status object is created on the first commissioning. Later saves only change its
            // Status, which keeps the object's other fields.
            if (ConstantsProperties.DeviceSelected.CommissionedStatus == null)
            {
                ConstantsProperties.DeviceSelected.CommissionedStatus =
                    new CommissionedStatus(CommissioningStatusEnum.NoConnectionDevicesSettings);
            }
            else
            {
                ConstantsProperties.DeviceSelected.CommissionedStatus.Status =
                    CommissioningStatusEnum.NoConnectionDevicesSettings;
            }

            // Uses local time and is overwritten on every save.
            ConstantsProperties.DeviceSelected.CommissionedStatus.LastCommissioningDate =
                DateTime.Now;
        }

        /// <summary>
        /// Goes back to the enclosure page. The command parameter is ignored.
        /// </summary>
        private void OnNavigate(object obj)
        {
            NavigateEvent("CommissioningEnclosurePage");
        }

        #region "Methods"

        /// <summary>
        /// Clearing the list first does two things: InitDefaultValues rebuilds the rows instead of
        /// returning null, and bindings see the change. Clearing the group descriptions before
        /// adding one keeps repeated calls from stacking duplicate groupings.
        /// </summary>
        public override void Initialize()
        {
            SelectedDevice = null;
            DeviceSettingsList = null;
            DeviceSettingsList = InitDefaultValues()??  new ObservableCollection<DeviceSetting>();
            CollectionViewSource.Source = DeviceSettingsList;
            CollectionViewSource.GroupDescriptions.Clear();
            CollectionViewSource.GroupDescriptions.Add(new PropertyGroupDescription(SettingType));
        }

        /// <summary>
        /// No work is needed on wake or exit, because all page state is rebuilt in Initialize.
        /// </summary>
        public override void Awake()
        {
        }

        public override void OnExit()
        {
        }

        #endregion
    }
}
