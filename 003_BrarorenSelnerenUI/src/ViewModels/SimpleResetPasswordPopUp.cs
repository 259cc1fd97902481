/*
 * Confirms a factory reset of one of three passwords. SetButtonOption picks the password and loads
 * the matching title and body text from application resources. ConfirmClick shows a synchronising
 * popup, runs the matching reset on the device handler, and uses a five-second DispatcherTimer to
 * replace that popup with a DisplayPasswordPopUp set to a success or error option. GoBackClick
 * closes the popup through MainWindowViewModel. SetButtonOption must run before confirming,
 * because an option outside the three handled cases makes ConfirmClick do nothing.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs.Enums;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SimpleResetPasswordPopUp : BaseViewModel
    {
        private readonly IDeviceHandler _deviceHandler;
        private ICommand _goBackCommand;
        private ICommand _confirmCommand;
        private string _titleText;
        private string _contentText;

        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Set only by SetButtonOption; ConfirmClick reads it to choose which password to reset.
        /// </summary>
        private ResetPasswordOption _buttonOption;

        public ICommand ConfirmCommand
        {
            get => _confirmCommand;
            set
            {
                _confirmCommand = value;
                OnPropertyChanged(nameof(ConfirmCommand));
            }
        }

        public ICommand GoBackCommand
        {
            get => _goBackCommand;
            set
            {
                _goBackCommand = value;
                OnPropertyChanged(nameof(GoBackCommand));
            }
        }

        public string TitleText
        {
            get => _titleText;
            set
            {
                _titleText = value;
                OnPropertyChanged(nameof(TitleText));
            }
        }

        public string ContentText
        {
            get => _contentText;
            set
            {
                _contentText = value;
                OnPropertyChanged(nameof(ContentText));
            }
        }

        public override string Name => nameof(SimpleResetPasswordPopUp);
        public override string Title => nameof(SimpleResetPasswordPopUp);
        public SimpleResetPasswordPopUp()
        {
            _serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
            // Both commands ignore their parameter and just forward to the click handlers.
            ConfirmCommand = new RelayCommand(x => { ConfirmClick(); });
            GoBackCommand = new RelayCommand(x => { GoBackClick(); });
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();
        }

        /// <summary>
        /// Each click gets a fresh timer and a local result flag that the tick lambda captures.
        /// </summary>
        private void ConfirmClick()
        {
            var dispatcherTimer = new DispatcherTimer();
            var isResetSuccessful = false;

            switch (_buttonOption)
            {
                case ResetPasswordOption.TripUnitPassword:
                    // The tick stops the timer so it fires once, then opens DisplayPasswordPopUp
                    // with the trip-unit option on success or FactoryDefaultError on failure.
                    dispatcherTimer.Tick += (sender, e) =>
                    {
                        dispatcherTimer.Stop();
                        if (isResetSuccessful)
                        {
                            var displayPassword = (DisplayPasswordPopUp)_mainWindowViewModel.ChangePopUp(new DisplayPasswordPopUp(), true);
                            displayPassword.SetButtonOption(ResetPasswordOption.TripUnitPassword);
                        }
                        else
                        {
                            var displayPassword = (DisplayPasswordPopUp)_mainWindowViewModel.ChangePopUp(new DisplayPasswordPopUp(), true);
                            displayPassword.SetButtonOption(ResetPasswordOption.FactoryDefaultError);
                        }
                    };
                    dispatcherTimer.Interval = new TimeSpan(0, 0, 5);
                    ((SettingsMaintenancePerformingSynchronisationViewModel)_mainWindowViewModel.ChangePopUp(new SettingsMaintenancePerformingSynchronisationViewModel(), true)).SetTitleForResetPassword();
                    // The timer starts before the reset call, but its tick is dispatched on this
                    // thread's dispatcher, so it cannot run until ConfirmClick returns, and by
                    // then isResetSuccessful holds the result. The progress popup therefore stays
                    // up for at least five seconds, or for as long as the reset itself takes if
                    // that is longer.
                    dispatcherTimer.Start();
                    isResetSuccessful = _deviceHandler.FactoryresetDisplayPassword();
                    break;

                case ResetPasswordOption.PanelDisplayPassword:
                    // Same pattern as the trip-unit case, with failure mapped to
                    // FactoryDefaultPanelDisplayPasswordError.
                    dispatcherTimer.Tick += (sender, e) =>
                    {
                        dispatcherTimer.Stop();
                        if (isResetSuccessful)
                        {
                            var displayPassword = (DisplayPasswordPopUp)_mainWindowViewModel.ChangePopUp(new DisplayPasswordPopUp(), true);
                            displayPassword.SetButtonOption(ResetPasswordOption.PanelDisplayPassword);
                        }
                        else
                        {
                            var displayPassword = (DisplayPasswordPopUp)_mainWindowViewModel.ChangePopUp(new DisplayPasswordPopUp(), true);
                            displayPassword.SetButtonOption(ResetPasswordOption.FactoryDefaultPanelDisplayPasswordError);
                        }
                    };
                    dispatcherTimer.Interval = new TimeSpan(0, 0, 5);
                    ((SettingsMaintenancePerformingSynchronisationViewModel)_mainWindowViewModel.ChangePopUp(new SettingsMaintenancePerformingSynchronisationViewModel(), true)).SetTitleForResetPassword();
                    dispatcherTimer.Start();
                    isResetSuccessful = _deviceHandler.FactoryResetPanelDisplayPassword();
                    break;

                case ResetPasswordOption.TCPHttpsWebserverPassword:
                    // Same pattern for the webserver password, with failure mapped to
                    // FactoryDefaultWebserverPasswordError.
                    dispatcherTimer.Tick += (sender, e) =>
                    {
                        dispatcherTimer.Stop();
                        if (isResetSuccessful)
                        {
                            var displayPassword = (DisplayPasswordPopUp)_mainWindowViewModel.ChangePopUp(new DisplayPasswordPopUp(), true);
                            displayPassword.SetButtonOption(ResetPasswordOption.TCPHttpsWebserverPassword);
                        }
                        else
                        {
                            var displayPassword = (DisplayPasswordPopUp)_mainWindowViewModel.ChangePopUp(new DisplayPasswordPopUp(), true);
                            displayPassword.SetButtonOption(ResetPasswordOption.FactoryDefaultWebserverPasswordError);
                        }
                    };
                    dispatcherTimer.Interval = new TimeSpan(0, 0, 5);
                    ((SettingsMaintenancePerformingSynchronisationViewModel)_mainWindowViewModel.ChangePopUp(new SettingsMaintenancePerformingSynchronisationViewModel(), true)).SetTitleForResetPassword();
                    dispatcherTimer.Start();
                    isResetSuccessful = _deviceHandler.FactoryResetWebserverPassword();
                    break;
            }
        }

        private void GoBackClick()
        {
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        /// <summary>
        /// Stores the option and fills the title and text from resource keys; FindResource throws
        /// if a key is missing. Any other option keeps the previous texts.
        /// </summary>
        public void SetButtonOption(ResetPasswordOption buttonOption)
        {
            _buttonOption = buttonOption;
            switch (_buttonOption)
            {
                case ResetPasswordOption.TripUnitPassword:
                    TitleText = Application.Current.FindResource("TripUnitPasswordTitle").ToString();
                    ContentText = Application.Current.FindResource("TripUnitPasswordText").ToString();
                    break;

                case ResetPasswordOption.PanelDisplayPassword:
                    TitleText = Application.Current.FindResource("PanelDisplayPasswordTitle").ToString();
                    ContentText = Application.Current.FindResource("PanelDisplayPasswordText").ToString();
                    break;

                case ResetPasswordOption.TCPHttpsWebserverPassword:
                    TitleText = Application.Current.FindResource("TCPHttpsWebserverPasswordTitle")
                        .ToString();
                    ContentText = Application.Current.FindResource("TCPHttpsWebserverPasswordText")
                        .ToString();
                    break;
            }
        }

        /// <summary>
        /// All state is set by the constructor and SetButtonOption, so these lifecycle hooks do
        /// nothing.
        /// </summary>
        public override void Awake()
        {

        }
        public override void Initialize()
        {

        }

        public override void OnExit()
        {

        }
    }
}
