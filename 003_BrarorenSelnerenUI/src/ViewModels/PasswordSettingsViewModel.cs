/*
 * Settings page whose commands each open a password pop-up through
 * MainWindowViewModel.ChangePopUp, configure it with a ResetPasswordOption, and then make the
 * pop-up visible. All four change commands share ChangePasswordPopUpViewModel and differ only in
 * the option passed to SetOption. The reset commands use SimpleResetPasswordPopUp, except that the
 * panel-display reset on an MCCB Smart product opens GenerateMasterPasswordPopUpViewModel instead.
 * Initialize sets two visibility flags from the current product's device type and dismisses any
 * pop-up the main window still reports as visible.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    #region Usings
    #endregion
    /// <summary>
    /// Defines the <see cref="PasswordSettingsViewModel" />.
    /// </summary>
    public class PasswordSettingsViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// Defines the _mainWindowViewModel.
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// Defines the _serviceProvider.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Defines the _isNotMccbDeviceVisible.
        /// </summary>
        private bool _isNotMccbDeviceVisible;

        /// <summary>
        /// Defines the _isNotOcrDeviceVisible.
        /// </summary>
        private bool _isNotOcrDeviceVisible;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the ResetTripUnitPasswordCommand.
        /// </summary>
        public ICommand ResetTripUnitPasswordCommand { get; set; }

        /// <summary>
        /// Gets or sets the ResetPanelDisplayPasswordCommand.
        /// </summary>
        public ICommand ResetPanelDisplayPasswordCommand { get; set; }

        /// <summary>
        /// Gets or sets the ChangeComLevel1PasswordCommand.
        /// </summary>
        public ICommand ChangeComLevel1PasswordCommand { get; set; }

        /// <summary>
        /// Gets or sets the ChangeComLevel2PasswordCommand.
        /// </summary>
        public ICommand ChangeComLevel2PasswordCommand { get; set; }

        /// <summary>
        /// Opens the change-password pop-up for system level 1; the view binds to it under this
        /// exact name.
        /// </summary>
        public ICommand ChangeChangePasswordSystemLevel1Command { get; set; }

        /// <summary>
        /// Same as the level 1 command, but for system level 2.
        /// </summary>
        public ICommand ChangeChangePasswordSystemLevel2Command { get; set; }

        /// <summary>
        /// Opens the simple reset pop-up with the TCP/HTTPS webserver option.
        /// </summary>
        public ICommand ResetTcpPasswordCommand { get; set; }

        /// <summary>
        /// Gets or sets the IsNotMccbDeviceVisible.
        /// </summary>
        public bool IsNotMccbDeviceVisible
        {
            // Set by Initialize: false for MCCB Electronics or MCCB Smart products, true for every
            // other product.
            get => _isNotMccbDeviceVisible;
            set
            {
                // Notifies bindings so the view can re-evaluate this flag's visibility.
                _isNotMccbDeviceVisible = value;
                OnPropertyChanged(nameof(IsNotMccbDeviceVisible));
            }
        }

        /// <summary>
        /// Gets or sets the IsNotOcrDeviceVisible.
        /// </summary>
        public bool IsNotOcrDeviceVisible
        {
            // Set by Initialize to true only for MCCB Electronics or MCCB Smart, so after
            // Initialize it is always the opposite of IsNotMccbDeviceVisible.
            get => _isNotOcrDeviceVisible;
            set
            {
                // Raises change notification after storing the value, like the other flag.
                _isNotOcrDeviceVisible = value;
                OnPropertyChanged(nameof(IsNotOcrDeviceVisible));
            }
        }

        /// <summary>
        /// Gets the Name.
        /// </summary>
        public override string Name => "PasswordSettingsViewModel";

        /// <summary>
        /// Gets the Title.
        /// </summary>
        public override string Title => "PasswordSettingsViewModel";
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PasswordSettingsViewModel"/> class.
        /// </summary>
        public PasswordSettingsViewModel()
        {
            // Each RelayCommand gets a method group taking object; every handler ignores that
            // parameter.
            ResetTripUnitPasswordCommand = new RelayCommand(ResetTripUnitPassword);
            ResetPanelDisplayPasswordCommand = new RelayCommand(ResetPanelDisplayPassword);
            ChangeComLevel1PasswordCommand = new RelayCommand(ChangeComLevel1Password);
            ChangeComLevel2PasswordCommand = new RelayCommand(ChangeComLevel2Password);
            ChangeChangePasswordSystemLevel1Command = new RelayCommand(ChangePasswordSystemLevel1);
            ChangeChangePasswordSystemLevel2Command = new RelayCommand(ChangePasswordSystemLevel2);
            ResetTcpPasswordCommand = new RelayCommand(ResetTcpPassword);
            // Resolved after the commands are created; the handlers read _mainWindowViewModel only
            // when they execute.
            _serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
        }
        #endregion

        #region Methods

        private void ResetTcpPassword(object obj)
        {
            // The option is set before the pop-up is made visible, so it is already configured
            // when shown.
            var popUp = (SimpleResetPasswordPopUp)_mainWindowViewModel.ChangePopUp(new SimpleResetPasswordPopUp(), true, true);
            popUp.SetButtonOption(ResetPasswordOption.TCPHttpsWebserverPassword);
            _mainWindowViewModel.ChangePopUpVisibility(true);
        }

        private void ChangeComLevel2Password(object obj)
        {
            // A fresh view model is built on every click. SetOption gives level 2 index 1 and a
            // level 2 title, and it clears Password and PasswordConfirm, which leaves Save
            // disabled.
            var popup = (ChangePasswordPopUpViewModel)_mainWindowViewModel.ChangePopUp(new ChangePasswordPopUpViewModel(), true, true);
            popup.SetOption(ResetPasswordOption.CommunicationLevel2Password);
            _mainWindowViewModel.ChangePopUpVisibility(true);
        }

        private void ChangeComLevel1Password(object obj)
        {
            // Level 1 maps to index 0 in SetOption, so the save writes slot 0 through
            // SavePasswordForTcp.
            var popup = (ChangePasswordPopUpViewModel)_mainWindowViewModel.ChangePopUp(new ChangePasswordPopUpViewModel(), true, true);
            popup.SetOption(ResetPasswordOption.CommunicationLevel1Password);
            _mainWindowViewModel.ChangePopUpVisibility(true);
        }

        private void ChangePasswordSystemLevel2(object obj)
        {
            // PasswordSystemLevel2 takes SetOption's final else branch, which uses index 1 and the
            // system level 2 title.
            var popup = (ChangePasswordPopUpViewModel)_mainWindowViewModel.ChangePopUp(new ChangePasswordPopUpViewModel(), true, true);
            popup.SetOption(ResetPasswordOption.PasswordSystemLevel2);
            _mainWindowViewModel.ChangePopUpVisibility(true);
        }

        private void ChangePasswordSystemLevel1(object obj)
        {
            // PasswordSystemLevel1 uses index 0, the same slot as communication level 1, but with
            // a different title.
            var popup = (ChangePasswordPopUpViewModel)_mainWindowViewModel.ChangePopUp(new ChangePasswordPopUpViewModel(), true, true);
            popup.SetOption(ResetPasswordOption.PasswordSystemLevel1);
            _mainWindowViewModel.ChangePopUpVisibility(true);
        }

        /// <summary>
        /// The ResetPanelDisplayPassword.
        /// </summary>
        private void ResetPanelDisplayPassword(object obj)
        {
            // For MCCB Smart, the master-password generator pop-up is shown without any option,
            // and the early return skips the simple reset pop-up.
            if (ProductService.IsProductMCCBSmart())
            {
                _mainWindowViewModel.ChangePopUp(new GenerateMasterPasswordPopUpViewModel(), true, true);
                _mainWindowViewModel.ChangePopUpVisibility(true);
                return;
            }
            // Every other product resets the panel display password through the simple pop-up.
            var popUp = (SimpleResetPasswordPopUp)_mainWindowViewModel.ChangePopUp(new SimpleResetPasswordPopUp(), true, true);
            popUp.SetButtonOption(ResetPasswordOption.PanelDisplayPassword);
            _mainWindowViewModel.ChangePopUpVisibility(true);
        }

        /// <summary>
        /// The ResetTripUnitPassword.
        /// </summary>
        private void ResetTripUnitPassword(object obj)
        {
            // Same open, configure and show sequence, with the trip-unit option.
            var popUp = (SimpleResetPasswordPopUp)_mainWindowViewModel.ChangePopUp(new SimpleResetPasswordPopUp(), true, true);
            popUp.SetButtonOption(ResetPasswordOption.TripUnitPassword);
            _mainWindowViewModel.ChangePopUpVisibility(true);
        }

        /// <summary>
        /// The Awake.
        /// </summary>
        public override void Awake()
        {
        }

        /// <summary>
        /// The Initialize.
        /// </summary>
        public override void Initialize()
        {
            // The product is read each time Initialize runs, so the flags follow whichever product
            // is current at that moment.
            ProductDto productDto = ConstantsProperties.GetProduct();
            // For example, an MCCB Smart device gives IsNotMccbDeviceVisible false and
            // IsNotOcrDeviceVisible true; any other device type gives the reverse.
            if (ProductService.IsProductMCCBElectronics(productDto.DeviceType) || ProductService.IsProductMCCBSmart(productDto.DeviceType))
            {
                // Hides the content that is bound to non-MCCB products.
                IsNotMccbDeviceVisible = false;
                IsNotOcrDeviceVisible =  true;
            }
            else
            {
                // Every non-MCCB type takes this branch.
                IsNotMccbDeviceVisible = true;
                IsNotOcrDeviceVisible = false;
            }

            // Only when the main window reports a visible pop-up is ChangePopUpVisibility(null)
            // called; otherwise nothing is changed.
            if (_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility(null);
            }
        }
        /// <summary>
        /// The OnExit.
        /// </summary>
        public override void OnExit()
        {
        }
        #endregion
    }
    #region Usings
    #endregion
}
