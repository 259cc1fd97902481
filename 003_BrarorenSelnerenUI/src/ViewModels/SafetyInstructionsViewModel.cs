/*
 * Confirmation screen shown before the main UI, with two checkbox states and a Confirm command. On
 * confirm, the screen asks the data service for a pending software update. It opens the update
 * window when one exists and the user's update option is off; otherwise it builds and shows the
 * main window with a home page. It then raises its own close request through ICloseable. Nothing
 * in this class reads the checkbox values or sets a CanExecute condition, so Confirm works
 * regardless of them.
 */
using System.Windows.Input;
using Braroren.Selneren.Bll.Implementations.Updater;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.Helpers;
using Braroren.Selneren.UI.Views;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class SafetyInstructionsViewModel : BaseViewModel, ICloseable
    {
        private ICommand _confirmButtonCommand;
        private ICommand _popUpButtonCommand;
        private bool _popUpVisibility;
        private bool _readAndUnderstoodIsCheck;
        private bool _professionalAuthorisedIsCheck;

        public ICommand ConfirmButtonCommand
        {
            get => _confirmButtonCommand;
            set
            {
                _confirmButtonCommand = value;
                OnPropertyChanged(nameof(ConfirmButtonCommand));
            }
        }

        public ICommand PopUpButtonCommand
        {
            get => _popUpButtonCommand;
            set
            {
                _popUpButtonCommand = value;
                OnPropertyChanged(nameof(PopUpButtonCommand));
            }
        }

        public bool PopUpVisibility
        {
            get => _popUpVisibility;
            set
            {
                _popUpVisibility = value;
                OnPropertyChanged(nameof(PopUpVisibility));
            }
        }

        public bool ReadAndUnderstoodIsCheck
        {
            get => _readAndUnderstoodIsCheck;
            set
            {
                _readAndUnderstoodIsCheck = value;
                OnPropertyChanged(nameof(ReadAndUnderstoodIsCheck));
            }
        }

        public bool ProfessionalAuthorisedIsCheck
        {
            get => _professionalAuthorisedIsCheck;
            set
            {
                _professionalAuthorisedIsCheck = value;
                OnPropertyChanged(nameof(ProfessionalAuthorisedIsCheck));
            }
        }

        public override string Name => "SafetyInstructionsViewModel";

        public override string Title => "SafetyInstructionsViewModel";

        public override void Initialize()
        {
        }

        public SafetyInstructionsViewModel()
        {
            ConfirmButtonCommand = new RelayCommand((x) => ConfirmClick());
        }

        private void ConfirmClick()
        {
            var serviceProvider = DependencyInjection.ServiceProvider;
            var dataService = serviceProvider.GetRequiredService<IDataService>();
            UpdateFileSerializable updateFile = dataService.SoftwareUpdateProcess();
            // The update window appears only when both hold: the user's update option is false and
            // SoftwareUpdateProcess returned a file. Either condition failing leads to the main
            // window instead.
            if (!ConstantsProperties.UserSoftwareUpdateOption && updateFile is not null)
            {
                var updateSoftwareWindow = new UpdateSoftwareWindow(new UpdateSoftwareWindowViewModel(updateFile));
                updateSoftwareWindow.Show();
            }
            else
            {
                // The home page is added to PageViewModels and made current before Show, so the
                // window displays it on first render. Awake is called only after the window is
                // visible.
                var mainWindowVm = serviceProvider.GetRequiredService<MainWindowViewModel>();
                var mainWindow = new MainWindow(mainWindowVm);
                var homePageViewModel = new HomePageViewModel(mainWindowVm, true);
                mainWindowVm.PageViewModels.Add(homePageViewModel);
                mainWindowVm.CurrentPageViewModel = homePageViewModel;
                mainWindow.Show();
                mainWindowVm.Awake();
            }

            // Runs after the next window has been shown, so this screen closes only once its
            // replacement exists.
            RaiseCloseRequest();
        }

        public override void Awake()
        {
            return;
        }

        public override void OnExit()
        {
            return;
        }
    }
}
