/*
 * Runs the countdown before the breaker trip. Initialize creates a fresh timer and a MediaElement
 * playing a countdown video that the view displays. When the video ends, DoBreakerTripTest checks
 * the connection and either returns to the enclosure or starting page, or starts the timer. The
 * timer's first tick sets IsTriping, sends the trip command and moves to the MCCB middle-position
 * page or the OCR acknowledge page. Cancel and Back stop the timer and return to the trip or
 * starting page.
 */
using System;
using System.Windows.Input;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Threading;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Common.Constants;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.UI.Constants;

namespace Braroren.Selneren.UI.ViewModels
{
    public class CommissioningTripCountdownViewModel : BaseViewModel
    {
        /// <summary>
        /// Replaced on every Initialize, so Tick handlers attached during an earlier visit are left
        /// on the old timer.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;
        private readonly IDeviceHandler _deviceHandler;
        private readonly IServiceProvider _serviceProvider;

        public bool IsCommissioningSelected => ConstantsProperties.IsCommissioningSelected;

        public ICommand NavigateBack { get; set; }
        public ICommand CancelBrakerTripCommand { get; set; }
        private bool _cancelBreakerTripVisibility;
        public bool CancelBreakerTripVisibility
        {
            get => _cancelBreakerTripVisibility;
            set
            {
                _cancelBreakerTripVisibility = value;
                OnPropertyChanged(nameof(CancelBreakerTripVisibility));
            }
        }
        /// <summary>
        /// Created in the view model and handed to the view; MediaEnded only fires if the view
        /// hosts and plays it.
        /// </summary>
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

        
        /// <summary>
        /// Cancel and Back run the same CancelCLick path.
        /// </summary>
        public CommissioningTripCountdownViewModel()
        {
            CancelBrakerTripCommand = new RelayCommand((x) => CancelCLick());
            NavigateBack = new RelayCommand(OnNavigateBack);
            CancelBreakerTripVisibility = true;
            _serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = _serviceProvider.GetRequiredService<IDeviceHandler>();
        }

        public override string Name => "CommissioningTripCountdownViewModel";

        public override string Title => "CommissioningTripCountdownViewModel";

        public override void Awake()
        {
        }
        public override void Initialize()
        {
            // Restores the cancel button that a previous tick hid, then builds a new timer and
            // media element before the video is shown.
            CancelBreakerTripVisibility = true;
            _dispatcherTimer = new DispatcherTimer();
            InitializeMediaElement();
        }
        private void InitializeMediaElement()
        {
            MediaElementObject = new MediaElement();
            MediaElementObject.Source = new System.Uri(@"Images/4-COMPTE_A_REBOURS_5SEC.mp4",
               UriKind.RelativeOrAbsolute);    
            MediaElementObject.MediaEnded += OnMediaEnded;
        }
        /// <summary>
        /// The whole trip sequence starts from the end of the video, not from the timer.
        /// </summary>
        private void OnMediaEnded(object sender, RoutedEventArgs e)
        {
            DoBreakerTripTest();
        }
        /// <summary>
        /// Also called from DoBreakerTripTest when the device is disconnected.
        /// </summary>
        public override void OnExit()
        {
            _dispatcherTimer?.Stop();
        }
        private void OnNavigateBack(object obj)
        {
            CancelCLick();
        }
        /// <summary>
        /// Stopping the timer before its tick means no trip command is sent; Stop does nothing if
        /// the timer was not running.
        /// </summary>
        private void CancelCLick()
        {
            _dispatcherTimer.Stop();
            if (IsCommissioningSelected)
            {
                NavigateEvent?.Invoke(CommissioningNavigationPage.CommissioningTripPage);
                return;
            }
            NavigateEvent?.Invoke(TestingNavigationPage.TestingStartingPage);
        }
        private void DoBreakerTripTest()
        {
            _deviceHandler.ReadDeviceType();
            var product = ConstantsProperties.GetProduct();
            // The MCCB check is made once, before the tick handler that uses it is attached.
            bool _isMCCBDevice = ProductService.IsProductMCCBElectronics(product.DeviceType) ||
                    ProductService.IsProductMCCBSmart(product.DeviceType);
            _dispatcherTimer.Tick += (sender, e) =>
            {
                // The timer is stopped first, so each start produces exactly one trip command.
                _dispatcherTimer.Stop();
                CancelBreakerTripVisibility = false;
                // Set before the command is sent; the success and failed pages clear it when they
                // are left.
                ConstantsProperties.IsTriping = true;
                _deviceHandler.SendTripCommand();
                if (_isMCCBDevice)
                {
                    // Both modes go to the same middle-position page.
                    if (IsCommissioningSelected)
                    {
                        NavigateEvent.Invoke(CommissioningNavigationPage.TripMiddlePositionMccbViewModel);
                        return;
                    }
                    NavigateEvent.Invoke(CommissioningNavigationPage.TripMiddlePositionMccbViewModel);
                    return;
                }
                // Every product that is not an MCCB goes to the close-OCR acknowledge page.
                NavigateEvent.Invoke(CommissioningNavigationPage.TripCloseOcrAcknowledgePopupViewModel);
            };
            // When disconnected the timer is never started, so the tick handler never runs and no
            // trip command is sent.
            if (!_deviceHandler.IsConnected())
            {
                OnExit();
                // MediaEnded is raised on the UI thread, so this Invoke runs at once on that
                // thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (IsCommissioningSelected)
                    {
                        NavigateEvent.Invoke(CommissioningNavigationPage.CommissioningEnclosurePage);
                        return;
                    }
                    NavigateEvent.Invoke(TestingNavigationPage.TestingStartingPage);
                });
                return;
            }
            // The tick is queued on the UI dispatcher, so CheckLogImpactEnable finishes before the
            // trip command can be sent.
            _dispatcherTimer.Start();
            CheckLogImpactEnable();
        }
        /// <summary>
        /// Enables log impact only when ReadLogImpact reports it is off; otherwise it leaves the
        /// device unchanged.
        /// </summary>
        private void CheckLogImpactEnable()
        {
            if (!_deviceHandler.ReadLogImpact())
            {
                _deviceHandler.EnableLogImpact(true);
            }
        }
    }
}
