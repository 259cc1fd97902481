/*
 * Popup that shows either the device's display password or a localized result message after a
 * password or code operation. The caller first sets the save status if needed, then calls
 * SetButtonOption. That method fills TitleText and Password from WPF application resources or, for
 * the display password, from the product record read from the device. GoBackCommand closes the
 * popup through the main window view model, and all dependencies come from the static service
 * provider in the constructor.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Windows;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels
{
    public class DisplayPasswordPopUp : BaseViewModel
    {
        #region Variables
        private readonly IDeviceHandler _deviceHandler;
        private ICommand _goBackCommand;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Outcome of a save, set by SetSaveStatus; it defaults to false, so without an earlier
        /// call the level password options show the failure text.
        /// </summary>
        private bool _saveStatus;
        /// <summary>
        /// Bound text that holds either the real display password or a message; despite the name it
        /// is not always a password.
        /// </summary>
        private string _password;
        private string _titleText;
        #endregion

        #region Propreties
        public ICommand GoBackCommand
        {
            get
            {
                return _goBackCommand;
            }
            set
            {
                _goBackCommand = value;
                OnPropertyChanged("GoBackCommand");
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        public string TitleText
        {
            get { return _titleText; }
            set
            {
                _titleText = value;
                OnPropertyChanged(nameof(TitleText));
            }
        }
        #endregion

        #region UI MVVM
        public override string Name => "DisplayPasswordPopUp";

        public override string Title => "DisplayPasswordPopUp";
        #endregion

        #region Communication With Device
        public DisplayPasswordPopUp()
        {
            _serviceProvider = DependencyInjection.ServiceProvider;

            _mainWindowViewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
            // Command bound to the back button; the lambda ignores its parameter.
            GoBackCommand = new RelayCommand(x => GoBackClick());

            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();
        }
        #endregion

        #region PopUp Commands
        /// <summary>
        /// Closes through the main window's popup visibility call with a null argument; Password
        /// and TitleText keep their values.
        /// </summary>
        private void GoBackClick()
        {
            _mainWindowViewModel.ChangePopUpVisibility(null);
        }
        #endregion

        #region ViewModel Methods
        public override void Awake()
        {
        }

        public override void Initialize()
        {
        }

        /// <summary>
        /// Must be called before SetButtonOption to affect it; only the communication and system
        /// level cases read it.
        /// </summary>
        public void SetSaveStatus(bool status)
        {
            _saveStatus = status;
        }
        #region STR_ReadDisplayPassword    STR_SavePasswordNOK STR_SavePasswordOK

        /// <summary>
        /// Each listed option sets both TitleText and Password; options not listed leave both as
        /// the previous call left them. FindResource throws when a key is missing from the
        /// application resources, so every key used here has to exist. Example:
        /// SetSaveStatus(true), then CommLevel2Password, gives the CommLevel2Password title with
        /// the SavePasswordOK text; with false it gives SavePasswordNOK.
        /// </summary>
        public void SetButtonOption(ResetPasswordOption buttonOption)
        {
            switch (buttonOption)
            {
                case ResetPasswordOption.DisplayPassword:
                    // The device read has to come first, since GetProduct returns the shared
                    // product record that this read fills.
                    _deviceHandler.ReadDisplayPassword();
                    ProductDto productDto = ConstantsProperties.GetProduct();
                    TitleText = Application.Current.FindResource("DisplayPassword").ToString();
                    Password = productDto.DisplayPassword;
                    break;
                // The password and code variants share the same text, as do the results of the
                // simple password resets. Only success or error is shown.
                case ResetPasswordOption.SuccesfullyPassword:
                case ResetPasswordOption.SuccesfullyCode:
                case ResetPasswordOption.TripUnitPassword:
                case ResetPasswordOption.PanelDisplayPassword:
                case ResetPasswordOption.TCPHttpsWebserverPassword:
                    TitleText = Application.Current.FindResource("ErrorInformationLoginTitle").ToString();
                    Password = Application.Current.FindResource("PasswordResetSuccessfully").ToString();
                    break;
                case ResetPasswordOption.ErrorCode:
                case ResetPasswordOption.ErrorPassword:
                case ResetPasswordOption.Error:
                case ResetPasswordOption.FactoryDefaultError:
                case ResetPasswordOption.FactoryDefaultPanelDisplayPasswordError:
                case ResetPasswordOption.FactoryDefaultWebserverPasswordError:
                    TitleText = Application.Current.FindResource("ErrorInformationLoginTitle").ToString();
                    Password = Application.Current.FindResource("PasswordResetWithError").ToString();
                    break;
                // Both names of each level map to the same title; only _saveStatus chooses between
                // the OK and NOK texts.
                case ResetPasswordOption.CommLevel1Password:
                case ResetPasswordOption.CommunicationLevel1Password:
                    if (_saveStatus)
                    {
                        TitleText = Application.Current.FindResource("CommLevel1Password").ToString();
                        Password = Application.Current.FindResource("SavePasswordOK").ToString();
                    }
                    else
                    {
                        TitleText = Application.Current.FindResource("CommLevel1Password").ToString();
                        Password = Application.Current.FindResource("SavePasswordNOK").ToString();
                    }
                    break;
                case ResetPasswordOption.CommLevel2Password:
                case ResetPasswordOption.CommunicationLevel2Password:
                    if (_saveStatus)
                    {
                        TitleText = Application.Current.FindResource("CommLevel2Password").ToString();
                        Password = Application.Current.FindResource("SavePasswordOK").ToString();
                    }
                    else
                    {
                        TitleText = Application.Current.FindResource("CommLevel2Password").ToString();
                        Password = Application.Current.FindResource("SavePasswordNOK").ToString();
                    }
                    break;
                case ResetPasswordOption.SystemLevel1Code:
                case ResetPasswordOption.PasswordSystemLevel1:
                    if (_saveStatus)
                    {
                        TitleText = Application.Current.FindResource("PasswordSystemLevel1").ToString();
                        Password = Application.Current.FindResource("SavePasswordOK").ToString();
                    }
                    else
                    {
                        TitleText = Application.Current.FindResource("PasswordSystemLevel1").ToString();
                        Password = Application.Current.FindResource("SavePasswordNOK").ToString();
                    }
                    break;
                case ResetPasswordOption.SystemLevel2Code:
                case ResetPasswordOption.PasswordSystemLevel2:
                    if (_saveStatus)
                    {
                        TitleText = Application.Current.FindResource("PasswordSystemLevel2").ToString();
                        Password = Application.Current.FindResource("SavePasswordOK").ToString();
                    }
                    else
                    {
                        TitleText = Application.Current.FindResource("PasswordSystemLevel2").ToString();
                        Password = Application.Current.FindResource("SavePasswordNOK").ToString();
                    }
                    break;
            }
        }
        #endregion
        public override void OnExit()
        {

        }
        #endregion
    }
}
