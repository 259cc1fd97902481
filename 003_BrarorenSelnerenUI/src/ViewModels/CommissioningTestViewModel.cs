/*
 * Drives the commissioning page that asks a yes/no question through two radio buttons bound to
 * RadioButtonYesResult and RadioButtonNoResult. Next with "yes" opens an
 * AdvertiseBeforeTestViewModel popup on the shared MainWindowViewModel, and that popup later calls
 * back GoNextClicked to reach the second test page. Next with "no" goes straight to the trip page,
 * and Back returns to device settings. Initialize clears both answers, so each visit starts with
 * nothing selected and Next does nothing until one is chosen.
 */
using System;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Braroren.Selneren.UI.Helpers;
using Braroren.Selneren.Bll;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using System.Windows.Input;
using Braroren.Selneren.Common.DTOs.Enums;
using System.Windows.Controls;
using Braroren.Selneren.Common.Interfaces.Helpers;
using Braroren.Selneren.UI.Constants;

namespace Braroren.Selneren.UI.ViewModels
{
    public class CommissioningTestViewModel : BaseViewModel
    {
        public ICommand NextClickedEvent { get; set; }

        bool _yesResult;
        /// <summary>
        /// The setter raises a change notification on every assignment, even when the value is the
        /// same.
        /// </summary>
        public bool RadioButtonYesResult
        {
            get => _yesResult;
            set
            {
                _yesResult = value;
                OnPropertyChanged(nameof(RadioButtonYesResult));
            }
        }

        bool _noResult;
        public bool RadioButtonNoResult
        {
            get => _noResult;
            set
            {
                _noResult = value;
                OnPropertyChanged(nameof(RadioButtonNoResult));
            }
        }
        private bool _firstTestScreenVisibility;
        public bool FirstTestScreenVisibility
        {
            get => _firstTestScreenVisibility;
            set
            {
                _firstTestScreenVisibility = value;
                OnPropertyChanged(nameof(FirstTestScreenVisibility));
            }
        }
        readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// The main window view model comes from the static DependencyInjection.ServiceProvider;
        /// GetRequiredService throws if it is not registered.
        /// </summary>
        public CommissioningTestViewModel()
        {
            IServiceProvider serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            NavigateBack = new RelayCommand(OnNavigateBack);
            NextClickedEvent = new RelayCommand((x) => OnNextClicked());
            RadioButtonNoResult = false;
            RadioButtonYesResult = false;
        }

        /// <summary>
        /// Each answer is checked on its own, so if both flags were true both branches would run,
        /// and if neither is true nothing happens.
        /// </summary>
        void OnNextClicked()
        {
            // The cast throws if ChangePopUp returns anything other than an
            // AdvertiseBeforeTestViewModel. Navigation to the second test page is deferred until
            // that popup invokes GoNextClicked.
            if (RadioButtonYesResult)
            {
                ((AdvertiseBeforeTestViewModel)_mainWindowViewModel.ChangePopUp(new AdvertiseBeforeTestViewModel(), true, true)).SetGoNextAction(GoNextClicked);
                // ChangePopUpVisibility is used in these files both to show and to hide the popup,
                // so it is only called when the popup is not already visible.
                if (!_mainWindowViewModel.PopUpVisibility)
                {
                    _mainWindowViewModel.ChangePopUpVisibility();
                }
                    
             }
            if (RadioButtonNoResult)
                    NavigateEvent(CommissioningNavigationPage.CommissioningTripPage);           
        }
        /// <summary>
        /// Public so it can be passed to the popup as its go-next action.
        /// </summary>
        public void GoNextClicked()
        {
            NavigateEvent(CommissioningNavigationPage.CommissioningTestSecondPage);
        }

        private void OnNavigateBack(object obj)
        {
            NavigateEvent(CommissioningNavigationPage.CommissioningDeviceSettingsPage);
        }
        public ICommand NavigateBack { get; set; }
        public override string Name => "CommissioningTestViewModel";

        public override string Title => "CommissioningTestViewModel";

        /// <summary>
        /// Clears both answers every time the page is entered, so a previous choice cannot carry
        /// over.
        /// </summary>
        public override void Initialize()
        {
            RadioButtonYesResult = false;
            RadioButtonNoResult = false;
        }
        public override void Awake()
        {
        }
        public override void OnExit()
        {
        }
    }
}
