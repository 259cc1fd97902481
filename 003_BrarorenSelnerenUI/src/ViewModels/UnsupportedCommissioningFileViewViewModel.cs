/*
 * Backs the pop-up shown for a commissioning file that isn't supported, with a single OK action.
 * OK hides the pop-up through the main window view model. It then calls the back callback given to
 * the constructor with the page key "CommissioningFirstPage". Awake, Initialize and OnExit do
 * nothing.
 */
using System;
using System.Windows.Input;
using Braroren.Selneren.Common.Dependency;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class UnsupportedCommissioningFileViewViewModel : BaseViewModel
    {
        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Called with a page key string as its object argument; it is stored as given, without a
        /// check.
        /// </summary>
        private readonly Action<Object> _backEvent;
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

        public UnsupportedCommissioningFileViewViewModel(Action<Object> backEvent)
        {
            _backEvent = backEvent;

            CloseFromOkCommand = new RelayCommand((x) => { ClosePopUp(); }, null);

            var serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
        }

        private void ClosePopUp()
        {
            _mainWindowViewModel.ChangePopUpVisibility();
            _backEvent("CommissioningFirstPage");
        }

        public override string Name { get => "UnsupportedCommissioningFileViewViewModel"; }
        public override string Title { get => "UnsupportedCommissioningFileViewViewModel"; }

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
