/*
 * Shows the settings that differ from their targets after commissioning, and lets the user either
 * keep them or go back to the settings page. Each instance gets three callbacks from its caller:
 * go to the next page, save the commissioned settings, and delete the previous ones. Keeping the
 * settings runs the delete callback and then the save callback behind a verification pop-up. The
 * mismatch list is copied from the basic or the energy settings view model, depending on which
 * Set... method the caller invokes. Notes are shared state: every change is written through to the
 * selected project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class MismatchWarningViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved once in the constructor. Only their SettingsIncorrectlyConfigured lists are
        /// read, by the two Set... methods.
        /// </summary>
        private readonly CommissioningDeviceSettingsViewModel _commissioningDeviceSettingsBasicViewModel;
        private readonly CommissioningDeviceSettingsEnergyViewModel _commissioningDeviceSettingsEnergyViewModel;

        private string _notes;

        public string Notes
        {
            get => _notes;
            // The setter pushes the text straight into the selected project, so typed notes reach
            // the project even if the user goes back instead of keeping. With no project selected,
            // the text stays only in this view model.
            set
            {
                _notes = value;

                if (ConstantsProperties.SelectedBrarorenCadProject != null)
                    ConstantsProperties.SelectedBrarorenCadProject.Notes = _notes;

                OnPropertyChanged("Notes");
            }
        }

        private IEnumerable<MissmatchedSetting> _settingsIncorrectlyConfigured;
        public IEnumerable<MissmatchedSetting> SettingsIncorrectlyConfigured
        {
            get => _settingsIncorrectlyConfigured;
            set
            {
                // The Set... methods assign a deferred LINQ query. Each time the view enumerates
                // it, the list is rebuilt from the source view model's current contents.
                _settingsIncorrectlyConfigured = value;
                OnPropertyChanged("SettingsIncorrectlyConfigured");
            }
        }

        private ICommand _goBackToSettingCommand;
        public ICommand GoBackToSettingCommand
        {
            get
            {
                return _goBackToSettingCommand;
            }
            set
            {
                _goBackToSettingCommand = value;
                OnPropertyChanged("GoBackToSettingCommand");
            }
        }

        private ICommand _keepThisCommand;
        public ICommand KeepThisCommand
        {
            get
            {
                return _keepThisCommand;
            }
            set
            {
                _keepThisCommand = value;
                OnPropertyChanged("KeepThisCommand");
            }
        }

        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly Action _goToNextPage;
        private readonly Action _saveCommissionedDeviceSettings;
        private readonly Action _deletePreviousCommissioningdDeviceSettings;
        /// <summary>
        /// When false, keeping the settings still runs the delete and save callbacks, but it leaves
        /// the verification pop-up shown and never calls the next-page action.
        /// </summary>
        private readonly bool _shouldClosePopup;

        /// <summary>
        /// The settings page owning the next-page action is appended, so the basic and energy pages
        /// each get their own cached pop-up that saves their own settings.
        /// </summary>
        public override string Name { get => "MismatchWarningViewModel" + _goToNextPage?.Target?.GetType().Name; }
        public override string Title { get => "MismatchWarningViewModel"; }

        #region Constructor
        /// <summary>
        /// The commands are created before the services are resolved. GetRequiredService throws if
        /// any of the three view models is not registered, so construction fails instead of leaving
        /// a field null.
        /// </summary>
        public MismatchWarningViewModel(Action goToNextPage, Action saveCommissionedDeviceSettings, Action deletePreviousCommissioningDeviceSettings, bool shouldClosePopup = true)
        {
            _shouldClosePopup = shouldClosePopup;

            KeepThisCommand = new RelayCommand(x => KeepThisClick());
            GoBackToSettingCommand = new RelayCommand(x => GoBackToSettingClick());

            var di = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = di.GetRequiredService<MainWindowViewModel>();
            _commissioningDeviceSettingsBasicViewModel = di.GetRequiredService<CommissioningDeviceSettingsViewModel>();
            _commissioningDeviceSettingsEnergyViewModel = di.GetRequiredService<CommissioningDeviceSettingsEnergyViewModel>();

            _goToNextPage = goToNextPage;
            _saveCommissionedDeviceSettings = saveCommissionedDeviceSettings;
            _deletePreviousCommissioningdDeviceSettings = deletePreviousCommissioningDeviceSettings;
        } 
        #endregion

        #region Initialize
        /// <summary>
        /// This requires SelectedBrarorenCadProject to be set, since it is read without a null
        /// check.
        /// </summary>
        public override void Initialize()
        {
            Notes = ConstantsProperties.SelectedBrarorenCadProject.Notes;
        }

        public void SetIncorrectlyConfiguredSettingsForEnergy()
        {
            // Five settings are dropped from the energy warning even when they differ: TsdDelay,
            // Voltage, ImpEnable, Ena and RippleFilter.
            var mismatchedSetting = _commissioningDeviceSettingsEnergyViewModel
                .SettingsIncorrectlyConfigured
                .Where(s => s.Setting != DeviceSettingEnum.TsdDelay &&
                            s.Setting != DeviceSettingEnum.Voltage &&
                            s.Setting != DeviceSettingEnum.ImpEnable &&
                            s.Setting != DeviceSettingEnum.Ena &&
                            s.Setting != DeviceSettingEnum.RippleFilter)
                .Select(s => new MissmatchedSetting
                { 
                    ActualValue = s.Setting == DeviceSettingEnum.Ltd || s.Setting == DeviceSettingEnum.SdBand ? s.ActualValue + ", " + s.SelectedI2TValue : s.ActualValue,
                    TargetValue = s.Setting == DeviceSettingEnum.Ltd || s.Setting == DeviceSettingEnum.SdBand ? s.TargetValue + s.I2TValue : s.TargetValue,
                    Setting = s.Setting,
                    SettingType = s.SettingType
                });

            SettingsIncorrectlyConfigured = mismatchedSetting;
        }

        public void SetIncorrectlyConfiguredSettingsForBasic()
        {
            // Basic settings are copied field for field, with no filtering.
            var mismatchedSetting = _commissioningDeviceSettingsBasicViewModel
                .SettingsIncorrectlyConfigured
                .Select(s => new MissmatchedSetting
                {
                    ActualValue = s.ActualValue,
                    TargetValue = s.TargetValue,
                    Setting = s.Setting,
                    SettingType = s.SettingType
                });

            SettingsIncorrectlyConfigured = mismatchedSetting;
        }
        #endregion

        #region Actions
        private void KeepThisClick()
        {
            if (ConstantsProperties.SelectedBrarorenCadProject != null)
                ConstantsProperties.SelectedBrarorenCadProject.Notes = _notes;

            if (_shouldClosePopup)
            {
                // A fresh timer is created for each click. Its handler stops it on the first tick,
                // so it fires once, about three seconds after Start.
                var dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += (sender, e) =>
                {
                    dispatcherTimer.Stop();

                    _mainWindowViewModel.ChangePopUpVisibility();
                    _goToNextPage.Invoke();
                };

                dispatcherTimer.Interval = new TimeSpan(0, 0, 3);

                // The verification pop-up is shown before either callback runs, and the delete
                // callback always runs before the save callback.
                _mainWindowViewModel.ChangePopUp(new ElectronicVerificationViewModel(), true, true);
                _deletePreviousCommissioningdDeviceSettings.Invoke();
                _saveCommissionedDeviceSettings.Invoke();
                  
                // The timer is started only after both callbacks return, and it cannot tick until
                // this handler gives the dispatcher back. The tick then calls
                // ChangePopUpVisibility and then the next-page action.
                dispatcherTimer.Start();
            }
            else
            {
                // Same pop-up and callbacks, without the timer: the verification pop-up stays
                // shown and nothing navigates from here.
                _mainWindowViewModel.ChangePopUp(new ElectronicVerificationViewModel(), true, true);
                _deletePreviousCommissioningdDeviceSettings.Invoke();
                _saveCommissionedDeviceSettings.Invoke();
            }
        }

        private void GoBackToSettingClick()
        {
            // Only changes the pop-up visibility; nothing is deleted or saved. Notes typed so far
            // are already in the project through the Notes setter.
            _mainWindowViewModel.ChangePopUpVisibility();
        }
        #endregion

        #region Life-cycle hooks
        public override void Awake(){}

        public override void OnExit()
        {
        }
        #endregion
    }
}
