/*
 * Pop-up with a close command that invokes an action supplied by the caller, plus two
 * text-visibility flags that bind to the view. The owner sets both flags together through
 * SetTextVisibility.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels
{
    public class DeleteProfileBPopupViewModel : BaseViewModel, INotifyPropertyChanged
    {
        private readonly Action _closeAction;

        public ICommand CloseCommand { get; set; }


        private bool _isProfileBRunningTextVisible;

        public bool IsProfileBRunningTextVisible
        {
            get => _isProfileBRunningTextVisible;
            set
            {
                _isProfileBRunningTextVisible = value;
                OnPropertyChanged("IsProfileBRunningTextVisible");
            }
        }

        private bool _isDualSettingsActiveTextVisible;

        public bool IsDualSettingsActiveTextVisible
        {
            get => _isDualSettingsActiveTextVisible;
            set
            {
                _isDualSettingsActiveTextVisible = value;
                OnPropertyChanged("IsDualSettingsActiveTextVisible");
            }
        }


        /// <summary>
        /// closeAction must not be null. CloseClick invokes it directly, so a null action would
        /// throw NullReferenceException on the first close.
        /// </summary>
        public DeleteProfileBPopupViewModel(Action closeAction)
        {
            _closeAction = closeAction;
            CloseCommand = new RelayCommand(x => { CloseClick(); });
        }

        private void CloseClick()
        {
            _closeAction.Invoke();
        }

        #region ViewModelBase Implementation

        public override string Name => "DeleteProfileBPopupViewModel";
        public override string Title => "DeleteProfileBPopupViewModel";

        public override void Awake()
        {
        }

        public override void Initialize()
        {
        }

        public override void OnExit()
        {
        }
        /// <summary>
        /// Sets the dual-settings flag first and then the profile-B flag. Each assignment raises
        /// its own change notification, so bound views update once per flag.
        /// </summary>
        public void SetTextVisibility(bool isProfileBRunning, bool isDualSettingActiv)
        {
            IsDualSettingsActiveTextVisible = isDualSettingActiv;
            IsProfileBRunningTextVisible = isProfileBRunning;
        }

        #endregion
    }
}
