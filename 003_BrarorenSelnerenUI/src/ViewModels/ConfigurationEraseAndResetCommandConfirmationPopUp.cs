/*
 * Confirmation pop-up that, once confirmed, opens the follow-up pop-up for one of four reset or
 * erase operations started from a configuration page. The caller picks the operation with
 * SetButtonOption after construction. ConfirmClick switches on that choice, replaces the current
 * pop-up through MainWindowViewModel.ChangePopUp, and hands the constructor's finish action to the
 * new pop-up. If SetButtonOption is never called, the switch sees the enum's zero value, and a
 * value that matches no case opens nothing. Going back only calls ChangePopUpVisibility with null.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;
using NLog;

namespace Braroren.Selneren.UI.ViewModels
{
    #region Usings
    #endregion
    /// <summary>
    /// Defines the <see cref="ConfigurationEraseAndResetCommandConfirmationPopUp" />.
    /// </summary>
    public class ConfigurationEraseAndResetCommandConfirmationPopUp : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Defines the _goBackToSettingCommand.
        /// </summary>
        private ICommand _goBackToSettingCommand;

        /// <summary>
        /// Defines the _confirmCommand.
        /// </summary>
        private ICommand _confirmCommand;

        /// <summary>
        /// Defines the _mainWindowViewModel.
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// Defines the _serviceProvider.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Callback forwarded to whichever follow-up pop-up ConfirmClick opens; it may be null,
        /// which Name copes with through its null-conditionals.
        /// </summary>
        private readonly Action _finishAction;

        /// <summary>
        /// Defines the _buttonOption.
        /// </summary>
        private ConfigurationResetAndEraseOption _buttonOption;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the ConfirmCommand.
        /// </summary>
        public ICommand ConfirmCommand
        {
            get => _confirmCommand;
            set
            {
                _confirmCommand = value;
                // Notifies bindings so a replaced command reaches the view.
                OnPropertyChanged(nameof(ConfirmCommand));
            }
        }

        /// <summary>
        /// Gets or sets the GoBackToSettingCommand.
        /// </summary>
        public ICommand GoBackToSettingCommand
        {
            get => _goBackToSettingCommand;
            set
            {
                _goBackToSettingCommand = value;
                OnPropertyChanged(nameof(GoBackToSettingCommand));
            }
        }

        /// <summary>
        /// Gets the Name. The finishing page's type is appended: pop-ups are cached by Name, so
        /// each configuration page gets its own pop-up that reloads that page.
        /// </summary>
        public override string Name => "ConfigurationEraseAndResetCommandConfirmationPopUp" + _finishAction?.Target?.GetType().Name;

        /// <summary>
        /// Gets the Title.
        /// </summary>
        public override string Title => "ConfigurationEraseAndResetCommandConfirmationPopUp";
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationEraseAndResetCommandConfirmationPopUp"/> class.
        /// </summary>
        public ConfigurationEraseAndResetCommandConfirmationPopUp(Action finishAction)
        {
            // The provider is kept in a field, but in this class it is read only here in the
            // constructor.
            _serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
            // The commands are created before _finishAction is assigned; this is harmless because
            // the lambdas read the field only when they execute.
            ConfirmCommand = new RelayCommand(x => { ConfirmClick(); });
            GoBackToSettingCommand = new RelayCommand(x => { GoBackToSettingClick(); });
            _finishAction = finishAction;
        }
        #endregion

        #region Methods

        /// <summary>
        /// The ConfirmClick.
        /// </summary>
        private void ConfirmClick()
        {
            // The choice is read at click time, so SetButtonOption can be called any time before
            // the user confirms.
            switch(_buttonOption)
            {
                case ConfigurationResetAndEraseOption.EraseEventsHistory:
                {
                    // Unlike the other three cases, this call passes false as the third
                    // ChangePopUp argument.
                    var popUp = (EraseEventsHistoryViewModel)_mainWindowViewModel.ChangePopUp(new EraseEventsHistoryViewModel(), true, false);
                    popUp.SetEraseFinishedActionForConfigurationPage(_finishAction);
                    // Errors and trips are hidden for every product before the product-specific
                    // adjustments below.
                    popUp.IsErrorsVisible = false;
                    popUp.IsTripsVisible = false;
                    // ACB Energy shows the custom-alarm option but unticked. MCCB Smart hides it
                    // along with diagnostics, operations, settings and product tests. Any other
                    // product keeps the pop-up's own values for those flags.
                    if(ProductService.IsProductACBEnergy())
                    {
                        popUp.CustomAlarmSelected = false;
                        popUp.IsCustomAlarmOptionVisible = true;
                    }
                    else if(ProductService.IsProductMCCBSmart())
                    {
                        popUp.IsCustomAlarmOptionVisible = false;
                        popUp.IsDiagnosticsVisible = false;
                        popUp.IsErrorsVisible = false;
                        popUp.IsOperationsVisible = false;
                        popUp.IsSettingsVisible = false;
                        popUp.IsProductTestsVisible = false;
                    }
                }
                break;
                case ConfigurationResetAndEraseOption.ResetOfCounter:
                {
                    // The device type is set on the pop-up before the finish action is attached.
                    var popUp = (ResetOfCounterViewModel)_mainWindowViewModel.ChangePopUp(new ResetOfCounterViewModel(), true, true);
                    popUp.SetDeviceType();
                    popUp.SetResetFinishedAction(_finishAction);
                }
                break;
                case ConfigurationResetAndEraseOption.FactoryReset:
                {
                    // Same pattern as the counter reset: open, cast to the concrete type, then
                    // attach the finish action.
                    var popup = (FactoryResetViewModel)_mainWindowViewModel.ChangePopUp(new FactoryResetViewModel(), true, true);
                    popup.SetResetFinishedAction(_finishAction);
                }
                break;
                case ConfigurationResetAndEraseOption.ResetOfMinMaxMeters:
                {
                    // The cast assumes ChangePopUp returns the instance type it was given; a
                    // different type would throw InvalidCastException here.
                    var popup = (ResetOfMinMaxMetersViewModel)_mainWindowViewModel.ChangePopUp(new ResetOfMinMaxMetersViewModel(), true, true);
                    popup.SetResetFinishedAction(_finishAction);
                }
                break;
            }
        }

        /// <summary>
        /// The GoBackToSettingClick.
        /// </summary>
        private void GoBackToSettingClick()
        {
            // Passes null rather than true or false; what null means is decided by
            // ChangePopUpVisibility.
            _mainWindowViewModel.ChangePopUpVisibility(null);
        }

        /// <summary>
        /// Stores the operation that ConfirmClick acts on; calling it again overwrites the previous
        /// choice.
        /// </summary>
        public void SetButtonOption(ConfigurationResetAndEraseOption buttonOption) => _buttonOption = buttonOption;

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
