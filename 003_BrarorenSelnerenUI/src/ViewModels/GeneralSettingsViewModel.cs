/*
 * Coordinates a settings screen made of protection, alarms, advanced protection, configuration and
 * password pages, plus a group alarm view opened from the alarms page. Selecting a page goes
 * through its Is…Selected setter. The request is dropped while the protection page is not fully
 * charged. Otherwise the page currently flagged may hold the switch through ShowExitConfirmation,
 * which is given a callback that repeats it; if no page holds it, a charge animation popup is
 * shown and that page's two-second timer starts. On the tick the target page is initialised,
 * ProtectionViewModel.SelectedTab is set and the other flags are cleared through their setters.
 * Connection changes reported by the protection page decide whether the advanced protection and
 * password pages are visible, and re-initialise the selected pages.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// Sub-page view models and services all come from the static DependencyInjection provider, so
    /// the parameterless constructor needs that provider built before the first instance is
    /// created.
    /// </summary>
    public class GeneralSettingsViewModel : BaseViewModel
    {
        #region Fields
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Asked for the connection state in Awake, and asked to read the device type and energy
        /// feature availability whenever a connection is reported.
        /// </summary>
        private readonly IDeviceHandler _deviceHandler;
        /// <summary>
        /// Owns the popup used for the charge animation that every page switch shows before its
        /// timer fires.
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// One timer per page, each set to two seconds in the constructor, so each page keeps its
        /// own tick handler; Background priority queues the ticks behind input and rendering work
        /// on the dispatcher.
        /// </summary>
        private readonly DispatcherTimer _dispatcherTimerAnimationForAlarms = new DispatcherTimer(DispatcherPriority.Background);
        private readonly DispatcherTimer _dispatcherTimerAnimationForProtection = new DispatcherTimer(DispatcherPriority.Background);
        private readonly DispatcherTimer _dispatcherTimerAnimationForAdvancedProtection = new DispatcherTimer(DispatcherPriority.Background);
        private readonly DispatcherTimer _dispatcherTimerAnimationForPasswords = new DispatcherTimer(DispatcherPriority.Background);
        private readonly DispatcherTimer _dispatcherTimerAnimationForConfiguration = new DispatcherTimer(DispatcherPriority.Background);
        /// <summary>
        /// Selection flags. Awake writes them directly; everywhere else they change through their
        /// setters. Between a selection and its timer tick, both the new flag and the previous
        /// page's flag read true.
        /// </summary>
        private bool _isProtectionSelected;
        private bool _isAlarmsSelected;
        private bool _isConfigurationSelected;
        private bool _isAdvancedProtectionSettingsSelected;
        private bool _isPasswordSettingsSelected;
        /// <summary>
        /// Computed from the product type in ConnectionChanged; when a selected page becomes
        /// hidden, the screen falls back to protection.
        /// </summary>
        private bool _isAdvancedProtectionSettingsVisible;
        private bool _isPasswordSettingsVisible;
        /// <summary>
        /// True while the group alarm view opened from the alarms page is shown in place of the
        /// pages.
        /// </summary>
        private bool _isViewSettingVisible;
        #endregion

        #region Properties
        /// <summary>
        /// The constructor hands this page ViewGroupAlarm as its callback for opening the group
        /// alarm view.
        /// </summary>
        public SettingsAlarmsViewModel AlarmsViewModel { get; }
        /// <summary>
        /// Read afresh by the setter and tick handler each time, so a replacement assigned here
        /// receives the later Initialize and OnExit calls.
        /// </summary>
        public AdvancedProtectionSettingsViewModel AdvancedProtectionSettingsViewModel { get; set; }
        public SettingsConfigurationViewModel ConfigurationViewModel { get; }

        /// <summary>
        /// Only the true path does any work; setting false, as the other pages' ticks do, just
        /// stores the flag and raises PropertyChanged.
        /// </summary>
        public bool IsAlarmsSelected
        {
            get => _isAlarmsSelected;
            set
            {
                if (value)
                {
                    // While the protection page is not fully charged the request is dropped: the
                    // flag keeps its old value and no change notification is raised.
                    if (!ProtectionViewModel.IsPageFullyCharged)
                    {
                        return;
                    }

                    // Only the first flagged page in this chain is asked. A true result means that
                    // page holds the switch; the callback clears its flag first, so when it sets
                    // IsAlarmsSelected again no page is flagged and the chain falls through to the
                    // animation. Example: from configuration, IsConfigurationSelected=false runs
                    // ConfigurationViewModel.OnExit, then alarms is selected.
                    if (IsProtectionSelected)
                    {
                        if (ShowExitConfirmation(() =>
                        {
                            IsProtectionSelected = false;
                            IsAlarmsSelected = true;
                        }))
                        {
                            return;
                        }
                    }
                    else if (IsAdvancedProtectionSettingsSelected)
                    {
                        if (ShowExitConfirmation(() =>
                        {
                            IsAdvancedProtectionSettingsSelected = false;
                            IsAlarmsSelected = true;
                        }))
                        {
                            return;
                        }
                    }
                    else if (IsConfigurationSelected)
                    {
                        if (ShowExitConfirmation(() =>
                        {
                            IsConfigurationSelected = false;
                            IsAlarmsSelected = true;
                        }))
                        {
                            return;
                        }
                    }
                    else if (IsPasswordSettingsSelected)
                    {
                        if (ShowExitConfirmation(() =>
                        {
                            IsPasswordSettingsSelected = false;
                            IsAlarmsSelected = true;
                        }))
                        {
                            return;
                        }
                    }
                    else
                    {
                        LogManager.GetCurrentClassLogger().Info("This case should never happen (GeneralSettingsViewModel - IsAlarmsSelected)");
                    }

                    // The tick runs once per Start because it stops its own timer first. Clearing
                    // the other flags goes through their setters, which call each tab's OnExit or
                    // OnPageUnloaded.
                    // The lambda captures only this, so it equals the handler an earlier
                    // selection added; removing that first keeps one handler on the timer.
                    EventHandler tick = (sender, e) =>
                    {
                        _dispatcherTimerAnimationForAlarms.Stop();

                        AlarmsViewModel.Initialize();
                        // SelectedTab takes the page's type name as a string, the same form Awake
                        // and the other ticks use.
                        ProtectionViewModel.SelectedTab = nameof(SettingsAlarmsViewModel);
                        IsProtectionSelected = false;
                        IsAdvancedProtectionSettingsSelected = false;
                        IsConfigurationSelected = false;
                        IsPasswordSettingsSelected = false;
                    };
                    _dispatcherTimerAnimationForAlarms.Tick -= tick;
                    _dispatcherTimerAnimationForAlarms.Tick += tick;

                    // The popup is put up before the timer starts, so it stays visible for the two
                    // seconds before the tick switches pages.
                    _mainWindowViewModel.ChangePopUp(new ChargeAnimationViewModel(), true, true);
                    _mainWindowViewModel.ChangePopUpVisibility(true);
                    _dispatcherTimerAnimationForAlarms.Start();
                }

                // Reached for false, and for true once the animation has started, so the view sees
                // the new selection at once while the page content changes only on the tick.
                _isAlarmsSelected = value;
                OnPropertyChanged(nameof(IsAlarmsSelected));
            }
        }

        /// <summary>
        /// Same flow as IsAlarmsSelected, with protection, configuration, alarms and passwords
        /// checked in that order for exit confirmation; setting false calls the page's OnExit
        /// before storing.
        /// </summary>
        public bool IsAdvancedProtectionSettingsSelected
        {
            get => _isAdvancedProtectionSettingsSelected;
            set
            {
                if (value)
                {
                    if (!ProtectionViewModel.IsPageFullyCharged)
                    {
                        return;
                    }

                    if (IsProtectionSelected)
                    {
                        if (ShowExitConfirmation(() =>
                        {
                            IsProtectionSelected = false;
                            IsAdvancedProtectionSettingsSelected = true;
                        }))
                        {
                            return;
                        }
                    }
                    else if (IsConfigurationSelected)
                    {
                        if (ShowExitConfirmation(() =>
                        {
                            IsConfigurationSelected = false;
                            IsAdvancedProtectionSettingsSelected = true;
                        }))
                        {
                            return;
                        }
                    }
                    else if (IsAlarmsSelected)
                    {
                        if (ShowExitConfirmation(() =>
                        {
                            IsAlarmsSelected = false;
                            IsAdvancedProtectionSettingsSelected = true;
                        }))
                        {
                            return;
                        }
                    }
                    else if (IsPasswordSettingsSelected)
                    {
                        if (ShowExitConfirmation(() =>
                        {
                            IsPasswordSettingsSelected = false;
                            IsAdvancedProtectionSettingsSelected = true;
                        }))
                        {
                            return;
                        }
                    }
                    else
                    {
                        LogManager.GetCurrentClassLogger().Info("This case should never happen (GeneralSettingsViewModel - IsAdvancedProtectionSettingsSelected)");
                    }

                    // The lambda captures only this, so it equals the handler an earlier
                    // selection added; removing that first keeps one handler on the timer.
                    EventHandler tick = (sender, e) =>
                    {
                        _dispatcherTimerAnimationForAdvancedProtection.Stop();

                        // The page is initialised before SelectedTab changes and before the other
                        // flags are cleared.
                        AdvancedProtectionSettingsViewModel.Initialize();
                        ProtectionViewModel.SelectedTab = nameof(AdvancedProtectionSettingsViewModel);
                        IsProtectionSelected = false;
                        IsAlarmsSelected = false;
                        IsConfigurationSelected = false;
                        IsPasswordSettingsSelected = false;
                    };
                    _dispatcherTimerAnimationForAdvancedProtection.Tick -= tick;
                    _dispatcherTimerAnimationForAdvancedProtection.Tick += tick;

                    _mainWindowViewModel.ChangePopUp(new ChargeAnimationViewModel(), true, true);
                    _mainWindowViewModel.ChangePopUpVisibility(true);
                    _dispatcherTimerAnimationForAdvancedProtection.Start();
                }
                else
                {
                    // Runs on every false assignment, including the ones each other page's tick
                    // makes when this page was not selected.
                    AdvancedProtectionSettingsViewModel.OnExit();
                }

                _isAdvancedProtectionSettingsSelected = value;
                OnPropertyChanged(nameof(IsAdvancedProtectionSettingsSelected));
            }
        }

        /// <summary>
        /// Recomputed on each connection change; the setter only stores and notifies.
        /// </summary>
        public bool IsAdvancedProtectionSettingsVisible
        {
            get => _isAdvancedProtectionSettingsVisible;
            set
            {
                _isAdvancedProtectionSettingsVisible = value;
                OnPropertyChanged(nameof(IsAdvancedProtectionSettingsVisible));
            }
        }

        /// <summary>
        /// Same flow as IsAlarmsSelected, with protection, advanced protection, alarms and
        /// passwords checked in that order; setting false calls ConfigurationViewModel.OnExit
        /// first.
        /// </summary>
        public bool IsConfigurationSelected
        {
            get => _isConfigurationSelected;
            set
            {
                if (value)
                {
                    if (!ProtectionViewModel.IsPageFullyCharged)
                    {
                        return;
                    }

                    if (IsProtectionSelected)
                    {
                        if (ShowExitConfirmation(() =>
                        {
                            IsProtectionSelected = false;
                            IsConfigurationSelected = true;
                        }))
                        {
                            return;
                        }
                    }
                    else if (IsAdvancedProtectionSettingsSelected)
                    {
                        if (ShowExitConfirmation(() =>
                        {
                            IsAdvancedProtectionSettingsSelected = false;
                            IsConfigurationSelected = true;
                        }))
                        {
                            return;
                        }
                    }
                    else if (IsAlarmsSelected)
                    {
                        if (ShowExitConfirmation(() =>
                        {
                            IsAlarmsSelected = false;
                            IsConfigurationSelected = true;
                        }))
                        {
                            return;
                        }
                    }
                    else if (IsPasswordSettingsSelected)
                    {
                        if (ShowExitConfirmation(() =>
                        {
                            IsPasswordSettingsSelected = false;
                            IsConfigurationSelected = true;
                        }))
                        {
                            return;
                        }
                    }
                    else
                    {
                        LogManager.GetCurrentClassLogger().Info("This case should never happen (GeneralSettingsViewModel - IsConfigurationSelected)");
                    }

                    // The lambda captures only this, so it equals the handler an earlier
                    // selection added; removing that first keeps one handler on the timer.
                    EventHandler tick = (sender, e) =>
                    {
                        _dispatcherTimerAnimationForConfiguration.Stop();

                        // Initialised on the tick, two seconds after the selection, not when the
                        // flag is set.
                        ConfigurationViewModel.Initialize();
                        ProtectionViewModel.SelectedTab = nameof(SettingsConfigurationViewModel);
                        IsProtectionSelected = false;
                        IsAlarmsSelected = false;
                        IsAdvancedProtectionSettingsSelected = false;
                        IsPasswordSettingsSelected = false;
                    };
                    _dispatcherTimerAnimationForConfiguration.Tick -= tick;
                    _dispatcherTimerAnimationForConfiguration.Tick += tick;

                    _mainWindowViewModel.ChangePopUp(new ChargeAnimationViewModel(), true, true);
                    _mainWindowViewModel.ChangePopUpVisibility(true);
                    _dispatcherTimerAnimationForConfiguration.Start();
                }
                else
                {
                    // Runs whenever false is assigned, including clears from other pages' ticks
                    // and from Awake's protection tick.
                    ConfigurationViewModel.OnExit();
                }

                _isConfigurationSelected = value;
                OnPropertyChanged(nameof(IsConfigurationSelected));
            }
        }

        /// <summary>
        /// Same flow as IsAlarmsSelected, with protection, advanced protection, configuration and
        /// alarms checked in that order; setting false calls PasswordSettingsViewModel.OnExit
        /// first.
        /// </summary>
        public bool IsPasswordSettingsSelected
        {
            get => _isPasswordSettingsSelected;
            set
            {
                if (value)
                {
                    if (!ProtectionViewModel.IsPageFullyCharged)
                    {
                        return;
                    }

                    if (IsProtectionSelected)
                    {
                        if (ShowExitConfirmation(() =>
                        {
                            IsProtectionSelected = false;
                            IsPasswordSettingsSelected = true;
                        }))
                        {
                            return;
                        }
                    }
                    else if (IsAdvancedProtectionSettingsSelected)
                    {
                        if (ShowExitConfirmation(() =>
                        {
                            IsAdvancedProtectionSettingsSelected = false;
                            IsPasswordSettingsSelected = true;
                        }))
                        {
                            return;
                        }
                    }
                    else if (IsConfigurationSelected)
                    {
                        if (ShowExitConfirmation(() =>
                        {
                            IsConfigurationSelected = false;
                            IsPasswordSettingsSelected = true;
                        }))
                        {
                            return;
                        }
                    }
                    else if (IsAlarmsSelected)
                    {
                        if (ShowExitConfirmation(() =>
                        {
                            IsAlarmsSelected = false;
                            IsPasswordSettingsSelected = true;
                        }))
                        {
                            return;
                        }
                    }
                    else
                    {
                        LogManager.GetCurrentClassLogger().Info("This case should never happen (GeneralSettingsViewModel - IsPasswordSettingsSelected)");
                    }

                    // The lambda captures only this, so it equals the handler an earlier
                    // selection added; removing that first keeps one handler on the timer.
                    EventHandler tick = (sender, e) =>
                    {
                        _dispatcherTimerAnimationForPasswords.Stop();

                        // The password page is initialised before the other flags are cleared, so
                        // their exit handlers run after it.
                        PasswordSettingsViewModel.Initialize();
                        ProtectionViewModel.SelectedTab = nameof(PasswordSettingsViewModel);
                        IsProtectionSelected = false;
                        IsAdvancedProtectionSettingsSelected = false;
                        IsAlarmsSelected = false;
                        IsConfigurationSelected = false;
                    };
                    _dispatcherTimerAnimationForPasswords.Tick -= tick;
                    _dispatcherTimerAnimationForPasswords.Tick += tick;

                    _mainWindowViewModel.ChangePopUp(new ChargeAnimationViewModel(), true, true);
                    _mainWindowViewModel.ChangePopUpVisibility(true);
                    _dispatcherTimerAnimationForPasswords.Start();
                }
                else
                {
                    // Runs whenever false is assigned, including clears from the other pages'
                    // ticks.
                    PasswordSettingsViewModel.OnExit();
                }

                _isPasswordSettingsSelected = value;
                OnPropertyChanged(nameof(IsPasswordSettingsSelected));
            }
        }

        /// <summary>
        /// True for ACB energy and MCCB smart device types, as computed in ConnectionChanged.
        /// </summary>
        public bool IsPasswordSettingsVisible
        {
            get => _isPasswordSettingsVisible;
            set
            {
                _isPasswordSettingsVisible = value;
                OnPropertyChanged(nameof(IsPasswordSettingsVisible));
            }
        }

        /// <summary>
        /// Selecting protection hands the exit checks and the animation to
        /// ProtectionTabSelectedChanged, and keeps the old flag when it returns true; clearing it
        /// unloads the protection page.
        /// </summary>
        public bool IsProtectionSelected
        {
            get => _isProtectionSelected;
            set
            {
                if (value)
                {
                    if (ProtectionTabSelectedChanged())
                    {
                        return;
                    }
                }
                else
                {
                    ProtectionViewModel.OnPageUnloaded();
                }

                _isProtectionSelected = value;
                OnPropertyChanged(nameof(IsProtectionSelected));
            }
        }

        /// <summary>
        /// Returns true only when a flagged page holds the switch for exit confirmation; otherwise
        /// it shows the animation, starts the protection timer and returns false. Awake calls it
        /// directly after writing the fields, so entering the screen runs the same animation and
        /// tick as a click.
        /// </summary>
        private bool ProtectionTabSelectedChanged()
        {
            var result = false;

            if (IsAdvancedProtectionSettingsSelected)
            {
                if (ShowExitConfirmation(() =>
                {
                    IsAdvancedProtectionSettingsSelected = false;
                    IsProtectionSelected = true;
                }))
                {
                    return true;
                }
            }
            else if (IsConfigurationSelected)
            {
                if (ShowExitConfirmation(() =>
                {
                    IsConfigurationSelected = false;
                    IsProtectionSelected = true;
                }))
                {
                    return true;
                }
            }
            else if (IsAlarmsSelected)
            {
                if (ShowExitConfirmation(() =>
                {
                    IsAlarmsSelected = false;
                    IsProtectionSelected = true;
                }))
                {
                    return true;
                }
            }
            else if (IsPasswordSettingsSelected)
            {
                if (ShowExitConfirmation(() =>
                {
                    IsPasswordSettingsSelected = false;
                    IsProtectionSelected = true;
                }))
                {
                    return true;
                }
            }
            else
            {
                LogManager.GetCurrentClassLogger().Info("This case should never happen (GeneralSettingsViewModel - IsProtectionSelected)");
            }

            // On the tick, the other flags are cleared before the protection page is initialised,
            // so their exit handlers run first.
            // The lambda captures only this, so it equals the handler an earlier
            // selection added; removing that first keeps one handler on the timer.
            EventHandler tick = (sender, e) =>
            {
                _dispatcherTimerAnimationForProtection.Stop();

                IsAdvancedProtectionSettingsSelected = false;
                IsAlarmsSelected = false;
                IsConfigurationSelected = false;
                IsPasswordSettingsSelected = false;

                ProtectionViewModel.Initialize();
                ProtectionViewModel.SelectedTab = nameof(SettingsProtectionViewModel);
            };
            _dispatcherTimerAnimationForProtection.Tick -= tick;
            _dispatcherTimerAnimationForProtection.Tick += tick;

            // The popup is shown before the timer starts, as in the other setters.
            _mainWindowViewModel.ChangePopUp(new ChargeAnimationViewModel(), true, true);
            _mainWindowViewModel.ChangePopUpVisibility(true);
            _dispatcherTimerAnimationForProtection.Start();
            // Reaching this line returns false, so the calling setter goes on to store true.
            return result;
        }

        /// <summary>
        /// Set true by ViewGroupAlarm; set false by NavigateEvent, by Awake and on each connection
        /// change.
        /// </summary>
        public bool IsViewSettingVisible
        {
            get => _isViewSettingVisible;
            set { _isViewSettingVisible = value; OnPropertyChanged(nameof(IsViewSettingVisible)); }
        }
        public override string Name => nameof(GeneralSettingsViewModel);
        /// <summary>
        /// Also the source of IsPageFullyCharged, which gates the other pages' selection, and of
        /// connection change callbacks.
        /// </summary>
        public SettingsProtectionViewModel ProtectionViewModel { get; }
        public PasswordSettingsViewModel PasswordSettingsViewModel { get; set; }
        public override string Title => nameof(GeneralSettingsViewModel);
        /// <summary>
        /// Group alarm view, filled from the alarms page by ViewGroupAlarm and read back by
        /// NavigateEvent.
        /// </summary>
        public GroupAlarmViewModel ViewSettingViewModel { get; }
        #endregion

        #region Constructor
        /// <summary>
        /// GetRequiredService throws if any type is not registered. The two callbacks are wired
        /// here, so connection changes and group alarm requests reach this instance even before
        /// Awake runs.
        /// </summary>
        public GeneralSettingsViewModel()
        {
            var serviceProvider = DependencyInjection.ServiceProvider;

            ProtectionViewModel = serviceProvider.GetRequiredService<SettingsProtectionViewModel>();
            ProtectionViewModel.SetDeviceConnectionChangedAction(ConnectionChanged);

            AlarmsViewModel = serviceProvider.GetRequiredService<SettingsAlarmsViewModel>();
            AlarmsViewModel.SetViewGroupAlarmAction(ViewGroupAlarm);
            AdvancedProtectionSettingsViewModel = serviceProvider.GetRequiredService<AdvancedProtectionSettingsViewModel>();
            PasswordSettingsViewModel = serviceProvider.GetRequiredService<PasswordSettingsViewModel>();
            ConfigurationViewModel = serviceProvider.GetRequiredService<SettingsConfigurationViewModel>();
            ViewSettingViewModel = serviceProvider.GetRequiredService<GroupAlarmViewModel>();
            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();

            // Each timer fires two seconds after Start, which is how long the charge animation
            // stays up before the page switch.
            _dispatcherTimerAnimationForAdvancedProtection.Interval = new TimeSpan(0, 0, 2);
            _dispatcherTimerAnimationForAlarms.Interval = new TimeSpan(0, 0, 2);
            _dispatcherTimerAnimationForConfiguration.Interval = new TimeSpan(0, 0, 2);
            _dispatcherTimerAnimationForPasswords.Interval = new TimeSpan(0, 0, 2);
            _dispatcherTimerAnimationForProtection.Interval = new TimeSpan(0, 0, 2);
        }
        #endregion

        #region Methods
        /// <summary>
        /// The fields are written directly so that no setter asks for exit confirmation, unloads
        /// protection or starts an animation. ProtectionTabSelectedChanged then runs with no other
        /// page flagged, so it goes straight to the animation and the protection timer. The
        /// protection tick then clears the other flags through their setters.
        /// </summary>
        public override void Awake()
        {
            ViewSettingViewModel?.SetNavigateEvent(NavigateEvent);
            ProtectionViewModel.Awake();

            ProtectionViewModel.SelectedTab = nameof(SettingsProtectionViewModel);
            _isProtectionSelected = true;
            _isAlarmsSelected = false;
            _isConfigurationSelected = false;
            _isAdvancedProtectionSettingsSelected = false;
            _isPasswordSettingsSelected = false;
            IsViewSettingVisible = false;

            ProtectionTabSelectedChanged();

            // When the device is connected, ConnectionChanged reads the device type again and
            // replaces the type passed here.
            var isConnected = _deviceHandler.IsConnected();

            ConnectionChanged(isConnected, isConnected ? ConstantsProperties.GetProduct().DeviceType : string.Empty);

            if (_mainWindowViewModel.PopUpVisibility) _mainWindowViewModel.ChangePopUpVisibility(null);
        }

        /// <summary>
        /// Acts only when the group alarm view passes an object whose text equals AlarmsViewModel.
        /// In that case the full group alarm list goes back to the alarms page and the group view
        /// is hidden; any other value is ignored.
        /// </summary>
        private void NavigateEvent(object obj)
        {
            if (obj.ToString() == nameof(AlarmsViewModel))
            {
                AlarmsViewModel.SetGroupAlarms(ViewSettingViewModel.AllGroupAlarms);
                IsViewSettingVisible = false;
            }
        }

        public override void Initialize() { }

        /// <summary>
        /// Callback from the alarms page. GroupAlarms is assigned before Initialize, so the group
        /// view initialises with the alarms page's current list.
        /// </summary>
        private void ViewGroupAlarm()
        {
            ViewSettingViewModel.GroupAlarms = AlarmsViewModel.GetGroupAlarms();
            IsViewSettingVisible = true;
            ViewSettingViewModel.Initialize();
        }

        /// <summary>
        /// obj is read as a nullable bool, and anything else, including null, leaves the method
        /// doing nothing. When connected, the device type and energy feature availability are read
        /// from the device before the product is fetched, and deviceTypeName comes from that
        /// product. When disconnected, the deviceType argument is used and product stays null.
        /// </summary>
        private void ConnectionChanged(object obj, string deviceType)
        {
            var isConnected = obj as bool?;
            var deviceTypeName = deviceType;
            ProductDto product = null;

            if (isConnected is bool isConnect)
            {
                if (isConnect == true)
                {
                    _deviceHandler.ReadDeviceType();
                    _deviceHandler.ReadAppFeatureAvailablilityForEnergy();
                    product = ConstantsProperties.GetProduct();
                    deviceTypeName = product?.DeviceType;
                }
                IsViewSettingVisible = false;
                AlarmsViewModel.IsDeviceConnected = isConnected.Value;
                ConfigurationViewModel.IsDeviceConnected = isConnected.Value;
                // Advanced protection needs an ACB energy type and, when a product is known, at
                // least one of the four protection flags. Example: a connected ACB energy product
                // with IsUVOVProtectionEnabled, IsUFOFProtectionEnabled,
                // IsInbaUnbaProtectionEnabled and IsReversePowerProtectionEnabled all false gives
                // false. When disconnected, product is null, so the type alone decides.
                IsAdvancedProtectionSettingsVisible = ProductService.IsProductACBEnergy(deviceTypeName) && 
                    (product == null ||
                    (product != null && 
                    (product.IsUVOVProtectionEnabled || product.IsUFOFProtectionEnabled || product.IsInbaUnbaProtectionEnabled || product.IsReversePowerProtectionEnabled)));
                IsPasswordSettingsVisible = ProductService.IsProductACBEnergy(deviceTypeName) || ProductService.IsProductMCCBSmart(deviceTypeName);
                // A selected page that has just become hidden falls back to protection through the
                // normal setter, so exit confirmation and the animation apply as they would for a
                // click.
                if (IsAdvancedProtectionSettingsSelected && !IsAdvancedProtectionSettingsVisible)
                {
                    IsProtectionSelected = true;
                }
                if (IsPasswordSettingsSelected && !IsPasswordSettingsVisible)
                {
                    IsProtectionSelected = true;
                }
                // Only a connect re-initialises pages. Each flagged page gets Initialize, and
                // during an animation both the old and the new page may be flagged and
                // initialised.
                if (isConnected == true)
                {
                    _logger.Debug($"{Name} ConnectionChanged - deviceType " + deviceTypeName);
                    if (IsProtectionSelected)
                    {
                        ProtectionViewModel.Initialize();
                    }

                    if (IsAlarmsSelected)
                    {
                        AlarmsViewModel.Initialize();
                    }

                    if (IsAdvancedProtectionSettingsSelected)
                    {
                        AdvancedProtectionSettingsViewModel.Initialize();
                    }
                    if (IsConfigurationSelected)
                    {
                        ConfigurationViewModel.Initialize();
                    }
                }
            }
        }

        /// <summary>
        /// Forwards exit to the protection, configuration, advanced protection and alarms pages
        /// whether or not they are selected.
        /// </summary>
        public override void OnExit()
        {
            ProtectionViewModel.OnExit();
            ConfigurationViewModel.OnExit();
            AdvancedProtectionSettingsViewModel.OnExit();
            AlarmsViewModel.OnExit();
        }

        /// <summary>
        /// Delegates to the first flagged page in the order protection, advanced protection,
        /// configuration, alarms. True means that page holds the switch and is given
        /// changeViewAfterConfirmation to finish it. False, when none of these four is flagged,
        /// lets the caller proceed at once.
        /// </summary>
        public override bool ShowExitConfirmation(Action changeViewAfterConfirmation)
        {
            if (IsProtectionSelected)
            {
                return ProtectionViewModel.ShowExitConfirmation(changeViewAfterConfirmation);
            }
            if (IsAdvancedProtectionSettingsSelected)
            {
                return AdvancedProtectionSettingsViewModel.ShowExitConfirmation(changeViewAfterConfirmation);
            }
            if (IsConfigurationSelected)
            {
                return ConfigurationViewModel.ShowExitConfirmation(changeViewAfterConfirmation);
            }
            if (IsAlarmsSelected)
            {
                return AlarmsViewModel.ShowExitConfirmation(changeViewAfterConfirmation);
            }
            return false;
        }
        #endregion
    }
}
