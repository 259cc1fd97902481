/*
 * Initialize reads the device once, builds one row per protection setting from the selected
 * device's planned values and the connected product's read values, and groups the rows by setting
 * type for the view. Awake starts a three-second timer whose ticks run ReadDevice on a
 * BackgroundWorker, and when a read completes, RefreshActualValues copies the new product values
 * into the same rows. OnExit stops the timer and clears the shared IsGetDataRunning flag, and both
 * navigation paths call it first. NextPageCommand checks the rows against their targets, then
 * either saves the actual values into the selected device and confirms, or opens the mismatch
 * pop-up.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.DTOs;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// Commissioning settings screen for energy trip units (ACB Sentinel Energy) and smart MCCBs:
    /// the device's protection settings beside the planned target values, refreshed every three
    /// seconds while shown. The short-time and ground delays are shown in the targets' seconds
    /// with their i²t state, "value, i²t ON|OFF", and saved so like the no-connection energy screen.
    /// </summary>
    public class CommissioningDeviceSettingsEnergyViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Text between the delay in seconds and the i²t state in the Tsd and Tg actual values;
        /// SaveCommissionedDeviceSettings stores these texts as they are.
        /// </summary>
        private const string I2tSeparator = ", i²t ";

        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly IDeviceHandler _deviceHandler;
        /// <summary>
        /// Runs timer-driven reads off the UI thread; Dispose releases it, and only one read runs
        /// at a time.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Three-second refresh timer; Awake starts it and OnExit stops it, so polling lasts only
        /// between those two calls.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;
        private ObservableCollection<DeviceSettingEnergy> _deviceSettingsList;
        /// <summary>
        /// Rows differing from their target, Ir_A excluded, held as a deferred LINQ query, so every
        /// enumeration re-checks the rows' current values.
        /// </summary>
        private IEnumerable<DeviceSettingEnergy> _settingsIncorrectlyConfigured;
        /// <summary>
        /// Row highlighted in the view; RefreshActualValues sets it to the last row whose value
        /// changed.
        /// </summary>
        private DeviceSettingEnergy _selectedDevice;

        public CommissioningDeviceSettingsEnergyViewModel(IDeviceHandler deviceHandler)
        {
            _deviceHandler = deviceHandler;
            _dispatcherTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 3) };
            _dispatcherTimer.Tick += (sender, e) =>
            {
                // RunWorkerAsync throws while the worker is still busy, so a tick that arrives
                // during a slow read is dropped, not queued.
                if (!worker.IsBusy)
                    worker.RunWorkerAsync();
            };
            // GetRequiredService throws if MainWindowViewModel is not registered, so registration
            // must come before this view model is built.
            _mainWindowViewModel = DependencyInjection.ServiceProvider.GetRequiredService<MainWindowViewModel>();
            // Stopping the refresh before leaving keeps the timer from polling the device after
            // the enclosure page opens.
            Navigate = new RelayCommand(x =>
            {
                OnExit();
                NavigateEvent("CommissioningEnclosurePage");
            });
            NextPageCommand = new RelayCommand(x => DoElectronicVerification());
            // DoWork only reads the device, and the completion handler copies the new values into
            // the rows, so row updates stay out of DoWork.
            worker.DoWork += (sender, e) => ReadDevice();
            worker.RunWorkerCompleted += (sender, e) => RefreshActualValues();
        }

        public override string Name => nameof(CommissioningDeviceSettingsEnergyViewModel);
        public override string Title => nameof(CommissioningDeviceSettingsEnergyViewModel);

        public ICommand Navigate { get; set; }
        public ICommand NextPageCommand { get; set; }
        public CollectionViewSource CollectionViewSource { get; set; } = new CollectionViewSource();

        public ObservableCollection<DeviceSettingEnergy> DeviceSettingsList
        {
            get => _deviceSettingsList;
            set
            {
                _deviceSettingsList = value;
                OnPropertyChanged(nameof(DeviceSettingsList));
            }
        }

        public IEnumerable<DeviceSettingEnergy> SettingsIncorrectlyConfigured
        {
            get => _settingsIncorrectlyConfigured;
            set
            {
                _settingsIncorrectlyConfigured = value;
                OnPropertyChanged(nameof(SettingsIncorrectlyConfigured));
            }
        }

        public DeviceSettingEnergy SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                _selectedDevice = value;
                OnPropertyChanged(nameof(SelectedDevice));
            }
        }

        public void Dispose()
        {
            worker.Dispose();
        }

        public override void Initialize()
        {
            SelectedDevice = null;
            // This read runs on the calling thread so the first rows already carry current values;
            // later reads come only from timer ticks.
            ReadDevice();
            _deviceHandler.ReadAllIdentificationInformations();
            // A new collection on each Initialize, replacing the rows of any earlier visit.
            DeviceSettingsList = new ObservableCollection<DeviceSettingEnergy>(BuildSettings());

            // Entering this screen resets both test statuses, as on the basic screen.
            ConstantsProperties.DeviceSelected.TripCurveTestStatus = "NotDone";
            ConstantsProperties.DeviceSelected.TripCommandStatus = "NotDone";
            // CollectionViewSource is a dispatcher object, so its source and grouping are set
            // through the application dispatcher.
            Application.Current.Dispatcher.Invoke(() =>
            {
                CollectionViewSource.Source = DeviceSettingsList;
                CollectionViewSource.GroupDescriptions.Clear();
                // One group per SettingType value, e.g. LongTimeDelay holding Ir_A, Ir1 and Tr,
                // and ShortTimeDelay holding Isd and Tsd.
                CollectionViewSource.GroupDescriptions.Add(new PropertyGroupDescription(nameof(DeviceSettingEnergy.SettingType)));
            });
        }

        public override void Awake()
        {
            _dispatcherTimer.Start();
            ConstantsProperties.IsGetDataRunning = true;
        }

        public override void OnExit()
        {
            _dispatcherTimer.Stop();
            ConstantsProperties.IsGetDataRunning = false;
        }

        private void ReadDevice()
        {
            // Chooses the MCCB or the energy pair of reads; each pair reads home-page data before
            // the protection setting values.
            if (ProductService.IsProductMCCBSmart(null))
            {
                _deviceHandler.ReadAllDataForHomePageForMccb();
                _deviceHandler.ReadDeviceSettingsValuesForMccbSmart();
            }
            else
            {
                _deviceHandler.ReadAllDataForHomePage();
                _deviceHandler.ReadDeviceSettingsValuesForEnergy();
            }
        }

        /// <summary>
        /// One row per protection setting of the device; the ground rows only for LSIG devices and
        /// smart MCCBs, the neutral row not for 3-pole smart MCCBs.
        /// </summary>
        private List<DeviceSettingEnergy> BuildSettings()
        {
            var list = new List<DeviceSettingEnergy>();
            var product = ConstantsProperties.GetProduct();
            var target = ConstantsProperties.DeviceSelected?.DictionaryOfSettingsWithValues;
            // With no product or no planned settings the list stays empty, and
            // DoElectronicVerification then finds no mismatching row.
            if (product == null || target == null) return list;

            list.Add(Row(DeviceSettingEnum.Ir_A, DeviceSettingTypeEnum.LongTimeDelay, target.Ir_A, "A"));
            list.Add(Row(DeviceSettingEnum.Ir1, DeviceSettingTypeEnum.LongTimeDelay, target.Ir1, null));
            list.Add(Row(DeviceSettingEnum.Tr, DeviceSettingTypeEnum.LongTimeDelay, target.Tr, null));
            list.Add(Row(DeviceSettingEnum.Isd, DeviceSettingTypeEnum.ShortTimeDelay, target.Isd, null));
            list.Add(Row(DeviceSettingEnum.Tsd, DeviceSettingTypeEnum.ShortTimeDelay, target.Tsd, null));
            list.Add(Row(DeviceSettingEnum.Ii, DeviceSettingTypeEnum.Instantaneous, target.Ii, null));
            // Exact text match: Ig and Tg are added only for the type 'ACB Sentinel Energy LSIG'
            // or when IsProductMCCBSmart(null) is true.
            if (product.DeviceType == "ACB Sentinel Energy LSIG" || ProductService.IsProductMCCBSmart(null))
            {
                list.Add(Row(DeviceSettingEnum.Ig, DeviceSettingTypeEnum.Ground_Fault, target.Ig, null));
                list.Add(Row(DeviceSettingEnum.Tg, DeviceSettingTypeEnum.Ground_Fault, target.Tg, null));
            }

            // Trace: when IsProductMCCBSmart(null) is false the neutral row is always added; when
            // it is true, only for FourPoles, so a 3-pole list ends with Tg.
            if (!ProductService.IsProductMCCBSmart(null) || product.Poles == DevicePolesNoEnum.FourPoles)
            {
                list.Add(Row(DeviceSettingEnum.In_proc, DeviceSettingTypeEnum.Neutral_Protection, target.In_proc, null));
            }

            // Actual values are filled once all rows exist, using the same method the timer
            // refresh uses.
            foreach (var setting in list)
            {
                SetActualValue(setting);
            }

            return list;
        }

        private static DeviceSettingEnergy Row(DeviceSettingEnum setting, DeviceSettingTypeEnum type, string targetValue, string unit)
        {
            return new DeviceSettingEnergy { Setting = setting, SettingType = type, TargetValue = targetValue, Unit = unit };
        }

        /// <summary>
        /// Fetches the product on each call; a setting outside the nine cases keeps its old actual
        /// value.
        /// </summary>
        private static void SetActualValue(DeviceSettingEnergy setting)
        {
            var product = ConstantsProperties.GetProduct();
            switch (setting.Setting)
            {
                case DeviceSettingEnum.Ir_A: setting.ActualValue = product.Ir_A; break;
                case DeviceSettingEnum.Ir1: setting.ActualValue = product.Ir1; break;
                case DeviceSettingEnum.Tr: setting.ActualValue = product.Tr; break;
                case DeviceSettingEnum.Isd: setting.ActualValue = product.Isd; break;
                // Tsd and Tg become seconds with their i²t state to match the targets' form; the
                // other seven values are copied as read.
                case DeviceSettingEnum.Tsd: setting.ActualValue = InSecondsWithI2t(product.Tsd, product.I2tShort); break;
                case DeviceSettingEnum.Ii: setting.ActualValue = product.Ii; break;
                case DeviceSettingEnum.Ig: setting.ActualValue = product.Ig; break;
                case DeviceSettingEnum.Tg: setting.ActualValue = InSecondsWithI2t(product.Tg, product.I2tGround); break;
                case DeviceSettingEnum.In_proc: setting.ActualValue = product.In_proc; break;
            }
        }

        /// <summary>
        /// As on the basic screen: the device's milliseconds in the targets' seconds, with the i²t
        /// state the mismatch pop-up then lists, 200 giving "0.20, i²t ON". An unparsable value
        /// is kept as read.
        /// </summary>
        private static string InSecondsWithI2t(string milliseconds, bool i2t)
        {
            // Parses with NumberStyles.Any in invariant culture, so a decimal point is expected;
            // null, empty or non-numeric text comes back unchanged.
            if (!double.TryParse(milliseconds, NumberStyles.Any, CultureInfo.InvariantCulture, out var value)) return milliseconds;
            // Trace: '1500' with i2t false gives 1500 ms, then 1.5 s, formatted '1.50', then
            // '1.50, i²t OFF'.
            return string.Format(CultureInfo.InvariantCulture, "{0:0.00}", TimeSpan.FromMilliseconds(value).TotalSeconds) + I2tSeparator + (i2t ? "ON" : "OFF");
        }

        /// <summary>
        /// Updates the rows in place after a background read and selects the last row whose value
        /// changed, so the view follows the setting being turned on the device.
        /// </summary>
        private void RefreshActualValues()
        {
            // Nothing to update until Initialize has built the rows.
            if (DeviceSettingsList == null) return;
            DeviceSettingEnergy changedSetting = null;
            foreach (var setting in DeviceSettingsList)
            {
                var previous = setting.ActualValue;
                SetActualValue(setting);
                // String comparison; when several rows change in one read, the last in list order
                // is selected.
                if (previous != setting.ActualValue)
                    changedSetting = setting;
            }

            if (changedSetting != null)
            {
                // Clearing before reselecting gives two notifications, so the view moves to the
                // row even when the same row changed again.
                SelectedDevice = null;
                SelectedDevice = changedSetting;
            }
        }

        /// <summary>
        /// As on the basic screen: with every setting matching its target (Ir_A aside) the
        /// settings are saved and the next page opens after the confirmation; otherwise the
        /// mismatch popup lets the user choose.
        /// </summary>
        private void DoElectronicVerification()
        {
            // Deferred query: Any below and later readers of SettingsIncorrectlyConfigured each
            // re-evaluate it against the rows at that moment.
            SettingsIncorrectlyConfigured = DeviceSettingsList.Where(d => d.IsMatch == false && d.Setting != DeviceSettingEnum.Ir_A);
            // On both outcomes the connected product's i²t and ZSI states are copied into the
            // selected device before the compliance decision.
            ConstantsProperties.DeviceSelected.I2tGround = ConstantsProperties.GetProduct().I2tGround;
            ConstantsProperties.DeviceSelected.I2tShort = ConstantsProperties.GetProduct().I2tShort;
            ConstantsProperties.DeviceSelected.ZsiG = ConstantsProperties.GetProduct().ZsiG;
            ConstantsProperties.DeviceSelected.ZsiStd = ConstantsProperties.GetProduct().ZsiStd;
            // Compliant order: stop polling, show the confirmation pop-up, clear any product
            // holding the same serial, save, then wait three seconds.
            if (!SettingsIncorrectlyConfigured.Any())
            {
                ConstantsProperties.DeviceSelected.ProtectionSettingsStatus = "Compliant";
                OnExit();
                // One-shot local timer: its tick stops it first, so the pop-up is hidden and the
                // next page opened only once.
                var dispatcherTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 3) };
                dispatcherTimer.Tick += (sender, e) =>
                {
                    dispatcherTimer.Stop();
                    _mainWindowViewModel.ChangePopUpVisibility();
                    GoToTheNextPage();
                };
                _mainWindowViewModel.ChangePopUp(new ElectronicVerificationViewModel(), true, true);
                _mainWindowViewModel.ChangePopUpVisibility();
                // Runs before the save, so the match uses the serial the selected device held
                // before SaveCommissionedDeviceSettings overwrites it with the product's serial.
                DeletePreviousCommissioningDeviceSettings();
                SaveCommissionedDeviceSettings();
                dispatcherTimer.Start();
            }
            else
            {
                // Mismatch path: the refresh timer keeps running, and the pop-up receives
                // navigation, save and delete as delegates instead of this method calling them.
                ConstantsProperties.DeviceSelected.ProtectionSettingsStatus = "ReviseOnSite";
                ((MismatchWarningViewModel)_mainWindowViewModel.ChangePopUp(
                    new MismatchWarningViewModel(GoToTheNextPage, SaveCommissionedDeviceSettings, DeletePreviousCommissioningDeviceSettings, true), true,
                    true)).SetIncorrectlyConfiguredSettingsForEnergy();
                // ChangePopUpVisibility is called only while the pop-up is hidden, so an already
                // shown pop-up is left as it is.
                if (!_mainWindowViewModel.PopUpVisibility) _mainWindowViewModel.ChangePopUpVisibility();
            }
        }

        /// <summary>
        /// Smart MCCBs go to the integrity test page, energy ACBs to the standard test page.
        /// </summary>
        public void GoToTheNextPage()
        {
            // Stops polling first; this check passes the device type, where ReadDevice and
            // BuildSettings pass null.
            OnExit();
            if (ProductService.IsProductMCCBSmart(ConstantsProperties.GetProduct().DeviceType))
            {
                NavigateEvent(nameof(CommissioningTestIntegrityViewModel));
            }
            else
            {
                NavigateEvent(nameof(CommissioningTestViewModel));
            }
        }

        /// <summary>
        /// Saves the read actual values, not the targets, so Tsd and Tg are stored in the '0.20,
        /// i²t ON' form.
        /// </summary>
        private void SaveCommissionedDeviceSettings()
        {
            var saved = new DictionaryOfSettingsWithValuesItem();
            foreach (var setting in DeviceSettingsList)
            {
                var value = setting.ActualValue;
                switch (setting.Setting)
                {
                    case DeviceSettingEnum.Ir_A: saved.Ir_A = value; break;
                    case DeviceSettingEnum.Ir1: saved.Ir1 = value; break;
                    case DeviceSettingEnum.Tr: saved.Tr = value; break;
                    case DeviceSettingEnum.Isd: saved.Isd = value; break;
                    case DeviceSettingEnum.Tsd: saved.Tsd = value; break;
                    case DeviceSettingEnum.Ii: saved.Ii = value; break;
                    case DeviceSettingEnum.Ig: saved.Ig = value; break;
                    case DeviceSettingEnum.Tg: saved.Tg = value; break;
                    case DeviceSettingEnum.In_proc: saved.In_proc = value; break;
                }
            }

            var product = ConstantsProperties.GetProduct();
            ConstantsProperties.DeviceSelected.CommissionedDeviceSettings = saved;
            // Serial, BOM id and In all come from the connected product, In from its rating plug.
            ConstantsProperties.DeviceSelected.SerialNumber = product.SerialNumber;
            saved.In = product.RatingPlugIN;
            ConstantsProperties.DeviceSelected.BomId = product.ProductCodeId;
            // Every call marks the device commissioned, whichever path invokes the save.
            ConstantsProperties.DeviceSelected.CommissionedStatus.Status = CommissioningStatusEnum.Yes;
            var userName = ConstantsProperties.CurrentUserProfile != null
                ? ConstantsProperties.CurrentUserProfile.FirstName + " " + ConstantsProperties.CurrentUserProfile.LastName
                : "";
            // Stamp written to the device: local time as dd/MM/yyyy HH:mm, then ' - ', then first
            // and last name; with no profile the text ends in ' - '.
            _deviceHandler.SetLastCommissiong(DateTime.Now.ToString("dd/MM/yyyy HH:mm") + " - " + userName);
            _deviceHandler.SetDeviceName(ConstantsProperties.DeviceSelected.ProductName);
        }

        /// <summary>
        /// Clears the commissioning data of any project product holding the selected device's
        /// serial, so that no two products share it.
        /// </summary>
        private void DeletePreviousCommissioningDeviceSettings()
        {
            // Only the first product with this serial is cleared; a null selected serial matches
            // products whose serial is null.
            var productToDelete = ConstantsProperties.SelectedBrarorenCadProject.ProductInformations.FirstOrDefault(x =>
                x.SerialNumber == ConstantsProperties.DeviceSelected.SerialNumber);
            if (productToDelete != null)
            {
                // Clears the serial, resets the commissioned status, sets both test statuses to
                // 'NotDone' and drops the saved settings and test results.
                productToDelete.SerialNumber = null;
                productToDelete.CommissionedStatus.ResetStatus();
                productToDelete.TripCurveTestStatus = "NotDone";
                productToDelete.TripCommandStatus = "NotDone";
                productToDelete.CommissionedDeviceSettings = null;
                productToDelete.TestResults = null;
            }
        }
    }
}
