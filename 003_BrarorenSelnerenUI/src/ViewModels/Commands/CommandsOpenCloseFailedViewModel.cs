using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using NLog;
using System.Windows;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels.Commands
{
    /// <summary>
    /// Failure screen after an open or close attempt. The titles are derived from the breaker
    /// status reread when this screen is initialized.
    /// </summary>
    public class CommandsOpenCloseFailedViewModel : BaseViewModel
    {
        /// <summary>
        /// Start procedure again button command.
        /// </summary>
        public ICommand StartProcedureAgainCommand { get; set; }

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
        public CommandsOpenCloseFailedViewModel()
        {
            NavigateBack = new RelayCommand(OnNavigateBack);
            StartProcedureAgainCommand = new RelayCommand((x) => StartProcedureAgain());
            CancelCommand = new RelayCommand(OnCancel);
        }

        /// <summary>
        /// Method executed upon the click of the start procedure again button.
        /// </summary>
        private void StartProcedureAgain()
        {
            NavigateEvent.Invoke("CommandsOpenClosePage");
        }

        /// <summary>
        /// The breaker did not move, so IsOpen is still the state before the command, and an open
        /// breaker means Close failed.
        /// </summary>
        public string TitleText =>
            IsOpen ? Application.Current.FindResource("CloseCommand").ToString() :
                Application.Current.FindResource("OpenCommand").ToString();

        /// <summary>
        /// Open still means a failed close gives "not closed", and closed still means a failed open
        /// gives "not opened".
        /// </summary>
        public string FailureText => IsOpen
            ? Application.Current.FindResource("BreakerNotClosed").ToString()
            : Application.Current.FindResource("BreakerNotOpened").ToString();

        /// <summary>
        /// Method executed upon the click of the "Navigate back" button.
        /// </summary>
        /// <param name="obj">Unused.</param>
        private void OnNavigateBack(object obj)
        {
            NavigateEvent.Invoke("CommandOpenCloseStartCountdownPage");
        }

        /// <summary>
        /// Cancel leaves the command flow for the starting page instead of going back to the
        /// countdown.
        /// </summary>
        private void OnCancel(object obj)
        {
            NavigateEvent.Invoke("CommandsStartingPage");
        }
        /// <summary>
        /// Property getter override for the "Name" property.
        /// </summary>
        public override string Name => "CommandsOpenCloseFailedViewModel";

        /// <summary>
        /// Property getter override for the "Title" property.
        /// </summary>
        public override string Title => "CommandsOpenCloseFailedViewModel";

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Method executed upon the awake of the view.
        /// </summary>
        public override void Awake()
        {
        }

        /// <summary>
        /// Method executed on the initialization of the view.
        /// </summary>
        public override void Initialize()
        {
            var product = ConstantsProperties.GetProduct();
            IsOpen = !product.BreakerStatus;
            // IsOpen has no notifying setter, so the derived texts are raised here instead.
            OnPropertyChanged(nameof(TitleText));
            OnPropertyChanged(nameof(FailureText));
        }

        /// <summary>
        /// Method executed on the deinitialization of the view.
        /// </summary>
        public override void OnExit()
        {
        }
    }
}
