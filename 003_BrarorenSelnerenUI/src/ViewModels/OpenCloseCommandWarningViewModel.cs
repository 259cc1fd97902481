/*
 * Backs a warning pop-up about open and close accessories with two answers. "Mounted" only asks
 * the main window view model to change pop-up visibility. "Missing" runs the action given at
 * construction and leaves the pop-up visibility to that action. The action is fixed for the
 * instance's lifetime and invoked without a null check, so it must be non-null.
 */
using System;
using Braroren.Selneren.Common.Dependency;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class OpenCloseCommandWarningViewModel : BaseViewModel
    {
        private ICommand _accessoriesMountedCommand;
        private ICommand _accessoriesMissingCommand;
        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Readonly, so the response to a missing-accessory answer cannot change after
        /// construction.
        /// </summary>
        private readonly Action _accessoriesMissing;

        public ICommand AccessoriesMountedCommand
        {
            get => _accessoriesMountedCommand;
            set
            {
                _accessoriesMountedCommand = value;
                OnPropertyChanged(nameof(AccessoriesMountedCommand));
            }
        }
        public ICommand AccessoriesMissingCommand
        {
            get => _accessoriesMissingCommand;
            set
            {
                _accessoriesMissingCommand = value;
                OnPropertyChanged(nameof(AccessoriesMissingCommand));
            }
        }

        public override string Name => "OpenCloseCommandWarningViewModel";

        public override string Title => "OpenCloseCommandWarningViewModel";

        public OpenCloseCommandWarningViewModel(Action accessoriesMissing)
        {
            AccessoriesMissingCommand = new RelayCommand(x =>
            {
                AccessoriesMissingCommandClick();
            });
            AccessoriesMountedCommand = new RelayCommand(x =>
            {
                AccessoriesMountedClick();
            });
            var _serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();

            _accessoriesMissing = accessoriesMissing;
        }

        public override void Initialize()
        {
        }
        /// <summary>
        /// Does not touch pop-up visibility itself; whatever happens next is up to the supplied
        /// action.
        /// </summary>
        private void AccessoriesMissingCommandClick()
        {
            _accessoriesMissing.Invoke();
        }
        /// <summary>
        /// Changes pop-up visibility only; no caller callback runs for this answer.
        /// </summary>
        private void AccessoriesMountedClick()
        {
            _mainWindowViewModel.ChangePopUpVisibility();
        }
        public override void Awake()
        {
        }

        public override void OnExit()
        {
        }
    }
}
