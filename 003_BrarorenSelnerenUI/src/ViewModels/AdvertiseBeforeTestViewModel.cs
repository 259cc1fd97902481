/*
 * Shows a pop-up before a test and decides which of two instruction texts to display, based on the
 * breaker status read from the device. Initialize runs from the constructor, so every service it
 * uses has to be resolved first. Closing always hides the pop-up. It then runs the stored go-next
 * action only when the development workaround is on or the breaker status is false. That action
 * must be set through SetGoNextAction before Close is clicked, because CloseClick invokes the
 * stored action directly.
 */
using System;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.Interfaces.Helpers;
using Braroren.Selneren.UI.Interfaces.Providers;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class AdvertiseBeforeTestViewModel : BaseViewModel
    {
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly IDeviceHandler _deviceHandler;
        private Action _goNext;
        private readonly IDeveloperHelper _developerHelper;
        private bool _keepOpenTextVisibility;
        private bool _turnOpenTextVisibilty;

        public bool PortStateAX { get; set; }

        public AdvertiseBeforeTestViewModel()
        {
            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();
            CloseCommand = new RelayCommand(x => CloseClick());
            // Resolved before Initialize is called on the next line, because Initialize reads
            // DevelopmentWorkaroundEnabled.
            _developerHelper = serviceProvider.GetRequiredService<IDeveloperHelper>();
            Initialize();
        }

        public void SetGoNextAction(Action goNext)
        {
            GoNext = goNext;
        }

        public Action GoNext
        {
            get
            {
                return _goNext;
            }
            set
            {
                _goNext = value;
                OnPropertyChanged(nameof(GoNext));
            }
        }

        public System.Windows.Input.ICommand CloseCommand { get; set; }

        public bool KeepOpenTextVisibility
        {
            get
            {
                return _keepOpenTextVisibility;
            }
            set
            {
                _keepOpenTextVisibility = value;
                OnPropertyChanged(nameof(KeepOpenTextVisibility));
            }
        }

        public bool TurnOpenTextVisibilty
        {
            get
            {
                return _turnOpenTextVisibilty;
            }
            set
            {
                _turnOpenTextVisibilty = value;
                OnPropertyChanged(nameof(TurnOpenTextVisibilty));
            }
        }

        private void CloseClick()
        {
            _mainWindowViewModel.ChangePopUpVisibility();
            // Advancing matches the cases where Initialize showed the keep-open text. When the
            // turn-open text is shown (breaker status true, no workaround), closing only hides the
            // pop-up.
            if (_developerHelper.DevelopmentWorkaroundEnabled||!PortStateAX)
            {
                _goNext();
            }
        }

        public override string Name => nameof(AdvertiseBeforeTestViewModel);

        public override string Title => nameof(AdvertiseBeforeTestViewModel);

        public override void Awake()
        {
        }

        public override void Initialize()
        {
            // Both flags are cleared first, so after the branches below exactly one of them is
            // true.
            TurnOpenTextVisibilty = false;
            KeepOpenTextVisibility = false;
            // The device read is issued before the product's BreakerStatus is copied into
            // PortStateAX.
            _deviceHandler.ReadBreakerStatus();
            PortStateAX = ConstantsProperties.GetProduct().BreakerStatus;

            // The workaround outranks the breaker status: with it on, the keep-open text shows
            // whatever PortStateAX holds.
            if (_developerHelper.DevelopmentWorkaroundEnabled)
            {
                KeepOpenTextVisibility = true;
                return;
            }
            if (PortStateAX)
            {
                TurnOpenTextVisibilty = true;
                return;
            }
            KeepOpenTextVisibility = true;
            
        }

        public override void OnExit()
        {
        }
    }
}
