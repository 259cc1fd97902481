using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using NLog;
using System.Windows;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels.Commands
{
    /// <summary>
    /// Success screen after an open or close. Its text is derived from the breaker state reread
    /// after the command.
    /// </summary>
    public class CommandsOpenCloseSuccessfulViewModel : BaseViewModel
    {
        /// <summary>
        /// Navigate back button command.
        /// </summary>
        public ICommand NavigateBack { get; set; }

        /// <summary>
        /// Navigate next button command.
        /// </summary>
        public ICommand NavigateNext { get; set; }

        /// <summary>
        /// Class constructor.
        /// </summary>
        public CommandsOpenCloseSuccessfulViewModel()
        {
            NavigateBack = new RelayCommand(OnNavigateBack);
            NavigateNext = new RelayCommand((x) => OnNavigateNext());
        }

        /// <summary>
        /// The label depends on whether commissioning is selected, but both labels lead to the same
        /// starting page.
        /// </summary>
        public string NextButtonText =>
            ConstantsProperties.IsCommissioningSelected
                ? Application.Current.FindResource("Next").ToString()
                : Application.Current.FindResource("QuitBreakerTrip").ToString();
        
        /// <summary>
        /// Method executed upon the click of the "Navigate next" button.
        /// </summary>
        private void OnNavigateNext()
        {
            NavigateEvent.Invoke("CommandsStartingPage");
        }

        /// <summary>
        /// Method executed upon the click of the "Navigate back" button.
        /// </summary>
        /// <param name="obj">Unused.</param>
        private void OnNavigateBack(object obj)
        {
            NavigateEvent.Invoke("CommandOpenCloseStartCountdownPage");
        }
        
        public bool IsCommissioningSelected => ConstantsProperties.IsCommissioningSelected;

        /// <summary>
        /// Property getter override for the "Name" property.
        /// </summary>
        public override string Name => "CommandsOpenCloseSuccessfulViewModel";

        /// <summary>
        /// Property getter override for the "Title" property.
        /// </summary>
        public override string Title => "CommandsOpenCloseSuccessfulViewModel";

        /// <summary>
        /// Method executed upon the awake of the view.
        /// </summary>
        public override void Awake()
        {
        }

        /// <summary>
        /// The breaker has already changed state, so an open breaker means Open succeeded. This
        /// mapping is the reverse of the countdown and failure screens.
        /// </summary>
        public string TitleText =>
            IsOpen ? Application.Current.FindResource("OpenCommand").ToString() :
                Application.Current.FindResource("CloseCommand").ToString();

        /// <summary>
        /// A closed breaker reports closed and an open one reports opened.
        /// </summary>
        public string SuccessText => !IsOpen
            ? Application.Current.FindResource("TheBreakerIsClosed").ToString()
            : Application.Current.FindResource("TheBreakerIsOpened").ToString();

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Method executed on the initialization of the view.
        /// </summary>
        public override void Initialize()
        {
            var product = ConstantsProperties.GetProduct();
            // Read in Initialize, after the countdown has reread the breaker status.
            IsOpen = !product.BreakerStatus;
            OnPropertyChanged(nameof(TitleText));
            OnPropertyChanged(nameof(SuccessText));
        }

        /// <summary>
        /// Method executed on the deinitialization of the view.
        /// </summary>
        public override void OnExit()
        {
        }
    }
}
