/*
 * Backs the first commissioning check pop-up, where SecurityCheckPassed passes only when the
 * device handler reports a connection. The X command just asks the main window view model to
 * change pop-up visibility. The continue-without-connection command does the same and then calls
 * the owner's next-page action with the page key "CommissioningNoConnectionDeviceSettingsPage".
 * The owner controls whether that link is shown through
 * SetIsCommissioningWithoutConnectionLinkVisible. The next-page action is optional at
 * construction, but the continue command needs it, since it is invoked without a null check.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels
{
    public class FirstStepCommissioningVerificationViewModel : BaseViewModel, INotifyPropertyChanged
    {
        private readonly IDeviceHandler _deviceHandler;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private ICommand _continueWithoutConnectionCommand;
        private ICommand _closeFromXCommand;
        private bool _isCommissioningWithoutConnectionLinkVisible;
        /// <summary>
        /// Receives a page key string; it is null when the pop-up is built without an argument.
        /// </summary>
        private readonly System.Action<object> _nextEvent;
        public ICommand ContinueWithoutConnection
        {
            get => _continueWithoutConnectionCommand;
            set
            {
                _continueWithoutConnectionCommand = value;
                OnPropertyChanged(nameof(ContinueWithoutConnection));
            }
        }
        public ICommand CloseFromXCommand
        {
            get => _closeFromXCommand;
            set
            {
                _closeFromXCommand = value;
                OnPropertyChanged(nameof(CloseFromXCommand));
            }
        }
        public FirstStepCommissioningVerificationViewModel(System.Action<object> nextEvent = null)
        {
            ContinueWithoutConnection = new RelayCommand(x =>
            {
                ContinueToDeviceSettingsWithoutConnection();
            });
            _nextEvent = nextEvent;
            CloseFromXCommand = new RelayCommand(x =>
            {
                ClosePopUp();
            });
            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();
        }
        /// <summary>
        /// Goes through the property rather than the field, so bound views receive PropertyChanged.
        /// </summary>
        public void SetIsCommissioningWithoutConnectionLinkVisible(bool isCommissioningWithoutConnectionLinkVisible) 
        {
            IsCommissioningWithoutConnectionLinkVisible = isCommissioningWithoutConnectionLinkVisible;
        }
        
        public bool IsCommissioningWithoutConnectionLinkVisible
        {
            get => _isCommissioningWithoutConnectionLinkVisible;
            set
            {
                _isCommissioningWithoutConnectionLinkVisible = value;
                OnPropertyChanged(nameof(IsCommissioningWithoutConnectionLinkVisible));
            }
        }
        /// <summary>
        /// The pop-up visibility changes before navigation, so the next page is requested after the
        /// pop-up state is updated.
        /// </summary>
        private void ContinueToDeviceSettingsWithoutConnection()
        {
            ClosePopUp();
            // Throws NullReferenceException when the view model was constructed without a
            // next-page action.
            _nextEvent.Invoke("CommissioningNoConnectionDeviceSettingsPage");
        }
        private void ClosePopUp()
        {
            _mainWindowViewModel.ChangePopUpVisibility();
        }
        /// <summary>
        /// The owner of the next-page action is appended, so commissioning never reuses the cached
        /// pop-up that testing opened without one (its continue link would then fail).
        /// </summary>
        public override string Name => "FirstStepCommissioningVerificationViewModel" + _nextEvent?.Target?.GetType().Name;

        public override string Title => "FirstStepCommissioningVerificationViewModel";

        public override void Awake()
        {
        }

        public override void Initialize()
        {
            
        }
        /// <summary>
        /// Asks the device handler directly, so each call reflects the connection state at that
        /// moment.
        /// </summary>
        public bool SecurityCheckPassed() 
        {
            return _deviceHandler.IsConnected();
        }
        public override void OnExit()
        {
        }
    }
}
