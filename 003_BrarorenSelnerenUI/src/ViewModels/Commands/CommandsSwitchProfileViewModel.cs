/*
 * Shows the two settings profiles, A and B, of the connected device and lets the user switch
 * between them. Initialize asks the device handler to read the settings and the selected bank,
 * then takes the values from the product returned by ConstantsProperties.GetProduct and formats
 * each multiplier with its computed ampere value. Switching opens a confirmation popup carrying a
 * callback that re-reads the selected bank, or a warning popup when switching is not possible.
 * Dependencies come from the static service provider in the constructor.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels.Commands
{
    public class CommandsSwitchProfileViewModel : BaseViewModel
    {
        private readonly MainWindowViewModel _mainWindowViewModel;

        private readonly IDeviceHandler _deviceHandler;

        private bool _isProfileARunningProfile;

        private bool _isProfileBRunningProfile;

        
        public ICommand NextClickedEvent { get; set; }

        public ICommand SwitchProfileCommand { get; set; }

        /// <summary>
        /// Resolves its collaborators from the static service provider, so
        /// DependencyInjection.ServiceProvider must be built before this page is created.
        /// </summary>
        public CommandsSwitchProfileViewModel()
        {
            var serviceProvider = DependencyInjection.ServiceProvider;

            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();

            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();

            NavigateBack = new RelayCommand(OnNavigateBack, null);
            NextClickedEvent = new RelayCommand(x => OnNextClicked(), null);
            SwitchProfileCommand = new RelayCommand(x => OnSwitchProfileClicked(), null);
            
        }

        private void OnNextClicked()
        {
            _mainWindowViewModel.SettingsClick();
        }

        /// <summary>
        /// Switching is offered only when dual settings are enabled and the digital input is not
        /// GroundFaultReset; otherwise a verification popup shows the CannotChangeSettings text
        /// from the application resources.
        /// </summary>
        private void OnSwitchProfileClicked()
        {
            var product = ConstantsProperties.GetProduct();
            if ((product.DigitalInput != DigitalInputEnum.GroundFaultReset) && product.DualSettingsEnable)
            {
                // ReloadData is handed to the confirmation popup so it can refresh the profile
                // flags.
                _mainWindowViewModel.ChangePopUp(new CommandsConfirmationViewModel(ReloadData));
                _mainWindowViewModel.ChangePopUpVisibility(true);
            }
            else
            {
                var viewModel = (ForthStepCommissioningVerificationViewModel)_mainWindowViewModel.ChangePopUp(new ForthStepCommissioningVerificationViewModel());
                viewModel.SetWarningText(Application.Current.FindResource("CannotChangeSettings").ToString());
                _mainWindowViewModel.ChangePopUpVisibility(true);
            }
        }

        private void ReloadData()
        {
            var product = ConstantsProperties.GetProduct();
            // Bank selection "1" marks profile B as running; any other value, including null,
            // marks profile A, so exactly one flag is true.
            _deviceHandler.ReadDualSettingsBankSelectionForEnergy();
            IsProfileBRunningProfile = product.DualSettingsBankSelection == "1";
            IsProfileARunningProfile = !IsProfileBRunningProfile;
        }

        private void OnNavigateBack(object obj)
        {
            // The parent GeneralCommandsViewModel handles this name by selecting its first
            // commands page and waking and initializing it.
            NavigateEvent.Invoke("CommandsStartingPage");
        }

        public ICommand NavigateBack { get; set; }

        public override string Name => "CommandsSwitchProfileViewModel";

        public override string Title => "CommandsSwitchProfileViewModel";

        public bool IsProfileARunningProfile
        {
            get => _isProfileARunningProfile;
            set
            {
                _isProfileARunningProfile = value;
                OnPropertyChanged();
            }
        }

        public bool IsProfileBEnabled { get; private set; }

        public bool IsProfileBRunningProfile
        {
            get => _isProfileBRunningProfile;
            set
            {
                _isProfileBRunningProfile = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// These display strings have private setters that raise no change notification. They are
        /// set in Initialize; the B values are set only while dual settings are enabled and
        /// otherwise keep what they held before.
        /// </summary>
        public string InDisplayValue { get; private set; }

        public string IrA { get; private set; }

        public string IrACalculated { get; private set; }

        public string IsdA { get; private set; }

        public string IsdACalculated { get; private set; }

        public string IiA { get; private set; }

        public string IiACalculated { get; private set; }

        public string IrB { get; private set; }

        public string IrBCalculated { get; private set; }

        public string IsdB { get; private set; }

        public string IsdBCalculated { get; private set; }

        public string IiB { get; private set; }

        public string IiBCalculated { get; private set; }

        public override void Initialize()
        {
            var product = ConstantsProperties.GetProduct();

            _deviceHandler.ReadDeviceSettingsForSwitchingProfilesCommands();
            _deviceHandler.ReadDualSettingsBankSelectionForEnergy();

            IsProfileBRunningProfile = product.DualSettingsBankSelection == "1";
            IsProfileARunningProfile = !IsProfileBRunningProfile;
            IsProfileBEnabled = product.DualSettingsEnable;

            // The out flags are discarded, so whatever TryConvertToDecimal yields for an
            // unparsable rating or Ir_A is used as the base.
            var decimalRating = Utils.TryConvertToDecimal(product.Rating, out bool _);
            var decimalIr_A = Utils.TryConvertToDecimal(product.Ir_A, out bool _);

            InDisplayValue = $"In {decimalRating} A";
            // Each pair shows the multiplier and its product with the base: rating 400 and Ir1 0.8
            // give "0.8 x In" and "=320 A". Isd multiplies Ir_A, not the rating.
            IrA = product.Ir1 + " x In";
            IrACalculated = "=" + GetCalculatedValue(product.Ir1, decimalRating) + " A";
            IsdA = product.Isd + " x Ir";
            IsdACalculated = "=" + GetCalculatedValue(product.Isd, decimalIr_A) + " A";
            IiA = product.Ii + " x In";
            IiACalculated = "=" + GetCalculatedValue(product.Ii, decimalRating) + " A";
            if (IsProfileBEnabled)
            {
                IrB = product.IrFactorA + " x In";
                // Profile B's Isd is based on B's own computed Ir, reparsed from the rounded
                // string: rating 400 and IrFactorA 0.5 give 200, and Isd_B 2 then gives "=400 A".
                var calculated = GetCalculatedValue(product.IrFactorA, decimalRating);
                var decimalIrB = Utils.TryConvertToDecimal(calculated, out var _);
                IrBCalculated = "=" + calculated + " A";
                IsdB = product.Isd_B + " x Ir";
                IsdBCalculated = "=" + GetCalculatedValue(product.Isd_B, decimalIrB) + " A";
                IiB = product.Ii_B + " x In";
                IiBCalculated = "=" + GetCalculatedValue(product.Ii_B, decimalRating) + " A";
            }
        }

        /// <summary>
        /// Returns null for null input, which becomes "= A" in the caller's concatenation. Returns
        /// the input unchanged when it is not a number; otherwise multiplies and rounds to a whole
        /// number. The multiplier must have a value whenever the input is numeric, since .Value
        /// throws on null.
        /// </summary>
        private string GetCalculatedValue(string actualValue, decimal? multiplier)
        {
            if (actualValue == null)
            {
                return null;
            }

            var actualDecimal = Utils.TryConvertToDecimal(actualValue, out var isDecimalValue);
            var calculatedValue = isDecimalValue ? actualDecimal * multiplier.Value : (decimal?)null;
            if (calculatedValue.HasValue)
            {
                // Math.Round on a decimal rounds halves to even, so 2.5 becomes 2 and 3.5 becomes
                // 4.
                return $"{Math.Round(calculatedValue.Value)}";
            }

            return actualValue.ToString();
        }

        public override void Awake()
        {
            
        }

        public override void OnExit()
        {
            
        }

    }
}
