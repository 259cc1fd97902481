/*
 * Backs the factory reset pop-up: its reset command shows the delete animation with the
 * FactoryReset button option, starts a five-second dispatcher timer and then calls the device
 * handler's FactoryReset. When the timer ticks, the finish callback runs and null is passed to
 * ChangePopUpVisibility, while cancel and the close button only make that last call.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.ViewModels
{
    public class FactoryResetViewModel : BaseViewModel
    {
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly IDeviceHandler _deviceHandler;
        private ICommand _factoryResetCommand;
        /// <summary>
        /// Set through SetResetFinishedAction; if it is never set, the tick handler skips it.
        /// </summary>
        private Action _resetFinishedAction;
        private ICommand _cancelCommand;
        private ICommand _closeFromXCommand;

        public ICommand FactoryResetCommand
        {
            get => _factoryResetCommand; set
            {
                _factoryResetCommand = value;
                OnPropertyChanged(nameof(FactoryResetCommand));
            }
        }

        public ICommand CancelCommand
        {
            get => _cancelCommand; set
            {
                _cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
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
        public override string Name => nameof(FactoryResetViewModel);
        public override string Title => nameof(FactoryResetViewModel);

        public FactoryResetViewModel()
        {
            // The command parameter is ignored; cancel and the close button share ClosePopUp.
            FactoryResetCommand = new RelayCommand((x) => ResetOfCounters());
            CancelCommand = new RelayCommand((x) => ClosePopUp());
            CloseFromXCommand = new RelayCommand((y) => ClosePopUp());
            var diContainer = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = diContainer.GetRequiredService<MainWindowViewModel>();
            _deviceHandler = diContainer.GetRequiredService<IDeviceHandler>();
        }

        public override void Awake()
        {
        }

        public override void Initialize()
        {
        }

        public override void OnExit()
        {
        }

        public void SetResetFinishedAction(Action resetFinishedAction)
        {
            _resetFinishedAction = resetFinishedAction;
        }

        private void ClosePopUp() => _mainWindowViewModel.ChangePopUpVisibility(null);

        /// <summary>
        /// FactoryReset is called synchronously on the dispatcher thread after Start, so the Tick
        /// cannot run until it returns; if the reset takes more than five seconds, the tick fires
        /// right after it. Unlike the erase flow, no background task is awaited here.
        /// </summary>
        private void ResetOfCounters()
        {
            DispatcherTimer myDispatchTimer = new DispatcherTimer();
            myDispatchTimer.Tick += (sender, e) =>
            {
                // Stopping first makes this a one-shot timer.
                myDispatchTimer.Stop();
                _resetFinishedAction?.Invoke();
                _mainWindowViewModel.ChangePopUpVisibility(null);
            };
            myDispatchTimer.Interval = new TimeSpan(0, 0, 5);
            var deleteAnimationViewModel = _mainWindowViewModel.ChangePopUp(new DeleteAnimationViewModel(), true, true) as DeleteAnimationViewModel;
            deleteAnimationViewModel.SetButtonOption(ConfigurationResetAndEraseOption.FactoryReset);
            myDispatchTimer.Start();
            _deviceHandler.FactoryReset();
        }
    }
}
