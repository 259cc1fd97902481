/*
 * Backs a pop-up that turns an entered serial number into a master password. Typed text is
 * filtered as it arrives: the current serial plus the new text must stay alphanumeric or the
 * keystroke is swallowed. The function-key command re-validates the whole serial as an MCCB serial
 * number, resets the password label to the placeholder and enables the generate button only on a
 * positive result. Generating calls the hash helper only when the serial is non-empty. Initialize
 * clears the serial and restores the placeholder label.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.Interfaces.Helpers;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class GenerateMasterPasswordPopUpViewModel : BaseViewModel
    {
        /// <summary>
        /// Placeholder shown in the password label until a password is generated; it is restored on
        /// Initialize and on every validation.
        /// </summary>
        private const string InitialLabelDisplay = "XXXX";
        /// <summary>
        /// Accepts only ASCII letters and digits, and the star quantifier also lets the empty
        /// string match.
        /// </summary>
        private const string AlphaNumericRegexPattern = "^[A-Za-z0-9]*$";
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly IMasterHashGeneratorHelper _masterHashGeneratorHelper;
        private readonly ISerialNumberValidatorHelper _serialNumberValidatorHelper;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Built once per instance and reused for every keystroke check.
        /// </summary>
        private readonly Regex _alphaNumericRegex;
        private ICommand _closeFromXCommand;
        private ICommand _generateMasterPasswordCommand;
        private ICommand _validateInputFunctionKeyCommand;
        private ICommand _validateInputAlphaNumericKeyCommand;
        private bool _generateMasterPasswordButtonIsEnabled;
        private string _generatedMasterPassword;
        private string _serialNumber;

        public ICommand CloseFromXCommand
        {
            get => _closeFromXCommand;
            set
            {
                _closeFromXCommand = value;
                OnPropertyChanged(nameof(CloseFromXCommand));
            }
        }
        public ICommand GenerateMasterPasswordCommand
        {
            get => _generateMasterPasswordCommand;
            set
            {
                _generateMasterPasswordCommand = value;
                OnPropertyChanged(nameof(GenerateMasterPasswordCommand));
            }
        }
        public ICommand ValidateInputFunctionKeyCommand
        {
            get => _validateInputFunctionKeyCommand;
            set
            {
                _validateInputFunctionKeyCommand = value;
                OnPropertyChanged(nameof(ValidateInputFunctionKeyCommand));
            }
        }
        public ICommand ValidateInputAlphaNumericKeyCommand
        {
            get => _validateInputAlphaNumericKeyCommand;
            set
            {
                _validateInputAlphaNumericKeyCommand = value;
                OnPropertyChanged(nameof(ValidateInputAlphaNumericKeyCommand));
            }
        }
        public string GeneratedMasterPassword
        {
            get => _generatedMasterPassword;
            set
            {
                _generatedMasterPassword = value;
                OnPropertyChanged(nameof(GeneratedMasterPassword));
            }
        }
        public bool GenerateMasterPasswordButtonIsEnabled
        {
            get => _generateMasterPasswordButtonIsEnabled;
            set
            {
                _generateMasterPasswordButtonIsEnabled = value;
                OnPropertyChanged(nameof(GenerateMasterPasswordButtonIsEnabled));
            }
        }
        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                _serialNumber = value;
                OnPropertyChanged(nameof(SerialNumber));
            }
        }

        public override string Name => nameof(GenerateMasterPasswordPopUpViewModel);

        public override string Title => nameof(GenerateMasterPasswordPopUpViewModel);

        public GenerateMasterPasswordPopUpViewModel()
        {
            _serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
            _masterHashGeneratorHelper = _serviceProvider.GetRequiredService<IMasterHashGeneratorHelper>();
            _serialNumberValidatorHelper = _serviceProvider.GetRequiredService<ISerialNumberValidatorHelper>();
            _alphaNumericRegex = new Regex(AlphaNumericRegexPattern);

            CloseFromXCommand = new RelayCommand(x =>
            {
                ClosePopUp();
            });
            GenerateMasterPasswordCommand = new RelayCommand(x =>
            {
                GenerateMasterPassword();
            });
            ValidateInputFunctionKeyCommand = new RelayCommand(x =>
            {
                ValidateInputFunctionKey();
            });
            // The command parameter is cast to TextCompositionEventArgs, so the binding must pass
            // that event's arguments or the cast throws InvalidCastException.
            ValidateInputAlphaNumericKeyCommand = new RelayCommand(eventArgs =>
            {
                ValidateInputAlphaNumericKey((TextCompositionEventArgs)eventArgs);
            });
        }

        public override void Awake()
        {
        }
        private void GenerateMasterPassword()
        {
            // A null or empty serial leaves the label untouched, and the button's enabled state is
            // not consulted here.
            if (!string.IsNullOrEmpty(SerialNumber))
                GeneratedMasterPassword = _masterHashGeneratorHelper?.GenerateMasterHash(SerialNumber);
        }

        private void ClosePopUp()
        {
            _mainWindowViewModel?.ChangePopUpVisibility();
        }

        public override void Initialize()
        {
            SerialNumber = string.Empty;
            GeneratedMasterPassword = InitialLabelDisplay;
        }

        public override void OnExit()
        {
        }
        /// <summary>
        /// The label is reset first, so a password generated for an earlier serial disappears as
        /// soon as the input is re-validated. A missing helper or a null result counts as invalid
        /// and disables the button.
        /// </summary>
        private void ValidateInput(string input)
        {
            GeneratedMasterPassword = InitialLabelDisplay;
            var validationResult = _serialNumberValidatorHelper?.ValidateSerialNumberForMCCB(input);
            if (validationResult != null && validationResult.Result)
            {
                GenerateMasterPasswordButtonIsEnabled = true;
                return;
            }

            GenerateMasterPasswordButtonIsEnabled = false;
        }
        /// <summary>
        /// Validates whatever SerialNumber holds when the command runs, meaning the value the
        /// binding has already pushed.
        /// </summary>
        private void ValidateInputFunctionKey()
        {
            ValidateInput(SerialNumber);
        }
        /// <summary>
        /// Example: with serial "AB12" and typed text "-", the candidate "AB12-" fails the pattern.
        /// Marking the event handled keeps the "-" out of the box, while typed "3" gives "AB123",
        /// which matches and goes through.
        /// </summary>
        private void ValidateInputAlphaNumericKey(TextCompositionEventArgs eventArgs)
        {
            var stringBuilder = new StringBuilder().Append(_serialNumber).Append(eventArgs.Text);
            if (!_alphaNumericRegex.IsMatch(stringBuilder?.ToString()))
                eventArgs.Handled = true;
        }
    }
}
