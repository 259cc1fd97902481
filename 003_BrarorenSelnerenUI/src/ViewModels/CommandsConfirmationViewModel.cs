using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;
using NLog;

namespace Braroren.Selneren.UI.ViewModels
{
    #region Usings
    #endregion
    /// <summary>
    /// Defines the <see cref="CommandsConfirmationViewModel" />.
    /// </summary>
    public class CommandsConfirmationViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// Defines the _mainWindowViewModel.
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// Defines the _deviceHandler.
        /// </summary>
        private readonly IDeviceHandler _deviceHandler;

        /// <summary>
        /// Defines the _refreshSettings.
        /// </summary>
        private readonly Action _refreshSettings;
        #endregion

        #region Properties

        /// <summary>
        /// Gets the SwitchCommand.
        /// </summary>
        public ICommand SwitchCommand { get; }

        /// <summary>
        /// Gets the CancelCommand.
        /// </summary>
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Gets the CloseFromXCommand.
        /// </summary>
        public ICommand CloseFromXCommand { get; }
        /// <summary>
        /// Gets the Name.
        /// </summary>
        public override string Name => "CommandsConfirmationViewModel";

        /// <summary>
        /// Gets the Title.
        /// </summary>
        public override string Title => "CommandsConfirmationViewModel";
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandsConfirmationViewModel"/> class.
        /// </summary>
        /// <param name="refreshSettings">The refreshSettings<see cref="Action"/>.</param>
        public CommandsConfirmationViewModel(Action refreshSettings)
        {
            // Runs when the switch delay ends, so the caller can reload settings after the bank
            // change.
            _refreshSettings = refreshSettings;
            CancelCommand = new RelayCommand(x => { CancelButtonClick(); });
            CloseFromXCommand = new RelayCommand(x => { CancelButtonClick(); });
            SwitchCommand = new RelayCommand(x => { SwitchClick(); });
            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();
        }
        #endregion

        #region Methods

        /// <summary>
        /// The Initialize.
        /// </summary>
        public override void Initialize()
        {
        }

        /// <summary>
        /// The CancelButtonClick.
        /// </summary>
        private void CancelButtonClick()
        {
            _mainWindowViewModel.ChangePopUpVisibility(false);
        }

        /// <summary>
        /// The SwitchClick.
        /// </summary>
        private void SwitchClick()
        {
            // The bank-select write is issued right away, while the pop-up and settings refresh
            // wait 5 seconds. The tick refreshes settings, stops the timer so it fires once, and
            // closes the pop-up.
            var dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += (sender, e) =>
            {
                _refreshSettings();
                dispatcherTimer.Stop();
                _mainWindowViewModel.ChangePopUpVisibility(false);
            };
            dispatcherTimer.Interval = new TimeSpan(0, 0, 5);
            var popup = (SettingProtectionChangedViewModel)_mainWindowViewModel.ChangePopUp(new SettingProtectionChangedViewModel(), true, true);
            popup.SetWarningText((Application.Current.FindResource("SendingSettingsToBreaker")).ToString());
            dispatcherTimer.Start();
            // The bank flips: if the product reports bank "1" active, 0 is written; for any other
            // value, including null, 1 is written.
            if (ConstantsProperties.GetProduct().DualSettingsBankSelection == "1")
            {
                _deviceHandler.SetDualSettingsBankSelectionForEnergy(0);
            }
            else
            {
                _deviceHandler.SetDualSettingsBankSelectionForEnergy(1);
            }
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
        #endregion
    }
}
