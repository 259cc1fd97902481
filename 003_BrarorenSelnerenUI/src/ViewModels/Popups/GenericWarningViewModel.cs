/*
 * Backs a confirmation popup that lists the settings a page has changed and lets the user go back
 * or keep them. Initialize copies the page's SettingsChanged into an observable collection for
 * binding. Going back only runs the caller's cancel action. Keeping swaps the popup content to a
 * new TChangedViewModel and makes it visible, and five seconds later runs the caller's save action
 * and hides the popup. Subclasses fix the three type arguments and the names.
 */
using Braroren.Selneren.UI.Helpers;
using Braroren.Selneren.UI.Interfaces.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.ViewModels.Popups
{
    /// <summary>
    /// TViewModelType supplies the changed entries, TSettingsType is one entry, and
    /// TChangedViewModel is the page shown while saving; that page is created by
    /// Activator.CreateInstance, so it needs a public parameterless constructor.
    /// </summary>
    public class GenericWarningViewModel<TViewModelType, TSettingsType,TChangedViewModel> : BaseViewModel
        where TViewModelType : IViewModelWithChangedSettings<TSettingsType>
        where TChangedViewModel :IPageViewModel
    {
        private readonly TViewModelType _settingsViewModel;
        private ICommand _goBackToSettingCommand;
        private ICommand _keepThisCommand;
        /// <summary>
        /// The caller supplies both actions; this class only chooses when each runs, not what
        /// saving or cancelling does.
        /// </summary>
        private readonly Action _saveDeviceSettings;
        private readonly Action _cancelAction;
        private readonly MainWindowViewModel _mainWindowViewModel;




        /// <summary>
        /// Protected, so only the concrete warning popups build it; both commands are created here
        /// once and stay bound for the popup's lifetime.
        /// </summary>
        protected GenericWarningViewModel(MainWindowViewModel mainWindowViewModel, TViewModelType settingsViewModel, Action saveDeviceSettings, Action cancelAction)
        {
            _mainWindowViewModel = mainWindowViewModel;
            _settingsViewModel = settingsViewModel;
            _saveDeviceSettings = saveDeviceSettings;
            _cancelAction = cancelAction;
            KeepThisCommand = new RelayCommand(x => KeepThisClick());
            GoBackToSettingCommand = new RelayCommand(x => GoBackToSettingClick());
        }

        /// <summary>
        /// nameof on a type parameter yields the parameter's own name, the text TViewModelType, not
        /// the bound type's name; both subclasses override these.
        /// </summary>
        public override string Name => nameof(TViewModelType);
        public override string Title => nameof(TViewModelType);

        private void GoBackToSettingClick()
        {
            // Only the caller's action runs; any change of popup or page on cancel has to happen
            // inside it.
            _cancelAction();
        }

        #region Public Properties

        public ICommand GoBackToSettingCommand
        {
            get => this._goBackToSettingCommand;
            set
            {
                this._goBackToSettingCommand = value;
                this.OnPropertyChanged(nameof(GoBackToSettingCommand));
            }
        }

        public ICommand KeepThisCommand
        {
            get => _keepThisCommand;
            set
            {
                _keepThisCommand = value;
                OnPropertyChanged(nameof(KeepThisCommand));
            }
        }

        #endregion




        #region Settings Collections

        private IEnumerable<TSettingsType> _settingsChanged;
        public IEnumerable<TSettingsType> SettingsChanged
        {
            get => _settingsChanged;
            set
            {
                _settingsChanged = value;
                OnPropertyChanged(nameof(SettingsChanged));
            }
        }

        #endregion
        private void KeepThisClick()
        {
            // The timer is local and reached only through the closure, so each click starts its
            // own countdown.
            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += (a, c) =>
            {
                // Runs on the dispatcher thread when the tick fires, five seconds after the click;
                // stopping right after means the save runs once before the popup is hidden.
                _saveDeviceSettings();
                dispatcherTimer.Stop();

                _mainWindowViewModel.ChangePopUpVisibility(false);

            };
            dispatcherTimer.Interval = new TimeSpan(0, 0, 5);


            // Replaces this popup's content with a fresh TChangedViewModel before the countdown
            // starts.
            _mainWindowViewModel.ChangePopUp((IPageViewModel)Activator.CreateInstance(typeof(TChangedViewModel)), true, true);
            // ChangePopUpVisibility is called only when the popup is hidden, so an already visible
            // popup is left as it is.
            if (!_mainWindowViewModel.PopUpVisibility)
            {
                _mainWindowViewModel.ChangePopUpVisibility();
            }
            dispatcherTimer.Start();
        }


        public override void Initialize()
        {   
            var settingsViewModel =_settingsViewModel ;

            // Copies the page's entries as they are now; later edits on the page are not seen, and
            // a null SettingsChanged makes the ObservableCollection constructor throw.
            SettingsChanged = new ObservableCollection<TSettingsType>(settingsViewModel.SettingsChanged);

        }

        public override void Awake()
        {
        }

        public override void OnExit()
        {
        }


    }

}
