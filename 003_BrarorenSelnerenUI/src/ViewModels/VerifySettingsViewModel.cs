/*
 * Popup content shown after a settings save. It holds the success flag, the list of edited
 * settings to display, and the success and failure titles. SetSaveStatus is the entry point: on
 * success it closes the popup after three seconds and runs an optional follow-up action. On
 * failure the popup stays open until GoBackToSettingCommand closes it. Popup visibility is
 * controlled through the MainWindowViewModel resolved from the service provider.
 */
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.DTOs;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using Braroren.Selneren.Common;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.ViewModels
{
    public class VerifySettingsViewModel : BaseViewModel
    {
        #region Private Fields
        private IEnumerable<EditedSetting> _settingsChanged;
        private ICommand _goBackToSettingCommand;
        private bool _isSaveSuccessfull;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private string _name;
        private string _title;
        private string _titleSuccessful;
        private string _titleFail;
        #endregion

        #region Public Properties
        public IEnumerable<EditedSetting> SettingsChanged
        {
            get => _settingsChanged;
            set
            {
                _settingsChanged = value;
                OnPropertyChanged(nameof(SettingsChanged));
            }
        }

        public ICommand GoBackToSettingCommand
        {
            get
            {
                return _goBackToSettingCommand;
            }
            set
            {
                _goBackToSettingCommand = value;
                OnPropertyChanged(nameof(GoBackToSettingCommand));
            }
        }
        public override string Name => _name;
        public override string Title => _title;

        public string TitleSuccessful
        {
            get => _titleSuccessful;
            set
            {
                    _titleSuccessful = value;
                    OnPropertyChanged(nameof(TitleSuccessful));
            }
        }

        public string TitleFail
        {
            get => _titleFail;
            set
            {
                    _titleFail = value;
                    OnPropertyChanged(nameof(TitleFail));
            }
        }

        public bool IsSaveSuccessfull
        {
            get
            {
                return _isSaveSuccessfull;
            }
            set
            {
                _isSaveSuccessfull = value;
                OnPropertyChanged(nameof(IsSaveSuccessfull));
            }
        }
        #endregion

        public VerifySettingsViewModel(string titleSuccessfulToDisplay = null, string titleFailToDisplay = null)
        {
            GoBackToSettingCommand = new RelayCommand(x => GoBackToSettingClick());
            var servicesProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = servicesProvider.GetRequiredService<MainWindowViewModel>();
            // Default titles come from application resources. FindResource throws if a key is
            // missing, and appending an empty string turns the found object into a string.
            TitleSuccessful = Application.Current.FindResource("SettingsSuccessfullyChanged") + "";
            TitleFail = Application.Current.FindResource("SettingsFailedToBeChanged") + "";
            _name = "VerifySettingsViewModel";
            _title = "VerifySettingsViewModel";

            // Custom titles also replace Name and Title. When both are given, the failure title
            // wins: "Saved" and "Not saved" give Name "Not saved".
            if (!string.IsNullOrEmpty(titleSuccessfulToDisplay))
            {
                TitleSuccessful = titleSuccessfulToDisplay;
                _name = titleSuccessfulToDisplay;
                _title = titleSuccessfulToDisplay;
            }
            if (!string.IsNullOrEmpty(titleFailToDisplay))
            {
                TitleFail = titleFailToDisplay;
                _name = titleFailToDisplay;
                _title = titleFailToDisplay;
            }
        }

        public override void Initialize()
        {
        }

        public void SetSaveStatus(bool isSuccessful, IList<EditedSetting> settings = null, Action afterSaveAction = null)
        {
            IsSaveSuccessfull = isSuccessful;
            // SettingsChanged is null when no list is passed.
            SettingsChanged = settings;
            if (IsSaveSuccessfull)
            {
                // One-shot timer: the tick stops the timer first, so hiding the popup and running
                // the follow-up happen once. The tick runs on the dispatcher of the thread that
                // calls this method.
                var timer = new DispatcherTimer();
                timer.Tick += (sender, e) =>
                {
                    timer.Stop();
                    _mainWindowViewModel.ChangePopUpVisibility(false);
                    if (afterSaveAction != null)
                    {
                        // afterSaveAction runs only after a successful save, and only once the
                        // popup is hidden. A failed save never calls it.
                        afterSaveAction();
                    }
                };
                timer.Interval = new TimeSpan(0, 0, 3);
                timer.Start();
            }
        }

        private void GoBackToSettingClick()
        {
            // Hides the popup at once, without waiting for the success timer. A timer still
            // pending from a successful save will hide it again and run the follow-up.
            _mainWindowViewModel.ChangePopUpVisibility(false);
        }

        public override void Awake()
        {
        }

        public override void OnExit()
        {
        }
    }
}
