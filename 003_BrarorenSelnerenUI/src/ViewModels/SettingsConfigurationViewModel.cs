/*
 * Hosts a settings page with four child configuration view models and shows the one that fits the
 * connected product's device type. Initialize picks a child only while IsDeviceConnected is true,
 * initializes and awakens it, then calls ChangePopUpVisibility(null) on the main window view model
 * if a popup is visible. Each change of the selection raises notifications for the four
 * Is…DeviceConnected flags, which tell the view which child panel is active. Before the view
 * changes, ShowExitConfirmation may open a confirmation popup, and on exit or unload every child
 * gets OnExit.
 */
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SettingsConfigurationViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved from the shared service provider when the field is initialized, so it is
        /// available in every method below for popup handling.
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel = DependencyInjection.ServiceProvider.GetRequiredService<MainWindowViewModel>();

        private bool _isDeviceConnected = false;
        private ConfigurationBaseViewModel _selectedViewModel;

        public bool IsDeviceNotConnected => !IsDeviceConnected;
        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            set
            {
                // Raises notifications only on a real change, and raises both names because
                // IsDeviceNotConnected is derived from this value.
                if (value != _isDeviceConnected)
                {
                    _isDeviceConnected = value;
                    OnPropertyChanged(nameof(IsDeviceConnected));
                    OnPropertyChanged(nameof(IsDeviceNotConnected));
                }
            }
        }

        public override string Name => nameof(SettingsConfigurationViewModel);
        public override string Title => nameof(SettingsConfigurationViewModel);

        public SettingsConfigurationViewModel()
        {
            var serviceProvider = DependencyInjection.ServiceProvider;

            // All four children are fetched once here and kept for the object's lifetime;
            // GetRequiredService throws if any of them isn't registered.
            BasicViewModel = serviceProvider.GetRequiredService<SettingsConfigurationBasicViewModel>();
            EnergyViewModel = serviceProvider.GetRequiredService<SettingsConfigurationEnergyViewModel>();
            MccbSmartViewModel = serviceProvider.GetRequiredService<SettingsConfigurationMccbSmartViewModel>();
            MccbElectronicsViewModel = serviceProvider.GetRequiredService<SettingsConfigurationMccbElectronicsViewModel>();
        }

        public SettingsConfigurationBasicViewModel BasicViewModel { get; }
        public SettingsConfigurationEnergyViewModel EnergyViewModel { get; }
        public SettingsConfigurationMccbSmartViewModel MccbSmartViewModel { get; }
        public SettingsConfigurationMccbElectronicsViewModel MccbElectronicsViewModel { get; }

        public ConfigurationBaseViewModel SelectedViewModel
        {
            get => _selectedViewModel;
            set
            {
                // There is no equality check, so every assignment raises all five notifications,
                // even when the same child is assigned again.
                _selectedViewModel = value;
                OnPropertyChanged(nameof(SelectedViewModel));
                OnPropertyChanged(nameof(IsBasicDeviceConnected));
                OnPropertyChanged(nameof(IsEnergyDeviceConnected));
                OnPropertyChanged(nameof(IsMccbSmartDeviceConnected));
                OnPropertyChanged(nameof(IsMccbElectronicsDeviceConnected));
            }
        }
        /// <summary>
        /// While nothing is selected (null), all four flags are false.
        /// </summary>
        public bool IsBasicDeviceConnected => SelectedViewModel == BasicViewModel;
        public bool IsEnergyDeviceConnected => SelectedViewModel == EnergyViewModel;
        public bool IsMccbSmartDeviceConnected => SelectedViewModel == MccbSmartViewModel;
        public bool IsMccbElectronicsDeviceConnected => SelectedViewModel == MccbElectronicsViewModel;

        public override void Awake()
        {
            // Null-conditional because SelectedViewModel is set only by Init, and only when a
            // device is connected.
            SelectedViewModel?.Awake();
        }

        private void Init()
        {
            // When no device is connected, the previous selection (possibly null) is kept and no
            // child is initialized.
            if (IsDeviceConnected)
            {
                var product = ConstantsProperties.GetProduct();

                // Exact, case-sensitive string matches. For example, "MCCB Energy AB" selects
                // MccbSmartViewModel, and any type not listed here falls to BasicViewModel.
                if (product.DeviceType == "ACB Sentinel Energy LSI" || product.DeviceType == "ACB Sentinel Energy LSIG")
                {
                    SelectedViewModel = EnergyViewModel;
                }
                else if (product.DeviceType == "MCCB Energy" || product.DeviceType == "MCCB Energy AB")
                {
                    SelectedViewModel = MccbSmartViewModel;
                }
                else if (product.DeviceType == "MCCB LSIG"
                    || product.DeviceType == "MCCB LSnI"
                    || product.DeviceType == "MCCB LSI"
                    || product.DeviceType == "MCCB LSI Neutral"
                    || product.DeviceType == "MCCB LSI Plus"
                    || product.DeviceType == "MCCB LSI Plus AB")
                {
                    SelectedViewModel = MccbElectronicsViewModel;
                }
                else
                {
                    SelectedViewModel = BasicViewModel;
                }

                // The chosen child is initialized first and awakened after that, so Awake runs on
                // prepared state.
                SelectedViewModel.Initialize();
                SelectedViewModel.Awake();
            }
        }

        public override void Initialize()
        {
            this.Init();
            if (_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility(null);
            }
        }

        public override bool ShowExitConfirmation(Action changeViewAfterConfirmation)
        {
            // Only the energy and MCCB smart children's save banners are checked here. Returning
            // false tells the caller no confirmation is needed.
            if (!EnergyViewModel.IsSaveBannerVisible && !MccbSmartViewModel.IsSaveBannerVisible)
            {
                return false;
            }

            ((ConfimOnScreenExitViewModel)_mainWindowViewModel.ChangePopUp(new ConfimOnScreenExitViewModel(), true, true)).SetChangeViewAfterConfirmationAction(changeViewAfterConfirmation);
            // The popup content is set first and only then made visible if it was hidden.
            // Returning true means the stored action will perform the view change after
            // confirmation.
            if (!_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility(null);
            }
            return true;
        }

        public void OnPageUnloaded()
        {
            // Every child gets OnExit, whichever one was selected, and this does the same as
            // OnExit below.
            BasicViewModel.OnExit();
            EnergyViewModel.OnExit();
            MccbSmartViewModel.OnExit();
            MccbElectronicsViewModel.OnExit();
        }

        public override void OnExit()
        {
            BasicViewModel.OnExit();
            EnergyViewModel.OnExit();
            MccbSmartViewModel.OnExit();
            MccbElectronicsViewModel.OnExit();
        }
    }
}
