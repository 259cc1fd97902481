/*
 * Backs a warning popup with two buttons. Skip runs the action registered through
 * SetSkipTestingAction and then closes the popup; continue only closes it. If no action was
 * registered, skip also just closes.
 */
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels
{
    public class TestingWarningPopUp : BaseViewModel
    {
        private readonly MainWindowViewModel _mainWindowViewModel;
        private Action _skipTestingAction;


        /// <summary>
        /// This public auto-property is the storage behind SkipTestCommand; setting it directly
        /// raises no change notification.
        /// </summary>
        public ICommand _skipTestCommand { get; set; }

        public ICommand SkipTestCommand
        {
            get => _skipTestCommand;
            set
            {
                _skipTestCommand = value;
                OnPropertyChanged(nameof(SkipTestCommand));
            }
        }

        public ICommand _continueCommand { get; set; }

        public ICommand ContinueCommand
        {
            get => _continueCommand;
            set
            {
                _continueCommand = value;
                OnPropertyChanged(nameof(ContinueCommand));
            }
        }

        public TestingWarningPopUp()
        {
            SkipTestCommand = new RelayCommand(x => SkipTestClick());
            ContinueCommand = new RelayCommand(x => ContinueClick());
            var provider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = provider.GetRequiredService<MainWindowViewModel>();
        }

        public void SetSkipTestingAction(Action skipTestingAction)
        {
            _skipTestingAction = skipTestingAction;
        }

        /// <summary>
        /// The action runs before the popup is hidden, so it can still see the popup state as it
        /// was when the button was pressed.
        /// </summary>
        private void SkipTestClick()
        {
            _skipTestingAction?.Invoke();
            ClosePopUp();
        }
        private void ContinueClick()
        {
            ClosePopUp();
        }
        private void ClosePopUp()
        {
            _mainWindowViewModel.ChangePopUpVisibility(null);
        }

        public override string Name => "TestingWarningPopUp";

        public override string Title => "TestingWarningPopUp";

        public override void Awake() { }

        public override void Initialize() { }

        public override void OnExit() { }
    }
}
