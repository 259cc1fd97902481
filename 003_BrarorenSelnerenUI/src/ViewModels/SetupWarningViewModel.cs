/*
 * Backs a setup warning pop-up with a single OK action. Pressing OK hides the pop-up through the
 * main window view model. It then calls the navigation callback given to the constructor with the
 * page key "CommissioningProjectLocationPage". Awake, Initialize and OnExit do nothing.
 */
using System;
using System.Windows.Input;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SetupWarningViewModel : BaseViewModel
    {
        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Receives a page key string as its object argument and is stored as given.
        /// </summary>
        private readonly Action<Object> _goNextEvent;
        private ICommand _closeFromOkCommand;

        public ICommand CloseFromOkCommand
        {
            get => _closeFromOkCommand;
            set
            {
                _closeFromOkCommand = value;
                OnPropertyChanged("CloseFromOkCommand");
            }
        }

        public SetupWarningViewModel(Action<Object> navigateEvent)
        {
            _goNextEvent = navigateEvent;

            CloseFromOkCommand = new RelayCommand((x) => { ClosePopUp(); }, null);

            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
        }

        private void ClosePopUp()
        {
            _mainWindowViewModel.ChangePopUpVisibility();
            _goNextEvent("CommissioningProjectLocationPage");
        }

        public override string Name { get => "SetupWarningViewModel"; }
        public override string Title { get => "SetupWarningViewModel"; }

        public override void Awake()
        {

        }

        public override void Initialize()
        {

        }

        public override void OnExit()
        {

        }
    }
}
