/*
 * Pop-up for editing a user timestamp on the device. SetTimestampUser fills the editable text from
 * a DateTime and hides any error. Save parses the text and rejects unparsable input or dates after
 * 1 January 2136 with a localized message, leaving the pop-up open. Otherwise it sends the whole
 * seconds elapsed since 1 January 2000 to the device handler and hides the pop-up. Both close
 * commands only hide the pop-up, without saving.
 */
using System;
using System.Windows.Input;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.Interfaces.Providers;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class ChangeTimestampUserValueViewModel : BaseViewModel
    {
        private string _timestampUser;
        private string _errorMessage;
        private bool _wrongFormatVisibility;
        private readonly IDeviceHandler _deviceHandler;
        private readonly ITextProvider _textProvider;
        /// <summary>
        /// Zero point of the seconds count sent to the device.
        /// </summary>
        private readonly DateTime _origin;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private ICommand _closeFromOkCommand;
        private ICommand _closeFromXCommand;
        private ICommand _saveCommand;

        public ICommand CloseFromOkCommand
        {
            get
            {
                return _closeFromOkCommand;
            }
            set
            {
                _closeFromOkCommand = value;
                OnPropertyChanged(nameof(CloseFromOkCommand));
            }
        }

        public ICommand CloseFromXCommand
        {
            get
            {
                return _closeFromXCommand;
            }
            set
            {
                _closeFromXCommand = value;
                OnPropertyChanged(nameof(CloseFromXCommand));
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return _saveCommand;
            }
            set
            {
                _saveCommand = value;
                OnPropertyChanged(nameof(SaveCommand));
            }
        }

        public string TimestampUser
        {
            get
            {
                return _timestampUser;
            }
            set
            {
                _timestampUser = value;
                OnPropertyChanged(nameof(TimestampUser));
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        public bool WrongFormatVisibility
        {
            get
            {
                return _wrongFormatVisibility;
            }
            set
            {
                _wrongFormatVisibility = value;
                OnPropertyChanged(nameof(WrongFormatVisibility));
            }
        }

        public override string Name => nameof(ChangeTimestampUserValueViewModel);

        public override string Title => nameof(ChangeTimestampUserValueViewModel);

        public ChangeTimestampUserValueViewModel(ITextProvider textProvider)
        {
            CloseFromOkCommand = new RelayCommand(x => ClosePopUp());
            CloseFromXCommand = new RelayCommand(x => ClosePopUp());
            SaveCommand = new RelayCommand(x => SaveTimestampUser());
            _textProvider = textProvider;
            var serviceProvider = DependencyInjection.ServiceProvider;
            _deviceHandler = serviceProvider.GetRequiredService<IDeviceHandler>();
            _mainWindowViewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();
            _origin = new DateTime(2000, 1, 1, 0, 0, 0);
        }

        public override void Awake()
        {
        }

        public override void Initialize()
        {  
        }

        public override void OnExit()
        {
        }

        private void ClosePopUp()
        {
            _mainWindowViewModel.ChangePopUpVisibility();
        }

        public void SetTimestampUser(DateTime timestampUser)
        {
            // Formatted with the current culture, which is also the culture TryParse uses in
            // SaveTimestampUser, so the text round-trips under one culture.
            TimestampUser = timestampUser.ToString();
            WrongFormatVisibility = false;
        }

        private void SaveTimestampUser()
        {
            // Parsing uses the current culture. On failure the error text is shown and nothing is
            // sent.
            if (!DateTime.TryParse(TimestampUser, out var date))
            {
                ErrorMessage = _textProvider.GetText("WrongFormatDateTime");
                WrongFormatVisibility = true;

                return;
            }

            // Only dates strictly after midnight on 1 January 2136 are rejected; that instant
            // itself is accepted.
            if (date > new DateTime(2136, 1, 1, 0, 0, 0))
            {
                ErrorMessage = _textProvider.GetText("MaxDateError");
                WrongFormatVisibility = true;

                return;
            }

            // Worked example: 2000-01-02 00:00:00 minus the origin is one day, which gives 86400.
            // Dates before the origin give negative counts. Convert.ToInt64 rounds fractional
            // seconds to the nearest whole number, with ties going to the even one.
            var difference = date - _origin;
            var convertedTimestampUser = Convert.ToInt64(difference.TotalSeconds);
            _deviceHandler.EditTimestampUser(convertedTimestampUser);
            // The pop-up closes only after a successful send; both error paths return earlier.
            _mainWindowViewModel.ChangePopUpVisibility();
        }
    }
}
