/*
 * Hosts the commands pages, keeps one of them as the selected view, and gives each page the
 * navigation callback that switches between pages by name. Once Initialize or Awake has run, a
 * one-second timer polls the device handler for the connection state. When the state changes, it
 * either re-awakes the first page and shows a connect popup, or exits the pages and shows a
 * disconnect popup, with that UI work marshalled onto the application dispatcher. OnExit stops
 * polling and Dispose releases the timer.
 */
using System;
using System.Timers;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels.Commands
{
    public class GeneralCommandsViewModel : BaseViewModel, IDisposable
    {
        private bool _isDeviceConnected;

        /// <summary>
        /// Derived from IsDeviceConnected; its change notice is raised by that setter.
        /// </summary>
        public bool IsDeviceNotConnected => !IsDeviceConnected;

        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            set
            {
                // Notifies only on a real change, and also raises the derived
                // IsDeviceNotConnected, since that property has no setter of its own.
                if (value != _isDeviceConnected)
                {
                    _isDeviceConnected = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(IsDeviceNotConnected));
                }
            }
        }

        /// <summary>
        /// Re-wires navigation and returns to the first page, calling Initialize before Awake;
        /// NavigateEvent calls the two in the opposite order.
        /// </summary>
        private void InternalAwake()
        {
            SetNavigationEvents();
            SelectedViewModel = CommandsFirstPage;
            CommandsFirstPage.Initialize();
            CommandsFirstPage.Awake();
        }

        public override string Name => "GeneralCommandsViewModel";

        public override string Title => "GeneralCommandsViewModel";

        public override void Awake()
        {
            InternalAwake();
            // A System.Timers.Timer starts disabled, so polling begins only here or in Initialize.
            _connectionCheckTimer.Enabled = true;
        }

        public override void Initialize()
        {
            // Sets the starting state directly so the first timer tick does not see a change and
            // show a popup on entry.
            IsDeviceConnected = _deviceHandler.IsConnected();
            _connectionCheckTimer.Enabled = true;
        }

        public CommandsFirstPage CommandsFirstPage { get; set; }
        
        public CommandsSwitchProfileViewModel CommandsSwitchProfilePage { get; set; }
        
        public CommandsOpenCloseViewModel CommandsOpenClosePage { get; set; }
        
        public CommandOpenCloseStartCountdownViewModel CommandOpenCloseStartCountdownPage { get; set; }
        
        public CommandsOpenCloseCountdownViewModel CommandsOpenCloseCountdownPage { get; set; }
        
        public CommandsOpenCloseFailedViewModel CommandsOpenCloseFailedPage { get; set; }
        
        public CommandsOpenCloseSuccessfulViewModel CommandsOpenCloseSuccessfulPage { get; set; }
        
        public TestingInhibitCommandViewModel TestingInhibitCommandPage { get; set; }

        private BaseViewModel _selectedViewModel;
        public BaseViewModel SelectedViewModel
        {
            get => _selectedViewModel;
            set
            {
                // Assigning the same page again raises no change notice.
                if (value == _selectedViewModel) return;

                _selectedViewModel = value;

                OnPropertyChanged();
            }
        }

        public void Dispose()
        {
            _connectionCheckTimer.Dispose();
        }

        private void SetNavigationEvents()
        {
            // NavigateEvent is handed to every page so each can request a switch by name; this
            // runs again on every InternalAwake.
            CommandsFirstPage.SetNavigateEvent(NavigateEvent);
            CommandsSwitchProfilePage.SetNavigateEvent(NavigateEvent);
            CommandsOpenClosePage.SetNavigateEvent(NavigateEvent);
            CommandOpenCloseStartCountdownPage.SetNavigateEvent(NavigateEvent);
            CommandsOpenCloseCountdownPage.SetNavigateEvent(NavigateEvent);
            CommandsOpenCloseFailedPage.SetNavigateEvent(NavigateEvent);
            CommandsOpenCloseSuccessfulPage.SetNavigateEvent(NavigateEvent);
            TestingInhibitCommandPage.SetNavigateEvent(NavigateEvent);
        }

        /// <summary>
        /// Maps a page name to its page, selects it, then calls Awake before Initialize. An unknown
        /// name changes nothing, and a null argument throws on ToString.
        /// </summary>
        private void NavigateEvent(object obj)
        {
            switch (obj.ToString())
            {
                case "CommandsStartingPage":
                {
                    SelectedViewModel = CommandsFirstPage;
                    CommandsFirstPage.Awake();
                    CommandsFirstPage.Initialize();
                    break;
                }

                case "CommandsSwitchProfilePage":
                {
                    SelectedViewModel = CommandsSwitchProfilePage;
                    CommandsSwitchProfilePage.Awake();
                    CommandsSwitchProfilePage.Initialize();
                    break;
                }

                case "CommandsOpenClosePage":
                {
                    SelectedViewModel = CommandsOpenClosePage;
                    CommandsOpenClosePage.Awake();
                    CommandsOpenClosePage.Initialize();
                    break;
                }

                case "CommandOpenCloseStartCountdownPage":
                {
                    SelectedViewModel = CommandOpenCloseStartCountdownPage;
                    CommandOpenCloseStartCountdownPage.Awake();
                    CommandOpenCloseStartCountdownPage.Initialize();
                    break;
                }

                case "CommandsOpenCloseCountdownPage":
                {
                    SelectedViewModel = CommandsOpenCloseCountdownPage;
                    CommandsOpenCloseCountdownPage.Awake();
                    CommandsOpenCloseCountdownPage.Initialize();
                    break;
                }

                case "CommandsOpenCloseSuccessfulPage":
                {
                    SelectedViewModel = CommandsOpenCloseSuccessfulPage;
                    CommandsOpenCloseSuccessfulPage.Awake();
                    CommandsOpenCloseSuccessfulPage.Initialize();
                    break;
                }

                case "CommandsOpenCloseFailedPage":
                {
                    SelectedViewModel = CommandsOpenCloseFailedPage;
                    CommandsOpenCloseFailedPage.Awake();
                    CommandsOpenCloseFailedPage.Initialize();
                    break;
                }
                case "TestingInhibitCommandPage":
                {
                    SelectedViewModel = TestingInhibitCommandPage;
                    TestingInhibitCommandPage.Awake();
                    TestingInhibitCommandPage.Initialize();
                    break;
                }
            }
        }

        private void InternalOnExit()
        {
            CommandsFirstPage.OnExit();
            CommandsSwitchProfilePage.OnExit();
            CommandsOpenClosePage.OnExit();
            CommandOpenCloseStartCountdownPage.OnExit();
            CommandsOpenCloseCountdownPage.OnExit();
            CommandsOpenCloseSuccessfulPage.OnExit();
            CommandsOpenCloseFailedPage.OnExit();
        }

        public override void OnExit()
        {
            // Stopping the timer first keeps new ticks from reacting to connection changes while
            // the pages exit; an Elapsed handler already running can still finish.
            _connectionCheckTimer.Enabled = false;
            InternalOnExit();
        }

        /// <summary>
        /// Runs on a thread-pool thread from the timer, so IsDeviceConnected and its change notices
        /// are set off the UI thread, while page changes and popups go through
        /// CallWithUIDispatcher.
        /// </summary>
        private void CheckConnectionStatus()
        {
            var isConnected = _deviceHandler.IsConnected();

            // Nothing happens while the state is unchanged, so a popup appears once per
            // transition, not every second.
            if (IsDeviceConnected == isConnected)
            {
                return;
            }

            IsDeviceConnected = isConnected;

            if (isConnected)
            {
                CallWithUIDispatcher(() =>
                {
                    InternalAwake();
                    // The first page is awakened now and again when the connect popup is hidden.
                    var viewModel = new ConnectPopupViewModel { OnPopupHide = InternalAwake };
                    _mainWindowViewModel.ChangePopUp(viewModel);
                    _mainWindowViewModel.ChangePopUpVisibility(true);
                });
            }
            else
            {
                CallWithUIDispatcher(() =>
                {
                    InternalOnExit();
                    _mainWindowViewModel.ChangePopUp(new DisconnectPopupViewModel());
                    _mainWindowViewModel.ChangePopUpVisibility(true);
                });
            }
        }

        private void CallWithUIDispatcher(Action action)
        {
            // Invoke blocks the timer thread until the UI thread has run the action; if the
            // dispatcher is null the action is skipped.
            System.Windows.Application.Current.Dispatcher?.Invoke(action);
        }

        /// <summary>
        /// Fires every 1000 ms while enabled because AutoReset is true; a System.Timers tick can
        /// start while a slow earlier check is still running.
        /// </summary>
        private readonly Timer _connectionCheckTimer;
        private readonly IDeviceHandler _deviceHandler;
        private readonly MainWindowViewModel _mainWindowViewModel;

        public GeneralCommandsViewModel(IDeviceHandler deviceHandler, MainWindowViewModel mainWindowViewModel)
        {
            _deviceHandler = deviceHandler ?? throw new ArgumentNullException(nameof(deviceHandler));
            _mainWindowViewModel = mainWindowViewModel ?? throw new ArgumentNullException(nameof(mainWindowViewModel));
            var serviceProvider = DependencyInjection.ServiceProvider;
            // Every page instance is resolved from the static service provider, so whether pages
            // are shared with other consumers depends on how they were registered.
            CommandsFirstPage = serviceProvider.GetRequiredService<CommandsFirstPage>();
            CommandsSwitchProfilePage = serviceProvider.GetRequiredService<CommandsSwitchProfileViewModel>();
            CommandsOpenClosePage = serviceProvider.GetRequiredService<CommandsOpenCloseViewModel>();
            CommandOpenCloseStartCountdownPage = serviceProvider.GetRequiredService<CommandOpenCloseStartCountdownViewModel>();
            CommandsOpenCloseCountdownPage = serviceProvider.GetRequiredService<CommandsOpenCloseCountdownViewModel>();
            CommandsOpenCloseFailedPage = serviceProvider.GetRequiredService<CommandsOpenCloseFailedViewModel>();
            CommandsOpenCloseSuccessfulPage = serviceProvider.GetRequiredService<CommandsOpenCloseSuccessfulViewModel>();
            TestingInhibitCommandPage = serviceProvider.GetRequiredService<TestingInhibitCommandViewModel>();
            _connectionCheckTimer = new Timer(1000);
            _connectionCheckTimer.Elapsed += (sender, args) =>
            {
                CheckConnectionStatus();
            };
            _connectionCheckTimer.AutoReset = true;
        }
    }

}
