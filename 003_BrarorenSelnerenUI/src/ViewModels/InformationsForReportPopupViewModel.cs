/*
 * Backs the pop-up that collects the name and company details printed on a report. The constructor
 * wires the commands, resolves the main window view model, loads language options and asks the
 * data service to read the user information file. Each Awake refills the fields from the saved
 * report information, or from the current user profile when none exists. Viewing the report builds
 * a profile from the fields, stores it in ConstantsProperties, saves the file and then runs the
 * action set through SetGenerateReportAction. Cancel and X only change pop-up visibility, without
 * saving.
 */
using System;
using System.Windows.Input;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.UI.Helpers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Braroren.Selneren.UI.ViewModels
{
    public class InformationsForReportPopupViewModel : BaseViewModel
    {
        private ICommand _closeFromXCommand;
        private ICommand _cancelCommand;
        private readonly IDataService _dataService;
        private string _fullName;
        private string _companyName;
        private string _companyAddress;
        private string _city;
        private string _postalCode;
        private string _selectedCountry;
        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Set by the owner after construction; GenerateReport invokes it without a null check.
        /// </summary>
        private Action _generateReport;

        public ICommand ViewReportCommand { get; set; }

        public InformationsForReportPopupViewModel(IDataService dataService)
        {
            ViewReportCommand = new RelayCommand(x =>
            {
                GenerateReport();
            });
            CloseFromXCommand = new RelayCommand(y =>
            {
                ClosePopUp();
            });
            CancelCommand = new RelayCommand(x =>
            {
                ClosePopUp();
            });

            var _serviceProvider = DependencyInjection.ServiceProvider;
            _mainWindowViewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();

            _languageOptions = LanguageSelection.LanguageOptions();
            _dataService = dataService;
            // The file is read once per instance, in the constructor, so the read comes before
            // every Awake and its ResetData.
            _dataService.ReadUserInformationFile();
        }

        /// <summary>
        /// Saved report information wins over the logged-in profile, so values confirmed for an
        /// earlier report reappear the next time the pop-up wakes.
        /// </summary>
        private void ResetData()
        {
            if (ConstantsProperties.UserInformationForReport != null)
            {
                NameAndFirstNameText = ConstantsProperties.UserInformationForReport.FirstName;
                CompanyName = ConstantsProperties.UserInformationForReport.CompanyName;
                CompanyAdress = ConstantsProperties.UserInformationForReport.Address;
                CompanyCity = ConstantsProperties.UserInformationForReport.City;
                SelectedCountry = ConstantsProperties.UserInformationForReport.Country;
                PostalCode = ConstantsProperties.UserInformationForReport.Postcode;
            }
            else
            {
                // Example: first name "Ana" and last name "Lee" give "Ana Lee". This branch
                // requires CurrentUserProfile to be non-null.
                NameAndFirstNameText = ConstantsProperties.CurrentUserProfile.FirstName + " " + ConstantsProperties.CurrentUserProfile.LastName;
                CompanyName = ConstantsProperties.CurrentUserProfile.CompanyName;
                CompanyAdress = ConstantsProperties.CurrentUserProfile.Address;
                CompanyCity = ConstantsProperties.CurrentUserProfile.City;
                SelectedCountry = ConstantsProperties.CurrentUserProfile.Country;
                PostalCode = ConstantsProperties.CurrentUserProfile.Postcode;
            }
        }

        public string NameAndFirstNameText
        {
            get => _fullName;
            set
            {
                _fullName = value;
                OnPropertyChanged(nameof(NameAndFirstNameText));
            }
        }
        public string CompanyName
        {
            get => _companyName;
            set
            {
                _companyName = value;
                OnPropertyChanged(nameof(CompanyName));
            }
        }
        public string CompanyAdress
        {
            get => _companyAddress;
            set
            {
                _companyAddress = value;
                OnPropertyChanged(nameof(CompanyAdress));
            }
        }
        public string CompanyCity
        {
            get => _city;
            set
            {
                _city = value;
                OnPropertyChanged(nameof(CompanyCity));
            }
        }
        public string SelectedCountry
        {
            get => _selectedCountry;
            set
            {
                _selectedCountry = value;
                OnPropertyChanged(nameof(SelectedCountry));
            }
        }
        public string PostalCode
        {
            get => _postalCode;
            set
            {
                _postalCode = value;
                OnPropertyChanged(nameof(PostalCode));
            }
        }

        public ICommand CancelCommand
        {
            get => _cancelCommand;
            set
            {
                _cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }
        public ICommand CloseFromXCommand
        {
            get => _closeFromXCommand;
            set
            {
                _closeFromXCommand = value;
                OnPropertyChanged(nameof(CloseFromXCommand));
            }
        }
        /// <summary>
        /// Closing keeps the edited fields in memory only; the next Awake overwrites them through
        /// ResetData.
        /// </summary>
        private void ClosePopUp()
        {
            _mainWindowViewModel.ChangePopUpVisibility();
        }
        private void GenerateReport()
        {
            // The combined name goes into both the second and third constructor positions, and the
            // first, fourth and last positions are empty strings.
            var userProfileForReport = new UserProfile("", _fullName, _fullName, "", CompanyName, CompanyAdress, PostalCode, CompanyCity, SelectedCountry, "");
            // Stored in the shared property before the save and before the report action, so the
            // next Awake reloads exactly these values.
            ConstantsProperties.UserInformationForReport = userProfileForReport;
            _dataService.SaveUserInformationFile();
            _generateReport.Invoke();
        }

        public override string Name => "InformationsForReportPopupViewModel";

        public override string Title => "InformationsForReportPopupViewModel";

        /// <summary>
        /// Runs on every wake, so edits left unsaved from a previous opening are replaced.
        /// </summary>
        public override void Awake()
        {
            ResetData();
        }

        public override void Initialize()
        {
        }

        public override void OnExit()
        {
        }

        /// <summary>
        /// Each call replaces the previous action, and the one held when the view report command
        /// runs is used.
        /// </summary>
        public void SetGenerateReportAction(Action generateReport)
        {
            _generateReport = generateReport;
        }
    }
}
