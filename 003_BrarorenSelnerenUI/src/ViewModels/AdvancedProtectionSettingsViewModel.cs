/*
 * Backs the advanced protection settings screen. It reads the connected product's protection
 * values into thirty editable entries, grouped as undervoltage, overvoltage, underfrequency,
 * overfrequency, current unbalance, voltage unbalance and reverse power. From there the user can
 * step, export, import, cancel or write them back to the device. Init asks the device handler to
 * read the values, and InitDefaultValues then builds one master collection plus seven per-group
 * views that hold the same entry objects, so an edit made through a group view reaches the master
 * list's PropertyChanged subscriptions. Every change re-evaluates the save banner and keeps the
 * two monitored voltage entries equal. Saving collects the edited entries, confirms through a
 * popup, maps each entry to a device key and value, writes them, and reloads through Init.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// View model for the advanced protection screen. The constructor only wires services, option
    /// lists and commands, and every entry list stays null until Initialize or Init runs. Save,
    /// cancel and export therefore expect Init to have run first.
    /// </summary>
    public class AdvancedProtectionSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Display texts of the inhibit combobox. SaveDeviceSettings compares against the Disable
        /// text when it converts an Inhibitable entry into the integer sent to the device.
        /// </summary>
        private const string ConstantDisplayEnable = "Enable";
        private const string ConstantDisplayDisable = "Disable";

        /// <summary>
        /// Resolved once in the constructor; every read and write of protection settings goes
        /// through this handler.
        /// </summary>
        private readonly IDeviceHandler _deviceHandler;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Owner of the popup area; this view model swaps popup content and toggles popup
        /// visibility through it.
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Product snapshot from ConstantsProperties.GetProduct(). It is taken in the constructor
        /// and taken again in Init after the device read, and it supplies every entry's ActualValue
        /// and SavedValue as well as the group visibility flags.
        /// </summary>
        private ProductDto connectedDevice;
        /// <summary>
        /// Commands bound by the view, each wrapping a private handler through RelayCommand in the
        /// constructor. The increase and decrease commands expect the clicked entry as their
        /// parameter.
        /// </summary>
        public ICommand SaveChangesCommand { get; set; }
        public ICommand CancelSaveChangesCommand { get; set; }
        public ICommand IncreaseValueCommand { get; set; }
        public ICommand DecreaseValueCommand { get; set; }
        public ICommand SaveSettingsCommand { get; set; }
        public ICommand ImportSettingsCommand { get; set; }

        /// <summary>
        /// Backing fields for the seven per-group views. InitDefaultValues fills them with the same
        /// entry instances that live in the master list.
        /// </summary>
        private ObservableCollection<AdvancedSettingEnergy> _UndervoltageSettingEnergyList;
        private ObservableCollection<AdvancedSettingEnergy> _OvervoltageSettingEnergyList;
        private ObservableCollection<AdvancedSettingEnergy> _UnderfrequencySettingEnergyList;
        private ObservableCollection<AdvancedSettingEnergy> _OverfrequencySettingEnergyList;
        private ObservableCollection<AdvancedSettingEnergy> _IUnbalanceSettingEnergyList;
        private ObservableCollection<AdvancedSettingEnergy> _UUnbalanceSettingEnergyList;
        private ObservableCollection<AdvancedSettingEnergy> _ReversePowerSettingEnergyList;

        /// <summary>
        /// Group views are replaced, not cleared, on every Init, so the view picks up the new
        /// entries only through the change notification raised by these setters.
        /// </summary>
        public ObservableCollection<AdvancedSettingEnergy> UndervoltageSettingEnergyList
        {
            get { return _UndervoltageSettingEnergyList; }
            set
            {
                _UndervoltageSettingEnergyList = value;
                OnPropertyChanged("UndervoltageSettingEnergyList");
            }
        }

        public ObservableCollection<AdvancedSettingEnergy> OvervoltageSettingEnergyList
        {
            get { return _OvervoltageSettingEnergyList; }
            set
            {
                _OvervoltageSettingEnergyList = value;
                OnPropertyChanged("OvervoltageSettingEnergyList");
            }
        }

        public ObservableCollection<AdvancedSettingEnergy> UnderfrequencySettingEnergyList
        {
            get { return _UnderfrequencySettingEnergyList; }
            set
            {
                _UnderfrequencySettingEnergyList = value;
                OnPropertyChanged("UnderfrequencySettingEnergyList");
            }
        }

        public ObservableCollection<AdvancedSettingEnergy> OverfrequencySettingEnergyList
        {
            get { return _OverfrequencySettingEnergyList; }
            set
            {
                _OverfrequencySettingEnergyList = value;
                OnPropertyChanged("OverfrequencySettingEnergyList");
            }
        }

        public ObservableCollection<AdvancedSettingEnergy> IunbalanceSettingEnergyList
        {
            get { return _IUnbalanceSettingEnergyList; }
            set
            {
                _IUnbalanceSettingEnergyList = value;
                OnPropertyChanged("IunbalanceSettingEnergyList");
            }
        }

        public ObservableCollection<AdvancedSettingEnergy> UunbalanceSettingEnergyList
        {
            get { return _UUnbalanceSettingEnergyList; }
            set
            {
                _UUnbalanceSettingEnergyList = value;
                OnPropertyChanged("UunbalanceSettingEnergyList");
            }
        }

        public ObservableCollection<AdvancedSettingEnergy> ReversePowerSettingEnergyList
        {
            get { return _ReversePowerSettingEnergyList; }
            set
            {
                _ReversePowerSettingEnergyList = value;
                OnPropertyChanged("ReversePowerSettingEnergyList");
            }
        }

        /// <summary>
        /// Group visibility read straight from connectedDevice: true maps to Visible and false to
        /// Collapsed, so a product without a given protection hides that whole group.
        /// </summary>
        public Visibility IsUVOVProtectionEnabled
        {
            get
            {
                return connectedDevice.IsUVOVProtectionEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility IsUFOFProtectionEnabled
        {
            get
            {
                return connectedDevice.IsUFOFProtectionEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility IsInbaUnbaProtectionEnabled
        {
            get
            {
                return connectedDevice.IsInbaUnbaProtectionEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility IsReversePowerProtectionEnabled
        {
            get
            {
                return connectedDevice.IsReversePowerProtectionEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Name and Title both return the same fixed text.
        /// </summary>
        public override string Name
        {
            get { return "AdvancedProtectionSettingsViewModel"; }
        }

        public override string Title
        {
            get { return "AdvancedProtectionSettingsViewModel"; }
        }

        /// <summary>
        /// Choices for the Enable combobox. ApllyChangesOnUi also uses them to accept imported
        /// Enable values, which must match one of these strings exactly, case included, because
        /// List.Contains uses default string equality.
        /// </summary>
        private List<string> _enableOptions;
        public List<string> EnableComboboxOptions
        {
            get { return _enableOptions; }
            set
            {
                _enableOptions = value;
                OnPropertyChanged("EnableComboboxOptions");
            }
        }

        /// <summary>
        /// Choices for the monitored voltage combobox, which import validation uses the same way.
        /// </summary>
        private List<string> _voltageOptions;
        public List<string> VoltageOptions
        {
            get { return _voltageOptions; }
            set
            {
                _voltageOptions = value;
                OnPropertyChanged("VoltageOptions");
            }
        }

        /// <summary>
        /// Choices for the Inhibitable combobox, built from the Disable and Enable display texts.
        /// </summary>
        private List<string> _inhibitOptions;
        public List<string> InhibitOptions
        {
            get { return _inhibitOptions; }
            set
            {
                _inhibitOptions = value;
                OnPropertyChanged("InhibitOptions");
            }
        }

        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Resolves the main window view model and the device handler from the shared service
        /// provider; GetRequiredService throws if either one is not registered. The option lists
        /// are set here, before any entries exist, so import validation has its reference values
        /// from the start.
        /// </summary>
        public AdvancedProtectionSettingsViewModel()
        {
            _serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();
            connectedDevice = ConstantsProperties.GetProduct();
            EnableComboboxOptions = new List<string> { "Off", "Alarm", "Trip" };
            VoltageOptions = new List<string> { "Line to line", "Line to neutral" };
            InhibitOptions = new List<string> { ConstantDisplayDisable, ConstantDisplayEnable };

            IncreaseValueCommand = new RelayCommand(IncreaseValueClick);
            DecreaseValueCommand = new RelayCommand(DecreaseValueClick);
            CancelSaveChangesCommand = new RelayCommand(ChangesCanceledEvent);
            SaveChangesCommand = new RelayCommand(SaveChangesEvent);
            SaveSettingsCommand = new RelayCommand(SaveSettingsToFile);
            ImportSettingsCommand = new RelayCommand(ImportSettingsFromFile);
        }

        /// <summary>
        /// Called before leaving the screen. With no pending edits it returns false and does
        /// nothing else. Otherwise it opens the exit confirmation popup, hands it the navigation
        /// action to run once the user confirms, and returns true because navigation now waits on
        /// the popup.
        /// </summary>
        public override bool ShowExitConfirmation(Action changeViewAfterConfirmation)
        {
            if (!IsSaveBannerVisible)
            {
                return false;
            }

            // ChangePopUp returns the installed content; it is cast back so that the navigation
            // action can be attached to it.
            ConfimOnScreenExitViewModel viewModel =
                _mainWindowViewModel.ChangePopUp(new ConfimOnScreenExitViewModel(), true, true) as ConfimOnScreenExitViewModel;
            viewModel.SetChangeViewAfterConfirmationAction(changeViewAfterConfirmation);
            // ChangePopUp only swaps the content, and visibility is changed separately. The
            // visibility call is made only while the popup is reported hidden, so a popup that is
            // already open keeps its state.
            if (!_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility(null);
            }
            return true;
        }

        /// <summary>
        /// Copies the entries whose IsValueEdited is set into SettingsChanged and asks for
        /// confirmation if there are any. The UV group's monitored voltage entry is left out
        /// because the OV group holds a mirrored copy of the same value, and only the OV case in
        /// SaveDeviceSettings writes it, so the setting reaches the device once.
        /// </summary>
        private void SaveChangesEvent(object obj)
        {
            SettingsChanged = AdvancedSettingEnergyList.Where(d => d.IsValueEdited && !(d.Setting == AdvancedSettingEnergyEnum.UOVMonitoredVoltage && d.SettingType == AdvancedSettingEnergyTypeEnum.UV)).ToList();

            // With no edited entries the command does nothing; no popup is shown and no message
            // appears.
            if (SettingsChanged.Any())
            {
                // The warning popup receives SaveDeviceSettings and CancelSave as callbacks, and
                // nothing reaches the device until the user confirms there.
                _mainWindowViewModel.ChangePopUp(new SaveAdvancedProtectionSettingsWarningViewModel(SaveDeviceSettings, CancelSave), true, true);
                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility(null);
                }
            }
        }

        /// <summary>
        /// Exports every entry to a CSV file picked by the user, group by group in the order UV,
        /// OV, UF, OF, IUNBA, UNBA, RP. Cancelling the dialog writes nothing. Any exception,
        /// including file access errors, is logged and reported with the ErrorMessageGenerateReport
        /// resource text.
        /// </summary>
        public void SaveSettingsToFile(object obj)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = "AdvancedProtectionDataHPS.CSV";
                saveFileDialog.DefaultExt = ".csv";
                saveFileDialog.Filter = "Text documents (.csv)|*.csv";

                // ShowDialog returns a nullable bool, so the check below treats both false and
                // null as a cancel.
                var result = saveFileDialog.ShowDialog();

                string filename = "";
                if (result == true)
                {
                    filename = saveFileDialog.FileName;

                    StringBuilder csvContent = new StringBuilder();
                    // The field separator is the list separator of the configured culture, with a
                    // comma when no culture is set. ImportSettingsFromFile uses the same rule, so
                    // a file reads back with the separator it was written with as long as the
                    // culture setting is the same.
                    string separator = ConstantsProperties.SystemsCulture?.TextInfo.ListSeparator ?? ",";
                    // Header row. ImportSettingsFromFile skips any line containing ActualValue, so
                    // its exact text, including the trailing space, is never parsed.
                    csvContent.AppendLine($"ActualValue{separator}Unit{separator}Setting{separator}SettingType ");
                    // Each row holds value, unit, setting name and setting type, followed by a
                    // trailing separator. With a comma the UV pickup entry becomes
                    // 505,V,RMSPickup,UV, and splitting it yields five fields, the last one empty.
                    // Entries without a unit get an empty second field, as in Trip,,Enable,UV,.
                    foreach (AdvancedSettingEnergy setting in UndervoltageSettingEnergyList)
                    {
                        csvContent.AppendLine(
                            $"{setting.ActualValue}{separator}{setting.Unit}" +
                            $"{separator}{string.Format("{0}{1}", setting.Setting, separator)}" +
                            $"{string.Format("{0}{1}", setting.SettingType, separator)}");
                    }

                    // Same row format for each remaining group; the enum members are written by
                    // name, which is what Enum.Parse in ReadCsvLine expects when reading them
                    // back.
                    foreach (AdvancedSettingEnergy setting in OvervoltageSettingEnergyList)
                    {
                        csvContent.AppendLine(
                            $"{setting.ActualValue}{separator}{setting.Unit}" +
                            $"{separator}{string.Format("{0}{1}", setting.Setting, separator)}" +
                            $"{string.Format("{0}{1}", setting.SettingType, separator)}");
                    }

                    foreach (AdvancedSettingEnergy setting in UnderfrequencySettingEnergyList)
                    {
                        csvContent.AppendLine(
                            $"{setting.ActualValue}{separator}{setting.Unit}" +
                            $"{separator}{string.Format("{0}{1}", setting.Setting, separator)}" +
                            $"{string.Format("{0}{1}", setting.SettingType, separator)}");
                    }

                    foreach (AdvancedSettingEnergy setting in OverfrequencySettingEnergyList)
                    {
                        csvContent.AppendLine(
                            $"{setting.ActualValue}{separator}{setting.Unit}" +
                            $"{separator}{string.Format("{0}{1}", setting.Setting, separator)}" +
                            $"{string.Format("{0}{1}", setting.SettingType, separator)}");
                    }
                    foreach (AdvancedSettingEnergy setting in IunbalanceSettingEnergyList)
                    {
                        csvContent.AppendLine(
                            $"{setting.ActualValue}{separator}{setting.Unit}" +
                            $"{separator}{string.Format("{0}{1}", setting.Setting, separator)}" +
                            $"{string.Format("{0}{1}", setting.SettingType, separator)}");
                    }

                    foreach (AdvancedSettingEnergy setting in UunbalanceSettingEnergyList)
                    {
                        csvContent.AppendLine(
                            $"{setting.ActualValue}{separator}{setting.Unit}" +
                            $"{separator}{string.Format("{0}{1}", setting.Setting, separator)}" +
                            $"{string.Format("{0}{1}", setting.SettingType, separator)}");
                    }

                    foreach (AdvancedSettingEnergy setting in ReversePowerSettingEnergyList)
                    {
                        csvContent.AppendLine(
                            $"{setting.ActualValue}{separator}{setting.Unit}" +
                            $"{separator}{string.Format("{0}{1}", setting.Setting, separator)}" +
                            $"{string.Format("{0}{1}", setting.SettingType, separator)}");
                    }

                    // Writes the whole text in one call with UTF-8 and replaces any existing file
                    // of that name.
                    File.WriteAllText(filename, csvContent.ToString(), Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and shown to the user but not rethrown, so the command never
                // brings an exception back to the view.
                _logger.Error(ex);
                MessageBox.Show(Application.Current.FindResource("ErrorMessageGenerateReport").ToString());
            }
        }
        /// <summary>
        /// Imports a CSV written by SaveSettingsToFile. Every data line is parsed first, and only
        /// then are the imported entries split by setting type and passed, group by group, to
        /// ApllyChangesOnUi. Because parsing finishes before anything is applied, a line that fails
        /// to parse throws into the catch and leaves every entry untouched. Applied values change
        /// ActualValue on the live entries, so the save banner reacts, but nothing is written to
        /// the device until the user saves.
        /// </summary>
        public void ImportSettingsFromFile(object obj)
        {
            try
            {
                // Configure open file dialog box
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.DefaultExt = ".csv";
                dlg.Filter = "Text documents (.csv)|*.csv";

                // Same separator rule as the export, worked out before the dialog opens.
                string separator = ConstantsProperties.SystemsCulture?.TextInfo.ListSeparator ?? ",";
                // Open document
                if (dlg.ShowDialog().Value)
                {
                    //Apply on UI
                    var lines = File.ReadAllLines(dlg.FileName);
                    bool firstLine = false;
                    List<AdvancedSettingEnergy> advancedSettingImportedList = new List<AdvancedSettingEnergy>();
                    foreach (var line in lines)
                    {
                        // Lines holding the header text are skipped wherever they appear; every
                        // other line is handed to ReadCsvLine.
                        if (!line.Contains("ActualValue") && !firstLine)
                        {
                            advancedSettingImportedList.Add(ReadCsvLine(separator, line));
                        }
                    }

                    // Each call matches imported entries only against the group of the same type.
                    // ToList copies the group collection, but its elements are the live entry
                    // objects, so the assignments made inside ApllyChangesOnUi reach the UI.
                    // Imported entries of a type not listed here are ignored.
                    ApllyChangesOnUi(advancedSettingImportedList.Where(x => x.SettingType == AdvancedSettingEnergyTypeEnum.IUNBA).ToList(), IunbalanceSettingEnergyList.ToList());
                    ApllyChangesOnUi(advancedSettingImportedList.Where(x => x.SettingType == AdvancedSettingEnergyTypeEnum.OF).ToList(), OverfrequencySettingEnergyList.ToList());
                    ApllyChangesOnUi(advancedSettingImportedList.Where(x => x.SettingType == AdvancedSettingEnergyTypeEnum.OV).ToList(), OvervoltageSettingEnergyList.ToList());
                    ApllyChangesOnUi(advancedSettingImportedList.Where(x => x.SettingType == AdvancedSettingEnergyTypeEnum.RP).ToList(), ReversePowerSettingEnergyList.ToList());
                    ApllyChangesOnUi(advancedSettingImportedList.Where(x => x.SettingType == AdvancedSettingEnergyTypeEnum.UF).ToList(), UnderfrequencySettingEnergyList.ToList());
                    ApllyChangesOnUi(advancedSettingImportedList.Where(x => x.SettingType == AdvancedSettingEnergyTypeEnum.UV).ToList(), UndervoltageSettingEnergyList.ToList());
                    ApllyChangesOnUi(advancedSettingImportedList.Where(x => x.SettingType == AdvancedSettingEnergyTypeEnum.UNBA).ToList(), UunbalanceSettingEnergyList.ToList());
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                MessageBox.Show(Application.Current.FindResource("ErrorMessageGenerateReport").ToString());
            }
        }

        /// <summary>
        /// Copies validated values from imported entries onto UI entries, matching on both Setting
        /// and SettingType. An entry with a nonzero Minimun is treated as numeric and checked
        /// against its range and step; every other entry is treated as a combobox value and checked
        /// against the option lists.
        /// </summary>
        private void ApllyChangesOnUi(List<AdvancedSettingEnergy> importedSettingList, List<AdvancedSettingEnergy> uiSettingList)
        {
            foreach (var setting in importedSettingList)
            {
                // Imported entries with no matching UI entry are skipped without notice.
                var uiSetting = uiSettingList.FirstOrDefault(x => x.Setting == setting.Setting
                            && x.SettingType == setting.SettingType);
                if (uiSetting != null)
                {
                    bool modifiedValue = false;

                    // A nonzero Minimun marks a numeric entry. The combobox entries are created in
                    // InitDefaultValues without range fields.
                    if (uiSetting.Minimun != 0)
                    {
                        var newActualValue = Utils.TryConvertToDecimal(setting.ActualValue, out var conversionResult);
                        if (conversionResult)
                        {
                            // A numeric value must lie inside Minimun..Maximum inclusive and be a
                            // whole multiple of Step. For the UV pickup (100 to 1000, step 5), 505
                            // is accepted, while 503 fails because 503 % 5 is 3. For a time delay
                            // with step 0.1, 12.3 is accepted and 12.35 is rejected, since 12.35 %
                            // 0.1 is 0.05.
                            if (uiSetting.Minimun <= newActualValue && newActualValue <= uiSetting.Maximum)
                            {
                                // A Step of zero skips the multiple check; that also avoids
                                // decimal % 0, which would throw DivideByZeroException.
                                if ((uiSetting.Step != 0 && newActualValue % uiSetting.Step == 0) ||
                                    uiSetting.Step == 0)
                                {
                                    modifiedValue = true;
                                }
                                else
                                {
                                    modifiedValue = false;
                                }
                            }
                            else
                            {
                                modifiedValue = false;
                            }

                        }
                        else
                        {
                            modifiedValue = false;
                        }
                    }
                    else
                    {
                        // Combobox values are accepted only when the text is one of the options
                        // for that setting kind. Enable, UOVMonitoredVoltage and Inhibitable each
                        // check their own list, and any other setting kind with a zero Minimun is
                        // never changed.
                        if (setting.Setting == AdvancedSettingEnergyEnum.Enable && EnableComboboxOptions.Contains(setting.ActualValue))
                        {
                            modifiedValue = true;
                        }
                        if (setting.Setting == AdvancedSettingEnergyEnum.UOVMonitoredVoltage && VoltageOptions.Contains(setting.ActualValue))
                        {
                            modifiedValue = true;
                        }
                        if (setting.Setting == AdvancedSettingEnergyEnum.Inhibitable && InhibitOptions.Contains(setting.ActualValue))
                        {
                            modifiedValue = true;
                        }
                    }

                    // Rejected values leave the current ActualValue untouched and are not
                    // reported. Accepted values are assigned as the imported string without
                    // reformatting.
                    if (modifiedValue)
                    {
                        uiSetting.ActualValue = setting.ActualValue;
                    }

                    // The unit is copied from the file for every matched entry, even when its
                    // value was rejected, so an empty unit field blanks the displayed unit.
                    uiSetting.Unit = setting.Unit;
                }
            }
        }

        /// <summary>
        /// Parses one CSV line into an entry carrying only ActualValue, Unit, Setting and
        /// SettingType. The range fields stay unset, which is why ApllyChangesOnUi validates
        /// against the matching UI entry instead. Only the first four fields are read, so the
        /// trailing empty field from the export is ignored. A line with fewer than four fields, or
        /// a name that the case-sensitive Enum.Parse does not know, throws, and the catch in
        /// ImportSettingsFromFile handles it.
        /// </summary>
        private AdvancedSettingEnergy ReadCsvLine(string separator, string line)
        {
            // Header lines return null; the caller has already filtered them out before calling.
            if (!line.Contains("ActualValue"))
            {
                var splited = line.Split(separator);
                if (splited != null && splited.Any())
                {
                    string actualValue = splited[0];
                    string unit = splited[1];
                    string settingString = splited[2];
                    string settingTypeString = splited[3];

                    return new AdvancedSettingEnergy
                    {
                        ActualValue = actualValue,
                        Unit = unit,
                        Setting = (AdvancedSettingEnergyEnum)Enum.Parse(typeof(AdvancedSettingEnergyEnum), settingString),
                        SettingType = (AdvancedSettingEnergyTypeEnum)Enum.Parse(typeof(AdvancedSettingEnergyTypeEnum), settingTypeString),
                    };
                }
                else
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Cancel callback of the warning popup. It only changes popup visibility, so the edited
        /// values, SettingsChanged and the save banner all remain as they were.
        /// </summary>
        private void CancelSave()
        {
            _mainWindowViewModel.ChangePopUpVisibility(null);
        }

        /// <summary>
        /// Confirm callback of the warning popup. It turns each entry in SettingsChanged into a
        /// device key and value, sends them in one SetDataForProtectionSettings call, and then
        /// calls Init, so every entry is rebuilt from a fresh device read and the banner is
        /// cleared. Entries without a SettingType, and setting kinds not handled for their group,
        /// add nothing to the list.
        /// </summary>
        private void SaveDeviceSettings()
        {
            List<KeyValuePair<string, object>> devicesSettingToWrite = new List<KeyValuePair<string, object>>();
            foreach (AdvancedSettingEnergy setting in SettingsChanged)
            {
                if (setting.SettingType.HasValue)
                {
                    // The separator in ActualValue is rewritten in place through
                    // Utils.ReplaceCurrentSeparatorWithCultureSeparator before sending. This
                    // modifies the entry object itself, which the Init at the end then replaces.
                    setting.ActualValue = Utils.ReplaceCurrentSeparatorWithCultureSeparator(setting.ActualValue);
                    switch (setting.SettingType.Value)
                    {
                        case AdvancedSettingEnergyTypeEnum.UV:
                            switch (setting.Setting.Value)
                            {
                                case AdvancedSettingEnergyEnum.Enable:
                                    // Enable values are sent as the combobox text itself, for
                                    // example Alarm.
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("UV Enable setting", setting.ActualValue));
                                    break;
                                case AdvancedSettingEnergyEnum.Inhibitable:
                                    // Inhibitable is sent as an integer: the Disable text becomes
                                    // 0, and Enable or any other text becomes 1. The remaining
                                    // settings are sent as their string values.
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("UV Inhibitable", setting.ActualValue == ConstantDisplayDisable ? 0 : 1));
                                    break;
                                case AdvancedSettingEnergyEnum.RMSPickup:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("UV RMS Pickup setting", setting.ActualValue));
                                    break;
                                case AdvancedSettingEnergyEnum.TimeDelay:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("UV Time delay setting", setting.ActualValue));
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case AdvancedSettingEnergyTypeEnum.OV:
                            switch (setting.Setting.Value)
                            {
                                case AdvancedSettingEnergyEnum.Enable:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("OV Enable setting", setting.ActualValue));
                                    break;
                                case AdvancedSettingEnergyEnum.Inhibitable:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("OV Inhibitable", setting.ActualValue == ConstantDisplayDisable ? 0 : 1));
                                    break;
                                // Only the OV group writes the shared monitored voltage key; its
                                // UV copy has already been filtered out in SaveChangesEvent.
                                case AdvancedSettingEnergyEnum.UOVMonitoredVoltage:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("UOV Monitored Voltage setting", setting.ActualValue));
                                    break;
                                case AdvancedSettingEnergyEnum.RMSPickup:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("OV RMS Pickup setting", setting.ActualValue));
                                    break;
                                case AdvancedSettingEnergyEnum.TimeDelay:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("OV Time delay setting", setting.ActualValue));
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case AdvancedSettingEnergyTypeEnum.UF:
                            switch (setting.Setting.Value)
                            {
                                case AdvancedSettingEnergyEnum.Enable:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("UF Enable setting", setting.ActualValue));
                                    break;
                                case AdvancedSettingEnergyEnum.Inhibitable:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("UF Inhibitable", setting.ActualValue == ConstantDisplayDisable ? 0 : 1));
                                    break;
                                case AdvancedSettingEnergyEnum.HzPickup:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("UF Hz Pickup setting", setting.ActualValue));
                                    break;
                                case AdvancedSettingEnergyEnum.TimeDelay:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("UF Time delay setting", setting.ActualValue));
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case AdvancedSettingEnergyTypeEnum.OF:
                            switch (setting.Setting.Value)
                            {
                                case AdvancedSettingEnergyEnum.Enable:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("OF Enable setting", setting.ActualValue));
                                    break;
                                case AdvancedSettingEnergyEnum.Inhibitable:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("OF Inhibitable", setting.ActualValue == ConstantDisplayDisable ? 0 : 1));
                                    break;
                                case AdvancedSettingEnergyEnum.HzPickup:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("OF Hz Pickup setting", setting.ActualValue));
                                    break;
                                case AdvancedSettingEnergyEnum.TimeDelay:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("OF Time delay setting", setting.ActualValue));
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case AdvancedSettingEnergyTypeEnum.IUNBA:
                            switch (setting.Setting.Value)
                            {
                                case AdvancedSettingEnergyEnum.Enable:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("INBA Enable setting", setting.ActualValue));
                                    break;
                                case AdvancedSettingEnergyEnum.Inhibitable:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("INBA Inhibitable", setting.ActualValue == ConstantDisplayDisable ? 0 : 1));
                                    break;
                                case AdvancedSettingEnergyEnum.PercentPickup:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("INBA Percent Pickup setting", setting.ActualValue));
                                    break;
                                case AdvancedSettingEnergyEnum.TimeDelay:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("INBA Time delay setting", setting.ActualValue));
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case AdvancedSettingEnergyTypeEnum.UNBA:
                            switch (setting.Setting.Value)
                            {
                                case AdvancedSettingEnergyEnum.Enable:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("UNBA Enable setting", setting.ActualValue));
                                    break;
                                case AdvancedSettingEnergyEnum.Inhibitable:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("UNBA Inhibitable", setting.ActualValue == ConstantDisplayDisable ? 0 : 1));
                                    break;
                                case AdvancedSettingEnergyEnum.PercentPickup:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("UNBA Percent Pickup setting", setting.ActualValue));
                                    break;
                                case AdvancedSettingEnergyEnum.TimeDelay:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("UNBA Time delay setting", setting.ActualValue));
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case AdvancedSettingEnergyTypeEnum.RP:
                            switch (setting.Setting.Value)
                            {
                                case AdvancedSettingEnergyEnum.Enable:
                                    // Reverse power uses its own key names. Enable goes to the key
                                    // ending in v2, and Factor and TimeDelay go to the Prp Factor
                                    // and Trp setting keys.
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("Rp Enable setting v2", setting.ActualValue));
                                    break;
                                case AdvancedSettingEnergyEnum.Inhibitable:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("Rp Inhibitable", setting.ActualValue == ConstantDisplayDisable ? 0 : 1));
                                    break;
                                case AdvancedSettingEnergyEnum.Factor:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("Prp Factor", setting.ActualValue));
                                    break;
                                case AdvancedSettingEnergyEnum.TimeDelay:
                                    devicesSettingToWrite.Add(new KeyValuePair<string, object>("Trp setting", setting.ActualValue));
                                    break;
                                default:
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // All keys go to the device handler in one call, in the order the edited entries hold
            // in the master list. An empty list is still passed when every changed entry was
            // skipped.
            _deviceHandler.SetDataForProtectionSettings(devicesSettingToWrite);

            // Reloads from the device, so the screen shows what was read back rather than what was
            // typed, and SavedValue is reset for a later cancel.
            Init();
        }

        /// <summary>
        /// Discards edits by restoring each entry's ActualValue from SavedValue, which holds the
        /// value taken from the device at the last Init. The banner is then hidden directly,
        /// whatever the per-entry change handling has set along the way.
        /// </summary>
        private void ChangesCanceledEvent(object obj)
        {
            foreach (AdvancedSettingEnergy setting in AdvancedSettingEnergyList)
            {
                setting.ActualValue = setting.SavedValue;
            }
            IsSaveBannerVisible = false;
        }

        /// <summary>
        /// Snapshot of the edited entries taken when saving is requested. SaveDeviceSettings reads
        /// it later from the popup callback, so SaveChangesEvent must set it before the user
        /// confirms.
        /// </summary>
        private IList<AdvancedSettingEnergy> _settingsChanged;
        public IList<AdvancedSettingEnergy> SettingsChanged
        {
            get { return _settingsChanged; }
            set
            {
                _settingsChanged = value;
                OnPropertyChanged("SettingsChanged");
            }
        }

        /// <summary>
        /// Raises the clicked entry by one Step, but only when its value parses as a decimal and
        /// the result does not exceed Maximum. The parameter only identifies the entry: it is
        /// looked up again in the master list by type and setting. For a UV time delay (step 0.1,
        /// max 300, one decimal), 299.9 becomes 300 passed through
        /// Utils.ConvertToFractionalDigitValue with DecimalNumber 1, and at 300 a further click
        /// changes nothing.
        /// </summary>
        private void IncreaseValueClick(object obj)
        {
            // A null parameter, such as a button with no bound entry, makes the click a no-op.
            if (obj == null)
            {
                return;
            }

            if (AdvancedSettingEnergyList != null && AdvancedSettingEnergyList.Count > 0)
            {
                AdvancedSettingEnergy selectedSetting = (AdvancedSettingEnergy)obj;
                var currentSetting = AdvancedSettingEnergyList?.FirstOrDefault(x => x.SettingType == selectedSetting.SettingType && x.Setting == selectedSetting.Setting);

                if (currentSetting != null)
                {
                    var newActualValue = Utils.TryConvertToDecimal(currentSetting.ActualValue, out var conversionResult);

                    // Non-numeric entries fail the parse and are never stepped, so the combobox
                    // values cannot be changed by these buttons.
                    if (conversionResult && ((newActualValue + currentSetting.Step) <= currentSetting.Maximum))
                    {
                        currentSetting.ActualValue = Utils.ConvertToFractionalDigitValue((newActualValue + currentSetting.Step), currentSetting.DecimalNumber);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of IncreaseValueClick. The step is subtracted first, and the result is kept only
        /// if parsing succeeded and it is not below Minimun. For an IUNBA time delay (min 0.5, step
        /// 0.1), 0.6 becomes 0.5, and from 0.5 the candidate 0.4 is discarded.
        /// </summary>
        private void DecreaseValueClick(object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (AdvancedSettingEnergyList != null && AdvancedSettingEnergyList.Count > 0)
            {
                AdvancedSettingEnergy selectedSetting = (AdvancedSettingEnergy)obj;
                var currentSetting = AdvancedSettingEnergyList?.FirstOrDefault(x => x.SettingType == selectedSetting.SettingType && x.Setting == selectedSetting.Setting);

                if (currentSetting != null)
                {
                    // When parsing fails, conversionResult is false, so whatever number this
                    // subtraction produced is never used.
                    var newActualValue = Utils.TryConvertToDecimal(currentSetting.ActualValue, out var conversionResult) - currentSetting.Step;

                    if (conversionResult && newActualValue >= currentSetting.Minimun)
                    {
                        currentSetting.ActualValue = Utils.ConvertToFractionalDigitValue((newActualValue), currentSetting.DecimalNumber);
                    }
                }
            }
        }

        /// <summary>
        /// True while at least one entry reports IsValueEdited. It drives the save banner and tells
        /// ShowExitConfirmation whether to ask before leaving.
        /// </summary>
        private bool _isSaveBannerVisible;
        public bool IsSaveBannerVisible
        {
            get { return _isSaveBannerVisible; }
            set
            {
                _isSaveBannerVisible = value;
                OnPropertyChanged("IsSaveBannerVisible");
            }
        }

        /// <summary>
        /// Master list of all thirty entries. It is the collection whose CollectionChanged handler
        /// hooks each entry's PropertyChanged, and the one used for saving, cancelling, stepping
        /// and the banner check.
        /// </summary>
        private ObservableCollection<AdvancedSettingEnergy> _AdvancedSettingEnergyList;
        public ObservableCollection<AdvancedSettingEnergy> AdvancedSettingEnergyList
        {
            get { return _AdvancedSettingEnergyList; }
            set
            {
                _AdvancedSettingEnergyList = value;
                OnPropertyChanged("AdvancedSettingEnergyList");
            }
        }

        public override void Awake()
        {
        }

        /// <summary>
        /// Reloads every entry. It hides the banner, installs an empty list so the bindings clear,
        /// asks the device handler to read the advanced energy settings, fetches the product again,
        /// and installs the list built by InitDefaultValues. The device read comes before the
        /// product is fetched, so the entries are built from the product as it stands after that
        /// read.
        /// </summary>
        public void Init()
        {
            IsSaveBannerVisible = false;
            AdvancedSettingEnergyList = new ObservableCollection<AdvancedSettingEnergy>();
               
            _deviceHandler.ReadAdvancedSettingsValuesForEnergy();
            connectedDevice = ConstantsProperties.GetProduct();

            var advancedSettingList = InitDefaultValues() ?? new ObservableCollection<AdvancedSettingEnergy>();

            AdvancedSettingEnergyList = advancedSettingList;
        }

        /// <summary>
        /// Builds the entries from connectedDevice, setting both ActualValue and SavedValue to the
        /// device value so that SavedValue is what cancel restores. After each group is added, its
        /// group property gets a new collection filtered from the growing master list. The filter
        /// selects only that group's type, so entries from earlier groups do not appear in later
        /// views.
        /// </summary>
        private ObservableCollection<AdvancedSettingEnergy> InitDefaultValues()
        {
            ObservableCollection<AdvancedSettingEnergy> temporarySettingList = new();
            // Attached before the first Add, so that every entry added below has its
            // PropertyChanged hooked. An entry added before this line would never report its
            // edits.
            temporarySettingList.CollectionChanged += ItemsCollectionChanged;

            AdvancedSettingEnergy enableUVSetting = new()
            {
                ActualValue = connectedDevice.UVEnableSetting,
                SavedValue = connectedDevice.UVEnableSetting,
                Setting = AdvancedSettingEnergyEnum.Enable,
                SettingType = AdvancedSettingEnergyTypeEnum.UV,
            };
            temporarySettingList.Add(enableUVSetting);

            AdvancedSettingEnergy inhibitableUVSetting = new()
            {
                ActualValue = connectedDevice.UVInhibitable,
                SavedValue = connectedDevice.UVInhibitable,
                Setting = AdvancedSettingEnergyEnum.Inhibitable,
                SettingType = AdvancedSettingEnergyTypeEnum.UV,
            };
            temporarySettingList.Add(inhibitableUVSetting);


            // The monitored voltage entry exists in both the UV and OV groups with the same device
            // value, and AdvancedDeviceSettingValueChanged keeps the two copies equal. It has no
            // Minimun, so import validates it against VoltageOptions. IsEnable follows the
            // product's external neutral voltage sensor flag.
            AdvancedSettingEnergy uovVoltageSetting = new()
            {
                ActualValue = connectedDevice.UOVMonitoredVoltageSetting,
                SavedValue = connectedDevice.UOVMonitoredVoltageSetting,
                Setting = AdvancedSettingEnergyEnum.UOVMonitoredVoltage,
                SettingType = AdvancedSettingEnergyTypeEnum.UV,
                IsEnable = connectedDevice.ExternalNeutralVoltageSensorEnable,
            };
            temporarySettingList.Add(uovVoltageSetting);

            // Numeric entries carry the range and step used by the step buttons and by import
            // validation, here 100 to 1000 V in steps of 5. DecimalNumber 0 means stepped values
            // are formatted with no fraction digits.
            AdvancedSettingEnergy uvRMSPickupSetting = new()
            {
                ActualValue = connectedDevice.UVRMSPickupSetting,
                SavedValue = connectedDevice.UVRMSPickupSetting,
                Setting = AdvancedSettingEnergyEnum.RMSPickup,
                SettingType = AdvancedSettingEnergyTypeEnum.UV,
                Unit = "V",
                Minimun = 100,
                Maximum = 1000,
                Step = 5,
                MaxLenght = 4,
                DecimalNumber = 0
            };
            temporarySettingList.Add(uvRMSPickupSetting);

            // Time delays for UV, OV, UF and OF share one range: 0.1 to 300 s in steps of 0.1,
            // with one fraction digit.
            AdvancedSettingEnergy uvTimeDelaySetting = new()
            {
                ActualValue = connectedDevice.UVTimeDelaySetting,
                SavedValue = connectedDevice.UVTimeDelaySetting,
                Setting = AdvancedSettingEnergyEnum.TimeDelay,
                SettingType = AdvancedSettingEnergyTypeEnum.UV,
                Unit = "s",
                Minimun = 0.1m,
                Maximum = 300,
                Step = 0.1m,
                MaxLenght = 5,
                DecimalNumber = 1,
            };
            temporarySettingList.Add(uvTimeDelaySetting);

            UndervoltageSettingEnergyList = new ObservableCollection<AdvancedSettingEnergy>(temporarySettingList.Where(d => d.SettingType == AdvancedSettingEnergyTypeEnum.UV));



            //OVERVOLTAGE
            AdvancedSettingEnergy enableOVSetting = new()
            {
                ActualValue = connectedDevice.OVEnableSetting,
                SavedValue = connectedDevice.OVEnableSetting,
                Setting = AdvancedSettingEnergyEnum.Enable,
                SettingType = AdvancedSettingEnergyTypeEnum.OV,
            };
            temporarySettingList.Add(enableOVSetting);

            AdvancedSettingEnergy inhibitableOVSetting = new()
            {
                ActualValue = connectedDevice.OVInhibitable,
                SavedValue = connectedDevice.OVInhibitable,
                Setting = AdvancedSettingEnergyEnum.Inhibitable,
                SettingType = AdvancedSettingEnergyTypeEnum.OV,
            };
            temporarySettingList.Add(inhibitableOVSetting);


            // Second copy of the monitored voltage, for the OV group. This is the copy that
            // SaveDeviceSettings writes.
            AdvancedSettingEnergy uovMonitoredVoltageSetting = new()
            {
                ActualValue = connectedDevice.UOVMonitoredVoltageSetting,
                SavedValue = connectedDevice.UOVMonitoredVoltageSetting,
                Setting = AdvancedSettingEnergyEnum.UOVMonitoredVoltage,
                SettingType = AdvancedSettingEnergyTypeEnum.OV,
                IsEnable = connectedDevice.ExternalNeutralVoltageSensorEnable,
            };
            temporarySettingList.Add(uovMonitoredVoltageSetting);

            AdvancedSettingEnergy ovRMSPickupSetting = new()
            {
                ActualValue = connectedDevice.OVRMSPickupSetting,
                SavedValue = connectedDevice.OVRMSPickupSetting,
                Setting = AdvancedSettingEnergyEnum.RMSPickup,
                SettingType = AdvancedSettingEnergyTypeEnum.OV,
                Unit = "V",
                Minimun = 100,
                Maximum = 1000,
                Step = 5,
                MaxLenght = 4,
                DecimalNumber = 0
            };
            temporarySettingList.Add(ovRMSPickupSetting);

            AdvancedSettingEnergy ovTimeDelaySetting = new()
            {
                ActualValue = connectedDevice.OVTimeDelaySetting,
                SavedValue = connectedDevice.OVTimeDelaySetting,
                Setting = AdvancedSettingEnergyEnum.TimeDelay,
                SettingType = AdvancedSettingEnergyTypeEnum.OV,
                Unit = "s",
                Minimun = 0.1m,
                Maximum = 300,
                Step = 0.1m,
                MaxLenght = 5,
                DecimalNumber = 1,
            };
            temporarySettingList.Add(ovTimeDelaySetting);

            OvervoltageSettingEnergyList = new ObservableCollection<AdvancedSettingEnergy>(temporarySettingList.Where(d => d.SettingType == AdvancedSettingEnergyTypeEnum.OV));


            //UF

            AdvancedSettingEnergy enableUFSetting = new()
            {
                ActualValue = connectedDevice.UFEnableSetting,
                SavedValue = connectedDevice.UFEnableSetting,
                Setting = AdvancedSettingEnergyEnum.Enable,
                SettingType = AdvancedSettingEnergyTypeEnum.UF,
            };
            temporarySettingList.Add(enableUFSetting);

            AdvancedSettingEnergy inhibitableUFSetting = new()
            {
                ActualValue = connectedDevice.UFInhibitable,
                SavedValue = connectedDevice.UFInhibitable,
                Setting = AdvancedSettingEnergyEnum.Inhibitable,
                SettingType = AdvancedSettingEnergyTypeEnum.UF,
            };
            temporarySettingList.Add(inhibitableUFSetting);

            // The nominal grid frequency splits the two frequency ranges: the UF pickup runs from
            // 45 up to the nominal value, and the OF pickup from the nominal value up to 65. The
            // multiplier is 100 divided by the nominal frequency, for example 2 at 50 Hz, and it
            // stays null when the value does not parse or is zero.
            decimal gridMinFrequency = Utils.TryConvertToDecimal(connectedDevice.GridNominalFrequency, out var res);
            decimal? gridFrequencyMultiplier = res && gridMinFrequency != 0
                ? 100 / gridMinFrequency
                : null;

            AdvancedSettingEnergy ufHzPickupSetting = new()
            {
                ActualValue = connectedDevice.UFHzPickupSetting,
                SavedValue = connectedDevice.UFHzPickupSetting,
                Setting = AdvancedSettingEnergyEnum.HzPickup,
                SettingType = AdvancedSettingEnergyTypeEnum.UF,
                Unit = "Hz",
                Minimun = 45,
                Maximum = gridMinFrequency,
                Multiplier = gridFrequencyMultiplier,
                Step = 0.1m,
                MaxLenght = 4,
                DecimalNumber = 1
            };
            temporarySettingList.Add(ufHzPickupSetting);

            AdvancedSettingEnergy ufTimeDelaySetting = new()
            {
                ActualValue = connectedDevice.UFTimeDelaySetting,
                SavedValue = connectedDevice.UFTimeDelaySetting,
                Setting = AdvancedSettingEnergyEnum.TimeDelay,
                SettingType = AdvancedSettingEnergyTypeEnum.UF,
                Unit = "s",
                Minimun = 0.1m,
                Maximum = 300,
                Step = 0.1m,
                MaxLenght = 5,
                DecimalNumber = 1,
            };
            temporarySettingList.Add(ufTimeDelaySetting);

            UnderfrequencySettingEnergyList = new ObservableCollection<AdvancedSettingEnergy>(temporarySettingList.Where(d => d.SettingType == AdvancedSettingEnergyTypeEnum.UF));

            //OF

            AdvancedSettingEnergy enableOFSetting = new()
            {
                ActualValue = connectedDevice.OFEnableSetting,
                SavedValue = connectedDevice.OFEnableSetting,
                Setting = AdvancedSettingEnergyEnum.Enable,
                SettingType = AdvancedSettingEnergyTypeEnum.OF,
            };
            temporarySettingList.Add(enableOFSetting);

            AdvancedSettingEnergy inhibitableOFSetting = new()
            {
                ActualValue = connectedDevice.OFInhibitable,
                SavedValue = connectedDevice.OFInhibitable,
                Setting = AdvancedSettingEnergyEnum.Inhibitable,
                SettingType = AdvancedSettingEnergyTypeEnum.OF,
            };
            temporarySettingList.Add(inhibitableOFSetting);

            AdvancedSettingEnergy ofHzPickupSetting = new()
            {
                ActualValue = connectedDevice.OFHzPickupSetting,
                SavedValue = connectedDevice.OFHzPickupSetting,
                Setting = AdvancedSettingEnergyEnum.HzPickup,
                SettingType = AdvancedSettingEnergyTypeEnum.OF,
                Unit = "Hz",
                Minimun = gridMinFrequency,
                Maximum = 65,
                Multiplier = gridFrequencyMultiplier,
                Step = 0.1m,
                MaxLenght = 4,
                DecimalNumber = 1
            };
            temporarySettingList.Add(ofHzPickupSetting);

            AdvancedSettingEnergy ofTimeDelaySetting = new()
            {
                ActualValue = connectedDevice.OFTimeDelaySetting,
                SavedValue = connectedDevice.OFTimeDelaySetting,
                Setting = AdvancedSettingEnergyEnum.TimeDelay,
                SettingType = AdvancedSettingEnergyTypeEnum.OF,
                Unit = "s",
                Minimun = 0.1m,
                Maximum = 300,
                Step = 0.1m,
                MaxLenght = 5,
                DecimalNumber = 1,
            };
            temporarySettingList.Add(ofTimeDelaySetting);

            OverfrequencySettingEnergyList = new ObservableCollection<AdvancedSettingEnergy>(temporarySettingList.Where(d => d.SettingType == AdvancedSettingEnergyTypeEnum.OF));


            //IUNBA
            AdvancedSettingEnergy enableINBASetting = new()
            {
                ActualValue = connectedDevice.INBAEnableSetting,
                SavedValue = connectedDevice.INBAEnableSetting,
                Setting = AdvancedSettingEnergyEnum.Enable,
                SettingType = AdvancedSettingEnergyTypeEnum.IUNBA,
            };
            temporarySettingList.Add(enableINBASetting);

            AdvancedSettingEnergy inhibitableINBASetting = new()
            {
                ActualValue = connectedDevice.INBAInhibitable,
                SavedValue = connectedDevice.INBAInhibitable,
                Setting = AdvancedSettingEnergyEnum.Inhibitable,
                SettingType = AdvancedSettingEnergyTypeEnum.IUNBA,
            };
            temporarySettingList.Add(inhibitableINBASetting);

            // Current unbalance pickup runs from 2 to 90 % in whole steps; the voltage unbalance
            // pickup below uses the same range.
            AdvancedSettingEnergy inbaPercentPickupSetting = new()
            {
                ActualValue = connectedDevice.INBAPercentPickupSetting,
                SavedValue = connectedDevice.INBAPercentPickupSetting,
                Setting = AdvancedSettingEnergyEnum.PercentPickup,
                SettingType = AdvancedSettingEnergyTypeEnum.IUNBA,
                Unit = "%",
                Minimun = 2,
                Maximum = 90,
                Step = 1,
                MaxLenght = 2,
                DecimalNumber = 0
            };
            temporarySettingList.Add(inbaPercentPickupSetting);

            // Unbalance time delays are narrower than the others, 0.5 to 60 s in steps of 0.1.
            AdvancedSettingEnergy inbaTimeDelaySetting = new()
            {
                ActualValue = connectedDevice.INBATimeDelaySetting,
                SavedValue = connectedDevice.INBATimeDelaySetting,
                Setting = AdvancedSettingEnergyEnum.TimeDelay,
                SettingType = AdvancedSettingEnergyTypeEnum.IUNBA,
                Unit = "s",
                Minimun = 0.5m,
                Maximum = 60,
                Step = 0.1m,
                MaxLenght = 4,
                DecimalNumber = 1,
            };
            temporarySettingList.Add(inbaTimeDelaySetting);

            IunbalanceSettingEnergyList = new ObservableCollection<AdvancedSettingEnergy>(temporarySettingList.Where(d => d.SettingType == AdvancedSettingEnergyTypeEnum.IUNBA));


            //UNBA
            AdvancedSettingEnergy enableUNBASetting = new()
            {
                ActualValue = connectedDevice.UNBAEnableSetting,
                SavedValue = connectedDevice.UNBAEnableSetting,
                Setting = AdvancedSettingEnergyEnum.Enable,
                SettingType = AdvancedSettingEnergyTypeEnum.UNBA,
            };
            temporarySettingList.Add(enableUNBASetting);

            AdvancedSettingEnergy inhibitableUNBASetting = new()
            {
                ActualValue = connectedDevice.UNBAInhibitable,
                SavedValue = connectedDevice.UNBAInhibitable,
                Setting = AdvancedSettingEnergyEnum.Inhibitable,
                SettingType = AdvancedSettingEnergyTypeEnum.UNBA,
            };
            temporarySettingList.Add(inhibitableUNBASetting);

            AdvancedSettingEnergy unbaPercentPickupSetting = new()
            {
                ActualValue = connectedDevice.UNBAPercentPickupSetting,
                SavedValue = connectedDevice.UNBAPercentPickupSetting,
                Setting = AdvancedSettingEnergyEnum.PercentPickup,
                SettingType = AdvancedSettingEnergyTypeEnum.UNBA,
                Unit = "%",
                Minimun = 2,
                Maximum = 90,
                Step = 1,
                MaxLenght = 2,
                DecimalNumber = 0
            };
            temporarySettingList.Add(unbaPercentPickupSetting);

            AdvancedSettingEnergy unbaTimeDelaySetting = new()
            {
                ActualValue = connectedDevice.UNBATimeDelaySetting,
                SavedValue = connectedDevice.UNBATimeDelaySetting,
                Setting = AdvancedSettingEnergyEnum.TimeDelay,
                SettingType = AdvancedSettingEnergyTypeEnum.UNBA,
                Unit = "s",
                Minimun = 0.5m,
                Maximum = 60,
                Step = 0.1m,
                MaxLenght = 4,
                DecimalNumber = 1,
            };
            temporarySettingList.Add(unbaTimeDelaySetting);

            UunbalanceSettingEnergyList = new ObservableCollection<AdvancedSettingEnergy>(temporarySettingList.Where(d => d.SettingType == AdvancedSettingEnergyTypeEnum.UNBA));


            //RP
            AdvancedSettingEnergy enableRpSetting = new()
            {
                ActualValue = connectedDevice.RpEnableSetting,
                SavedValue = connectedDevice.RpEnableSetting,
                Setting = AdvancedSettingEnergyEnum.Enable,
                SettingType = AdvancedSettingEnergyTypeEnum.RP,
            };
            temporarySettingList.Add(enableRpSetting);

            AdvancedSettingEnergy inhibitableRpSetting = new()
            {
                ActualValue = connectedDevice.RpInhibitable,
                SavedValue = connectedDevice.RpInhibitable,
                Setting = AdvancedSettingEnergyEnum.Inhibitable,
                SettingType = AdvancedSettingEnergyTypeEnum.RP,
            };
            temporarySettingList.Add(inhibitableRpSetting);

            // The reverse power factor's Multiplier is the PnSetting value scaled by 0.001, so a
            // PnSetting of 400 gives 0.4.
            decimal systemVoltage = Utils.TryConvertToDecimal(connectedDevice.PnSetting, out res);

            // Reverse power factor, 4 to 15 % in steps of 0.5. Import accepts 7.5 but rejects 7.3,
            // because 7.3 % 0.5 is 0.3.
            AdvancedSettingEnergy factorRpSetting = new()
            {
                ActualValue = connectedDevice.PrpFactor,
                SavedValue = connectedDevice.PrpFactor,
                Setting = AdvancedSettingEnergyEnum.Factor,
                SettingType = AdvancedSettingEnergyTypeEnum.RP,
                Unit = "%",
                Minimun = 4,
                Maximum = 15,
                Multiplier = systemVoltage * 0.001m,
                Step = 0.5m,
                MaxLenght = 4,
                DecimalNumber = 1,
            };
            temporarySettingList.Add(factorRpSetting);

            // Reverse power time delay, 0.5 to 25 s in steps of 0.5.
            AdvancedSettingEnergy timeDelayRpSetting = new()
            {
                ActualValue = connectedDevice.TrpSetting,
                SavedValue = connectedDevice.TrpSetting,
                Setting = AdvancedSettingEnergyEnum.TimeDelay,
                SettingType = AdvancedSettingEnergyTypeEnum.RP,
                Unit = "s",
                Minimun = 0.5m,
                Maximum = 25,
                Step = 0.5m,
                MaxLenght = 4,
                DecimalNumber = 1,
            };
            temporarySettingList.Add(timeDelayRpSetting);

            ReversePowerSettingEnergyList = new ObservableCollection<AdvancedSettingEnergy>(temporarySettingList.Where(d => d.SettingType == AdvancedSettingEnergyTypeEnum.RP));

            // The returned collection keeps the CollectionChanged subscription and becomes
            // AdvancedSettingEnergyList in Init.
            return temporarySettingList;
        }

        /// <summary>
        /// Keeps the entry subscriptions in step with the master collection: added entries get
        /// AdvancedDeviceSettingValueChanged attached to PropertyChanged, and removed entries have
        /// it detached. The per-group collections never get this handler, so edits made through
        /// them are seen only because they hold the same objects.
        /// </summary>
        private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    (item as INotifyPropertyChanged).PropertyChanged += AdvancedDeviceSettingValueChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    (item as INotifyPropertyChanged).PropertyChanged -= AdvancedDeviceSettingValueChanged;
                }
            }
        }

        /// <summary>
        /// Runs on any property change of any entry. It first re-evaluates the save banner. Then,
        /// for a monitored voltage entry, it copies the value to the monitored voltage entry of the
        /// other group.
        /// </summary>
        private void AdvancedDeviceSettingValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is not AdvancedSettingEnergy deviceSettingChanged)
            {
                return;
            }

            ShowPopupIfChangesWereMade();

            if (deviceSettingChanged.Setting == AdvancedSettingEnergyEnum.UOVMonitoredVoltage)
            {
                // The other copy is found by differing SettingType, which works because exactly
                // two monitored voltage entries exist, one UV and one OV.
                var settingToBeChanged = AdvancedSettingEnergyList.FirstOrDefault(s => s.Setting == AdvancedSettingEnergyEnum.UOVMonitoredVoltage && s.SettingType != deviceSettingChanged.SettingType);
                // The copy is made only when the values differ. If the copy raises a change in
                // turn, the handler finds the values equal and goes no further, instead of
                // bouncing between the two entries.
                if (settingToBeChanged != null && settingToBeChanged.ActualValue != deviceSettingChanged.ActualValue)
                {
                    settingToBeChanged.ActualValue = deviceSettingChanged.ActualValue;
                }
            }
        }

        /// <summary>
        /// Recomputed across the whole master list on every change rather than tracked one entry at
        /// a time, so the banner follows the current state of all entries.
        /// </summary>
        private void ShowPopupIfChangesWereMade()
        {
            if (AdvancedSettingEnergyList.Any(d => d.IsValueEdited))
            {
                IsSaveBannerVisible = true;
            }
            else
            {
                IsSaveBannerVisible = false;
            }
        }

        /// <summary>
        /// Entry point when the screen is shown. It loads fresh values through Init, then calls
        /// ChangePopUpVisibility if a popup is still reported visible.
        /// </summary>
        public override void Initialize()
        {
            Init();
            if (_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility(null);
            }
        }

        public override void OnExit()
        {
        }
    }
}
