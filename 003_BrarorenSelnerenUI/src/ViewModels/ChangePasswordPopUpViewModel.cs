using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    #region Usings
    #endregion
    /// <summary>
    /// Defines the <see cref="ChangePasswordPopUpViewModel" />.
    /// </summary>
    public class ChangePasswordPopUpViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// Defines the _password.
        /// </summary>
        private string _password;

        /// <summary>
        /// Defines the _passwordConfirm.
        /// </summary>
        private string _passwordConfirm;

        /// <summary>
        /// Defines the _textPasswordConfirm.
        /// </summary>
        private string _textPasswordConfirm;

        /// <summary>
        /// Defines the _mainWindowViewModel.
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// Defines the _is8Characters.
        /// </summary>
        private bool _is8Characters;

        /// <summary>
        /// Localized title for the password being changed; SetOption fills it in from application
        /// resources.
        /// </summary>
        private string _titleText;
        /// <summary>
        /// Defines the _isOneNumber.
        /// </summary>
        private bool _isOneNumber;

        /// <summary>
        /// Defines the _isOneUppercase.
        /// </summary>
        private bool _isOneUppercase;

        /// <summary>
        /// Defines the _isOneSpecialCharacter.
        /// </summary>
        private bool _isOneSpecialCharacter;

        /// <summary>
        /// Defines the _isOneLowercase.
        /// </summary>
        private bool _isOneLowercase;

        /// <summary>
        /// Defines the _isPasswordMatch.
        /// </summary>
        private bool _isPasswordMatch;

        /// <summary>
        /// Defines the _isSaveEnabled.
        /// </summary>
        private bool _isSaveEnabled;

        /// <summary>
        /// Defines the _index.
        /// </summary>
        private int _index;

        /// <summary>
        /// Defines the _option.
        /// </summary>
        private ResetPasswordOption _option;

        /// <summary>
        /// Defines the _deviceHandler.
        /// </summary>
        private readonly IDeviceHandler _deviceHandler;

        /// <summary>
        /// Result of the last save to the device; it is passed on to the result pop-up.
        /// </summary>
        private bool _saveStatus;
        #endregion

        #region Properties

        /// <summary>
        /// Gets the SaveCommand.
        /// </summary>
        public ICommand SaveCommand { get; }

        /// <summary>
        /// Gets the CancelCommand.
        /// </summary>
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Gets the CloseFromXCommand.
        /// </summary>
        public ICommand CloseFromXCommand { get; }

        public string TitleText
        {
            get => _titleText;
            set
            {
                _titleText = value;
                OnPropertyChanged(nameof(TitleText));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Is8CharacatersValid.
        /// </summary>
        public bool Is8CharacatersValid
        {
            get => _is8Characters;
            set
            {
                _is8Characters = value;
                OnPropertyChanged(nameof(Is8CharacatersValid));
                OnPropertyChanged(nameof(Is8CharacatersInvalid));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Is8CharacatersInvalid.
        /// </summary>
        public bool Is8CharacatersInvalid
        {
            get => !_is8Characters;
            set
            {
                _is8Characters = value;
                OnPropertyChanged(nameof(Is8CharacatersInvalid));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsOneNumberValid.
        /// </summary>
        public bool IsOneNumberValid
        {
            get => _isOneNumber;
            set
            {
                _isOneNumber = value;
                OnPropertyChanged(nameof(IsOneNumberValid));
                OnPropertyChanged(nameof(IsOneNumberInvalid));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsOneNumberInvalid.
        /// </summary>
        public bool IsOneNumberInvalid
        {
            get => !_isOneNumber;
            set
            {
                _isOneNumber = value;
                OnPropertyChanged(nameof(IsOneNumberInvalid));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsOneUppercaseValid.
        /// </summary>
        public bool IsOneUppercaseValid
        {
            get => _isOneUppercase;
            set
            {
                _isOneUppercase = value;
                OnPropertyChanged(nameof(IsOneUppercaseValid));
                OnPropertyChanged(nameof(IsOneUppercaseInvalid));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsOneUppercaseInvalid.
        /// </summary>
        public bool IsOneUppercaseInvalid
        {
            get => !_isOneUppercase;
            set
            {
                _isOneUppercase = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsOneSpecialCharacterValid.
        /// </summary>
        public bool IsOneSpecialCharacterValid
        {
            get => _isOneSpecialCharacter;
            set
            {
                _isOneSpecialCharacter = value;
                OnPropertyChanged(nameof(IsOneSpecialCharacterValid));
                OnPropertyChanged(nameof(IsOneSpecialCharacterInvalid));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsOneSpecialCharacterInvalid.
        /// </summary>
        public bool IsOneSpecialCharacterInvalid
        {
            get => !_isOneSpecialCharacter;
            set
            {
                _isOneSpecialCharacter = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsOneLowercaseValid.
        /// </summary>
        public bool IsOneLowercaseValid
        {
            get => _isOneLowercase;
            set
            {
                _isOneLowercase = value;
                OnPropertyChanged(nameof(IsOneLowercaseValid));
                OnPropertyChanged(nameof(IsOneLowercaseInvalid));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsOneLowercaseInvalid.
        /// </summary>
        public bool IsOneLowercaseInvalid
        {
            get => !_isOneLowercase;
            set
            {
                _isOneLowercase = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsSaveEnabled.
        /// </summary>
        public bool IsSaveEnabled
        {
            get => _isSaveEnabled;
            set
            {
                _isSaveEnabled = value;
                OnPropertyChanged(nameof(IsSaveEnabled));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsPasswordMatch.
        /// </summary>
        public bool IsPasswordMatch
        {
            get => _isPasswordMatch;
            set
            {
                _isPasswordMatch = value;

                OnPropertyChanged(nameof(IsPasswordMatch));
                OnPropertyChanged(nameof(IsPasswordNotMatch));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsPasswordNotMatch.
        /// </summary>
        public bool IsPasswordNotMatch
        {
            get => !_isPasswordMatch;
            set
            {
                _isPasswordMatch = !value;
                OnPropertyChanged(nameof(IsPasswordNotMatch));
            }
        }

        /// <summary>
        /// Gets or sets the Password.
        /// </summary>
        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                CheckPassword();
                OnPropertyChanged(nameof(Password));
            }
        }

        /// <summary>
        /// Gets or sets the PasswordConfirm.
        /// </summary>
        public string PasswordConfirm
        {
            get => _passwordConfirm;
            set
            {
                _passwordConfirm = value;
                CheckPasswordConfirm();
                OnPropertyChanged(nameof(PasswordConfirm));
            }
        }

        /// <summary>
        /// Gets or sets the TextPasswordConfirm.
        /// </summary>
        public string TextPasswordConfirm
        {
            get => _textPasswordConfirm;
            set
            {
                _textPasswordConfirm = value;
                OnPropertyChanged(nameof(TextPasswordConfirm));
            }
        }

        /// <summary>
        /// Gets the Name.
        /// </summary>
        public override string Name => "ChangePasswordPopUpViewModel";

        /// <summary>
        /// Gets the Title.
        /// </summary>
        public override string Title => "ChangePasswordPopUpViewModel";
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ChangePasswordPopUpViewModel"/> class.
        /// </summary>
        public ChangePasswordPopUpViewModel()
        {
            CancelCommand = new RelayCommand(x => { CancelButtonClick(); });
            CloseFromXCommand = new RelayCommand(x => { CancelButtonClick(); });
            SaveCommand = new RelayCommand(x => { SaveButtonClick(); });
            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();
            Is8CharacatersValid = false;
            IsOneNumberValid = false;
            IsOneUppercaseValid = false;
            IsOneLowercaseValid = false;
            IsOneSpecialCharacterValid = false;
            TitleText = null;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Throws if no pop-up is current, because GetType is called on CurrentPopUp without a null
        /// check.
        /// </summary>
        public bool IsCurrentPopup() => _mainWindowViewModel.CurrentPopUp.GetType() == typeof(ChangePasswordPopUpViewModel);
        /// <summary>
        /// Maps the option to a title resource and a device index. Communication level 1 and system
        /// level 1 both use index 0; level 2 of each uses index 1. Any option not listed falls
        /// through to the system level 2 title and index 1.
        /// </summary>
        public void SetOption(ResetPasswordOption option)
        {
            if (option == ResetPasswordOption.CommunicationLevel1Password)
            {
                TitleText = Application.Current.FindResource("CommLevel1Password").ToString();
                _index = 0;
                _option = option;
            }
            else if (option == ResetPasswordOption.CommunicationLevel2Password)
            {
                TitleText = Application.Current.FindResource("CommLevel2Password").ToString();
                _index = 1;
                _option = option;
            }
            else if (option == ResetPasswordOption.PasswordSystemLevel1)
            {
                TitleText = Application.Current.FindResource("PasswordSystemLevel1").ToString();
                _index = 0;
                _option = option;
            }
            else
            {
                TitleText = Application.Current.FindResource("PasswordSystemLevel2").ToString();
                _index = 1;
                _option = option;
            }

            // Clearing both fields runs the validation again, so Save starts disabled and every
            // strength check starts red.
            Password = string.Empty;
            PasswordConfirm = string.Empty;
        }

        /// <summary>
        /// The Initialize.
        /// </summary>
        public override void Initialize()
        {
            Password = string.Empty;
            PasswordConfirm = string.Empty;
        }

        /// <summary>
        /// The CancelButtonClick.
        /// </summary>
        private void CancelButtonClick()
        {
            _mainWindowViewModel.ChangePopUpVisibility(false);
        }

        /// <summary>
        /// The ShowMessageAfterSave.
        /// </summary>
        private void ShowMessageAfterSave()
        {
            // The chosen index is written to the device through SavePasswordForTcp for all four
            // options.
            _saveStatus = _deviceHandler.SavePasswordForTcp(_index, Password);
            // Replaces the synchronisation pop-up shown by SaveButtonClick with a result pop-up
            // that reports success or failure.
            var popup = (DisplayPasswordPopUp)_mainWindowViewModel.ChangePopUp(new DisplayPasswordPopUp(), true, true);
            popup.SetSaveStatus(_saveStatus);
            popup.SetButtonOption(_option);
        }
        /// <summary>
        /// The SaveButtonClick.
        /// </summary>
        private void SaveButtonClick()
        {
            // The device write is delayed until the timer fires. The synchronisation pop-up shows
            // for 5 seconds, then the tick stops the timer so the save runs once, then saves and
            // shows the result. A DispatcherTimer ticks on the UI thread, so the save blocks the
            // UI while it runs.
            var dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += (sender, e) =>
            {
                dispatcherTimer.Stop();
                ShowMessageAfterSave();
            };
            dispatcherTimer.Interval = new TimeSpan(0, 0, 5);
            var popup = (SettingsMaintenancePerformingSynchronisationViewModel)_mainWindowViewModel.ChangePopUp(new SettingsMaintenancePerformingSynchronisationViewModel(), true, true);
            popup.SetTitleForResetPassword();
            dispatcherTimer.Start();
        }

        /// <summary>
        /// The Awake.
        /// </summary>
        public override void Awake()
        {
        }

        /// <summary>
        /// The OnExit.
        /// </summary>
        public override void OnExit()
        {
        }

        /// <summary>
        /// The CheckPasswordConfirm.
        /// </summary>
        public void CheckPasswordConfirm()
        {
            CheckPasswordValidity();
        }

        /// <summary>
        /// The CheckPasswordValidity.
        /// </summary>
        private void CheckPasswordValidity()
        {
            // An empty or null confirmation never counts as a match, even when the password is
            // empty too.
            if (PasswordConfirm != null && PasswordConfirm.Length > 0)
            {
                // Password is only changed through the setter, and SetOption and Initialize give
                // it a string value, so Equals is not reached on null there. Matching is ordinal
                // and case-sensitive.
                if (Password.Equals(PasswordConfirm))
                {
                    IsPasswordMatch = true;
                }
                else
                {
                    IsPasswordMatch = false;
                }
            }
            else
            {
                IsPasswordMatch = false;
            }

            // Save is enabled only when all five strength rules pass and the two entries match.
            if (Is8CharacatersValid && IsOneNumberValid && IsOneUppercaseValid && IsOneLowercaseValid && IsOneSpecialCharacterValid && IsPasswordMatch)
            {
                IsSaveEnabled = true;
            }
            else
            {
                IsSaveEnabled = false;
            }
        }

        /// <summary>
        /// The CheckPassword.
        /// </summary>
        public void CheckPassword()
        {
            // The length must be exactly 8; "Abcdef1!" passes, while a 9-character password fails.
            Is8CharacatersValid = Password.Length == 8;
            IsOneNumberValid = Regex.IsMatch(Password, ".*[0-9].*");
            // Any single uppercase letter or whitespace character satisfies this check, because \s
            // sits in the same class.
            IsOneUppercaseValid = Regex.IsMatch(Password, "[A-Z\\s]+");
            // Any single lowercase letter or whitespace character satisfies this check, for the
            // same reason.
            IsOneLowercaseValid = Regex.IsMatch(Password, "[a-z\\s]+");
            // Inside the brackets, ",-\." forms a range from ',' to '.', which also covers '-'.
            // Any one character from the set is enough.
            IsOneSpecialCharacterValid = Regex.IsMatch(Password, @"[@\[\]\^_!#\$%&'\(\)\*\+,-\./:;{}<>=\|~\?]");
            CheckPasswordValidity();
        }
        #endregion
    }
}
