/*
 * Plays a countdown video; when it ends, sends an open or close command to the breaker and
 * navigates to the success or failure page, depending on whether the breaker state changed.
 * Initialize reads the breaker status into IsOpen, creates a fresh DispatcherTimer, and creates a
 * MediaElement whose MediaEnded event calls DoCommand. DoCommand attaches the Tick handler that
 * does the device work and starts the timer. If the device is disconnected, it instead stops the
 * timer and returns to the starting page. Cancel stops the timer and goes back to the
 * start-countdown page.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.ViewModels.Commands
{
    public class CommandsOpenCloseCountdownViewModel : BaseViewModel
    {
        /// <summary>
        /// Replaced on every Initialize, so Tick handlers attached during an earlier visit stay on
        /// the old timer. It is null until Initialize runs.
        /// </summary>
        private DispatcherTimer dispatcherTimer;

        /// <summary>
        /// Dependency injection.
        /// </summary>
        private readonly IDeviceHandler _deviceHandler;
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Navigate back button command.
        /// </summary>
        public ICommand NavigateBack { get; set; }

        /// <summary>
        /// Cancel command.
        /// </summary>
        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// Class constructor.
        /// </summary>
        public CommandsOpenCloseCountdownViewModel()
        {
            CancelCommand = new RelayCommand((x) => CancelCLick());
            NavigateBack = new RelayCommand(OnNavigateBack);
            CancelCommandVisibility = true;
            _serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();
        }

        /// <summary>
        /// Property getter override for the "Name" property.
        /// </summary>
        public override string Name => "CommandsOpenCloseCountdownViewModel";

        /// <summary>
        /// Property getter override for the "Title" property.
        /// </summary>
        public override string Title => "CommandsOpenCloseCountdownViewModel";

        /// <summary>
        /// Method executed upon the awake of the view.
        /// </summary>
        public override void Awake()
        {
        }

        private bool _cancelCommandVisibility;

        public bool CancelCommandVisibility
        {
            get => _cancelCommandVisibility;
            set
            {
                _cancelCommandVisibility = value;
                OnPropertyChanged(nameof(CancelCommandVisibility));
            }
        }

        /// <summary>
        /// Method executed on the initialization of the view.
        /// </summary>
        public override void Initialize()
        {
            CancelCommandVisibility = true;
            dispatcherTimer = new DispatcherTimer();
            InitializeMediaElement();
            var product = ConstantsProperties.GetProduct();
            // IsOpen is the inverse of BreakerStatus and decides which command is sent.
            // Notifications are raised by hand because IsOpen has a private auto setter and
            // TitleText is derived from it.
            IsOpen = !product.BreakerStatus;
            OnPropertyChanged(nameof(IsOpen));
            OnPropertyChanged(nameof(TitleText));
        }

        private MediaElement _mediaElementObject;

        public MediaElement MediaElementObject
        {
            get => _mediaElementObject;
            set
            {
                _mediaElementObject = value;
                OnPropertyChanged(nameof(MediaElementObject));
            }
        }

        private void InitializeMediaElement()
        {

            MediaElementObject = new MediaElement();
            MediaElementObject.Source = new Uri("Images/4-COMPTE A REBOURS 10SEC.mp4", UriKind.RelativeOrAbsolute);
            MediaElementObject.MediaEnded += OnMediaEnded;
        }

        private void OnMediaEnded(object sender, RoutedEventArgs e)
        {
            DoCommand();
        }

        /// <summary>
        /// Method executed on the deinitialization of the view.
        /// </summary>
        public override void OnExit()
        {
            dispatcherTimer?.Stop();
        }

        /// <summary>
        /// Method executed upon the click of the "Navigate back" button.
        /// </summary>
        /// <param name="obj">Unused.</param>
        private void OnNavigateBack(object obj)
        {
            NavigateEvent?.Invoke("CommandOpenCloseStartCountdownPage");
        }

        private void CancelCLick()
        {
            dispatcherTimer.Stop();
            NavigateEvent?.Invoke("CommandOpenCloseStartCountdownPage");
        }

        public string TitleText =>
            IsOpen ? Application.Current.FindResource("CloseCommand").ToString() :
                Application.Current.FindResource("OpenCommand").ToString();

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Runs on the UI thread from MediaEnded. The timer starts before the connection check, but
        /// its Tick is dispatched on this same thread and cannot run until this method returns.
        /// That is why stopping it in the disconnected branch keeps the command from being sent.
        /// </summary>
        private void DoCommand()
        {
            dispatcherTimer.Tick += (sender, e) =>
            {
                // Stopping first limits the handler to a single tick; Cancel is hidden once
                // sending has begun.
                dispatcherTimer.Stop();
                CancelCommandVisibility = false;
                if (IsOpen)
                {
                    _deviceHandler.CloseCommand();
                }
                else
                {
                    _deviceHandler.OpenCommand();
                }

                // Pauses 350 ms between the command and the status read; this blocks the UI thread
                // because Tick runs on the dispatcher.
                Thread.Sleep(350);
                _deviceHandler.ReadBreakerStatus();
                var isOpen = !ConstantsProperties.GetProduct().BreakerStatus;
                // Success means the state flipped. Example: BreakerStatus false gives IsOpen true,
                // so CloseCommand is sent. If the reread BreakerStatus is true, isOpen is false,
                // differs from IsOpen, and the success page opens; an unchanged status opens the
                // failed page.
                if (IsOpen != isOpen)
                {
                    NavigateEvent.Invoke("CommandsOpenCloseSuccessfulPage");
                }
                else
                {
                    NavigateEvent.Invoke("CommandsOpenCloseFailedPage");
                }
            };

            dispatcherTimer.Start();

            bool isConnected = _deviceHandler.IsConnected();
            if (!isConnected)
            {
                OnExit();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    NavigateEvent.Invoke("CommandsStartingPage");
                });
                return;
            }

            dispatcherTimer.Start();
        }
    }
}
