using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using NLog;
using System.Windows;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels.Commands
{
    /// <summary>
    /// Screen shown before the open or close countdown starts; its title names the action that will
    /// be performed.
    /// </summary>
    public class CommandOpenCloseStartCountdownViewModel : BaseViewModel
    {
        /// <summary>
        /// Navigate back button command.
        /// </summary>
        public ICommand NavigateBack { get; set; }

        /// <summary>
        /// Start countdown click command.
        /// </summary>
        public ICommand StartCountdown { get; set; }

        /// <summary>
        /// Class constructor.
        /// </summary>
        public CommandOpenCloseStartCountdownViewModel()
        {
            NavigateBack = new RelayCommand(OnNavigateBack);
            StartCountdown = new RelayCommand((x) => OnStartCountdown());
        }

        /// <summary>
        /// Method executed upon the click of the "Start countdown" button.
        /// </summary>
        private void OnStartCountdown()
        {
            NavigateEvent.Invoke("CommandsOpenCloseCountdownPage");
        }

        /// <summary>
        /// Method executed upon the click of the "Navigate back" button.
        /// </summary>
        /// <param name="obj">Unused.</param>
        private void OnNavigateBack(object obj)
        {
            NavigateEvent.Invoke("CommandsOpenClosePage");
        }

        /// <summary>
        /// Property getter override for the "Name" property.
        /// </summary>
        public override string Name => "CommandOpenCloseStartCountdownViewModel";

        /// <summary>
        /// Property getter override for the "Title" property.
        /// </summary>
        public override string Title => "CommandOpenCloseStartCountdownViewModel";

        /// <summary>
        /// Method executed upon the awake of the view.
        /// </summary>
        public override void Awake()
        {
        }

        /// <summary>
        /// An open breaker gets the close title and a closed breaker gets the open title, because
        /// the command reverses the current state.
        /// </summary>
        public string TitleText =>
            IsOpen ? Application.Current.FindResource("CloseCommand").ToString() :
                Application.Current.FindResource("OpenCommand").ToString();

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Method executed on the initialization of the view.
        /// </summary>
        public override void Initialize()
        {
            var product = ConstantsProperties.GetProduct();
            // BreakerStatus true means closed, so IsOpen is its inverse. The value is read from
            // the cached product, not from the device.
            IsOpen = !product.BreakerStatus;
            // IsOpen has no notifying setter, so both it and the derived title are raised here by
            // hand.
            OnPropertyChanged(nameof(IsOpen));
            OnPropertyChanged(nameof(TitleText));
        }

        /// <summary>
        /// Method executed on the deinitialization of the view.
        /// </summary>
        public override void OnExit()
        {
        }
    }
}
