/*
 * Backs a user-account screen. It shows the signed-in user's name and company address, the
 * language choice, account and legal links, and the installed and latest version. It also exposes
 * commands that open regional terms-and-conditions PDFs, log out, or start an update. The
 * constructor loads the language lists and the data service, builds links and commands, applies
 * the stored language, and copies profile data from ConstantsProperties. It then compares the
 * running version with the result of the data service's update check. Awake rebuilds the links and
 * repeats that check, and OnExit removes the file at DataService.UpdateFile when it exists.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Implementations.Updater;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.Interfaces;
using Braroren.Selneren.UI.Helpers;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;

namespace Braroren.Selneren.UI.ViewModels
{
    /// <summary>
    /// Most state here comes from static ConstantsProperties values (language, user profile,
    /// software version) read at construction and again in Awake, rather than being passed in.
    /// </summary>
    public class UserAccountViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// Parent view model that owns the log-out flag and the pop-up methods; LogoutButtonClick
        /// and UpdateClick both act through it.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Resolved once in the constructor from the shared service provider and used only by
        /// CheckForUpdate; GetRequiredService throws if no IDataService is registered, so
        /// construction fails in that case.
        /// </summary>
        private readonly IDataService _dataService = null;
        private string _selectedLanguage;
        private string _myAccountLink;
        private string _dataPrivacyLink;
        private string _termAndConditionsLink;
        private string _username;
        private string _companyName;
        private string _companyAddressLine1;
        private string _companyAddressLine2;
        private string _companyAddressLine3;
        private bool _isCompanyDataAvailable;
        /// <summary>
        /// Plain bound index with no logic in this class; nothing here reads or writes it besides
        /// its property.
        /// </summary>
        private int _selectedPage;
        /// <summary>
        /// Written only by CheckForUpdate: true when the data service reported an update message,
        /// false otherwise.
        /// </summary>
        private bool _isUpdateButtonEnable;
        /// <summary>
        /// Parsed from the software version date in the constructor; CheckForUpdate copies it into
        /// LastVersionDate when no update is found, so it must be set before that check runs.
        /// </summary>
        private DateTime _currentVersionDate;
        private string _currentVersion;
        private string _lastVersion;
        private DateTime _lastVersionDate;
        private ICommand _logoutButtonCommand;
        private ICommand _updateCommand;
        /// <summary>
        /// Language suffix written by GetLanguageForHyperLink and read only by InitHyperLinks when
        /// it builds the account link.
        /// </summary>
        private string _languageForHyperLink;

        /// <summary>
        /// Each of these backs one terms-and-conditions command created in the constructor; all but
        /// the English one open a region-specific PDF and fall back to the English file when that
        /// fails.
        /// </summary>
        private ICommand _openTermsAndConditionsOfflineEnglishCommand;
        private ICommand _openTermsAndConditionsOfflineFrenchCommand;
        private ICommand _openTermsAndConditionsOfflineSwitzerlandFrenchCommand;
        private ICommand _openTermsAndConditionsOfflineSwitzerlandGermanCommand;
        private ICommand _openTermsAndConditionsOfflineGermanCommand;
        private ICommand _openTermsAndConditionsOfflinePolishCommand;
        private ICommand _openTermsAndConditionsOfflineGreatBritainCommand;
        private ICommand _openTermsAndConditionsOfflineNetherlandsCommand;
        private ICommand _openTermsAndConditionsOfflineSwedenCommand;
        private ICommand _openTermsAndConditionsOfflinePortugalCommand;
        private ICommand _openTermsAndConditionsOfflineSpainCommand;
        private ICommand _openTermsAndConditionsOfflineItalyCommand;
        private ICommand _openTermsAndConditionsOfflineBelgiumCommand;
        private ICommand _openTermsAndConditionsOfflineCzechRepublicCommand;
        private ICommand _openTermsAndConditionsOfflineRomaniaCommand;
        private ICommand _openTermsAndConditionsOfflineHungaryCommand;
        private ICommand _openTermsAndConditionsOfflineSloveniaCommand;
        private ICommand _openTermsAndConditionsOfflineBosniaCommand;
        private ICommand _openTermsAndConditionsOfflineCroatiaCommand;
        private ICommand _openTermsAndConditionsOfflineAfricaCommand;
        private ICommand _openTermsAndConditionsOfflineIrelandCommand;
        private ICommand _openTermsAndConditionsOfflineChinaCommand;
        private ICommand _openTermsAndConditionsOfflineIndiaCommand;
        private ICommand _openTermsAndConditionsOfflineSingaporeCommand;
        private ICommand _openTermsAndConditionsOfflineMiddleEastCommand;
        private ICommand _openTermsAndConditionsOfflineIsraelCommand;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Every property below stores its value and raises a change notification whose name is a
        /// string literal, so renaming a property without updating the literal silently breaks its
        /// bindings.
        /// </summary>
        public ICommand LogoutButtonCommand
        {
            get { return _logoutButtonCommand; }
            set
            {
                _logoutButtonCommand = value;
                OnPropertyChanged("LogoutButtonCommand");
            }
        }

        public ICommand UpdateCommand
        {
            get { return _updateCommand; }
            set
            {
                _updateCommand = value;
                OnPropertyChanged("UpdateCommand");
            }
        }

        /// <summary>
        /// English command calls its own method, which logs failures instead of falling back to
        /// another file.
        /// </summary>
        public ICommand OpenTermsAndConditionsOfflineEnglishCommand
        {
            get { return _openTermsAndConditionsOfflineEnglishCommand; }
            set
            {
                _openTermsAndConditionsOfflineEnglishCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineEnglishCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineFrenchCommand
        {
            get { return _openTermsAndConditionsOfflineFrenchCommand; }
            set
            {
                _openTermsAndConditionsOfflineFrenchCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineFrenchCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineSwitzerlandFrenchCommand
        {
            get { return _openTermsAndConditionsOfflineSwitzerlandFrenchCommand; }
            set
            {
                _openTermsAndConditionsOfflineSwitzerlandFrenchCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineSwitzerlandFrenchCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineSwitzerlandGermanCommand
        {
            get { return _openTermsAndConditionsOfflineSwitzerlandGermanCommand; }
            set
            {
                _openTermsAndConditionsOfflineSwitzerlandGermanCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineSwitzerlandGermanCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineGermanCommand
        {
            get { return _openTermsAndConditionsOfflineGermanCommand; }
            set
            {
                _openTermsAndConditionsOfflineGermanCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineGermanCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflinePolishCommand
        {
            get { return _openTermsAndConditionsOfflinePolishCommand; }
            set
            {
                _openTermsAndConditionsOfflinePolishCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflinePolishCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineGreatBritainCommand
        {
            get { return _openTermsAndConditionsOfflineGreatBritainCommand; }
            set
            {
                _openTermsAndConditionsOfflineGreatBritainCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineGreatBritainCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineNetherlandsCommand
        {
            get { return _openTermsAndConditionsOfflineNetherlandsCommand; }
            set
            {
                _openTermsAndConditionsOfflineNetherlandsCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineNetherlandsCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineSwedenCommand
        {
            get { return _openTermsAndConditionsOfflineSwedenCommand; }
            set
            {
                _openTermsAndConditionsOfflineSwedenCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineSwedenCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflinePortugalCommand
        {
            get { return _openTermsAndConditionsOfflinePortugalCommand; }
            set
            {
                _openTermsAndConditionsOfflinePortugalCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflinePortugalCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineSpainCommand
        {
            get { return _openTermsAndConditionsOfflineSpainCommand; }
            set
            {
                _openTermsAndConditionsOfflineSpainCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineSpainCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineItalyCommand
        {
            get { return _openTermsAndConditionsOfflineItalyCommand; }
            set
            {
                _openTermsAndConditionsOfflineItalyCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineItalyCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineBelgiumCommand
        {
            get { return _openTermsAndConditionsOfflineBelgiumCommand; }
            set
            {
                _openTermsAndConditionsOfflineBelgiumCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineBelgiumCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineCzechRepublicCommand
        {
            get { return _openTermsAndConditionsOfflineCzechRepublicCommand; }
            set
            {
                _openTermsAndConditionsOfflineCzechRepublicCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineCzechRepublicCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineRomaniaCommand
        {
            get { return _openTermsAndConditionsOfflineRomaniaCommand; }
            set
            {
                _openTermsAndConditionsOfflineRomaniaCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineRomaniaCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineHungaryCommand
        {
            get { return _openTermsAndConditionsOfflineHungaryCommand; }
            set
            {
                _openTermsAndConditionsOfflineHungaryCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineHungaryCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineSloveniaCommand
        {
            get { return _openTermsAndConditionsOfflineSloveniaCommand; }
            set
            {
                _openTermsAndConditionsOfflineSloveniaCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineSloveniaCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineBosniaCommand
        {
            get { return _openTermsAndConditionsOfflineBosniaCommand; }
            set
            {
                _openTermsAndConditionsOfflineBosniaCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineBosniaCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineCroatiaCommand
        {
            get { return _openTermsAndConditionsOfflineCroatiaCommand; }
            set
            {
                _openTermsAndConditionsOfflineCroatiaCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineCroatiaCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineAfricaCommand
        {
            get { return _openTermsAndConditionsOfflineAfricaCommand; }
            set
            {
                _openTermsAndConditionsOfflineAfricaCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineAfricaCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineIrelandCommand
        {
            get { return _openTermsAndConditionsOfflineIrelandCommand; }
            set
            {
                _openTermsAndConditionsOfflineIrelandCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineIrelandCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineChinaCommand
        {
            get { return _openTermsAndConditionsOfflineChinaCommand; }
            set
            {
                _openTermsAndConditionsOfflineChinaCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineChinaCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineIndiaCommand
        {
            get { return _openTermsAndConditionsOfflineIndiaCommand; }
            set
            {
                _openTermsAndConditionsOfflineIndiaCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineIndiaCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineSingaporeCommand
        {
            get { return _openTermsAndConditionsOfflineSingaporeCommand; }
            set
            {
                _openTermsAndConditionsOfflineSingaporeCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineSingaporeCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineMiddleEastCommand
        {
            get { return _openTermsAndConditionsOfflineMiddleEastCommand; }
            set
            {
                _openTermsAndConditionsOfflineMiddleEastCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineMiddleEastCommand");
            }
        }

        public ICommand OpenTermsAndConditionsOfflineIsraelCommand
        {
            get { return _openTermsAndConditionsOfflineIsraelCommand; }
            set
            {
                _openTermsAndConditionsOfflineIsraelCommand = value;
                OnPropertyChanged("OpenTermsAndConditionsOfflineIsraelCommand");
            }
        }

        /// <summary>
        /// Rebuilt by InitHyperLinks from the language suffix; the data privacy and terms links
        /// below use fixed addresses that do not depend on language.
        /// </summary>
        public string MyAccountLink
        {
            get { return _myAccountLink; }
            set
            {
                _myAccountLink = value;
                OnPropertyChanged("MyAccountLink");
            }
        }

        public string TermAndConditionsLink
        {
            get { return _termAndConditionsLink; }
            set
            {
                _termAndConditionsLink = value;
                OnPropertyChanged("TermAndConditionsLink");
            }
        }

        public string DataPrivacyLink
        {
            get { return _dataPrivacyLink; }
            set
            {
                _dataPrivacyLink = value;
                OnPropertyChanged("DataPrivacyLink");
            }
        }

        /// <summary>
        /// Besides notifying, the setter passes the new value to ChangeLanguageRequest, so every
        /// assignment, including the one made in the constructor, triggers a language request.
        /// </summary>
        public string SelectedLanguage
        {
            get { return _selectedLanguage; }
            set
            {
                _selectedLanguage = value;
                OnPropertyChanged("SelectedLanguage");
                // The notification is raised before the request, so bindings see the new selection
                // even if the request fails.
                ChangeLanguageRequest(SelectedLanguage);
            }
        }

        /// <summary>
        /// Filled in the constructor from LanguageSelection.LanguageOptions() by writing the field
        /// directly, which skips this setter's notification during construction.
        /// </summary>
        public List<string> LanguageOptions
        {
            get { return _languageOptions; }
            set
            {
                _languageOptions = value;
                OnPropertyChanged("LanguageOptions");
            }
        }

        public int SelectedPage
        {
            get { return _selectedPage; }
            set
            {
                _selectedPage = value;
                OnPropertyChanged("SelectedPage");
            }
        }

        /// <summary>
        /// Built by GetUserName as first and last name joined by one space; stays null when there
        /// is no current profile.
        /// </summary>
        public string Username
        {
            get { return _username; }
            set
            {
                _username = value;
                OnPropertyChanged("Username");
            }
        }

        public string CompanyName
        {
            get { return _companyName; }
            set
            {
                _companyName = value;
                OnPropertyChanged("CompanyName");
            }
        }

        /// <summary>
        /// Holds the profile address, with null replaced by an empty string.
        /// </summary>
        public string CompanyAddressLine1
        {
            get { return _companyAddressLine1; }
            set
            {
                _companyAddressLine1 = value;
                OnPropertyChanged("CompanyAddressLine1");
            }
        }

        /// <summary>
        /// Always postcode, a space and city, so it is never null even when both parts are.
        /// </summary>
        public string CompanyAddressLine2
        {
            get { return _companyAddressLine2; }
            set
            {
                _companyAddressLine2 = value;
                OnPropertyChanged("CompanyAddressLine2");
            }
        }

        public string CompanyAddressLine3
        {
            get { return _companyAddressLine3; }
            set
            {
                _companyAddressLine3 = value;
                OnPropertyChanged("CompanyAddressLine3");
            }
        }

        /// <summary>
        /// Only GetCompanyData sets this, and only when a profile exists; with no profile it keeps
        /// its default false.
        /// </summary>
        public bool IsCompanyDataAvailable
        {
            get { return _isCompanyDataAvailable; }
            private set
            {
                _isCompanyDataAvailable = value;
                OnPropertyChanged("IsCompanyDataAvailable");
            }
        }

        /// <summary>
        /// Drives whether the update action is offered; CheckForUpdate is the only writer in this
        /// class.
        /// </summary>
        public bool IsUpdateButtonEnable
        {
            get
            {
                return _isUpdateButtonEnable;
            }
            set
            {
                _isUpdateButtonEnable = value;
                OnPropertyChanged("IsUpdateButtonEnable");
            }
        }

        /// <summary>
        /// Recomputed from CurrentVersionDate on every read, formatted as a short date in the
        /// current culture; the CurrentVersionDate setter notifies only under its own name, not
        /// under this one.
        /// </summary>
        public string CurrentVersionDateText
        {
            get
            {
                return CurrentVersionDate.ToShortDateString();
            }
        }
        public DateTime CurrentVersionDate
        {
            get
            {
                return _currentVersionDate;
            }
            set
            {
                _currentVersionDate = value;
                OnPropertyChanged("CurrentVersionDate");
            }
        }

        public string CurrentVersion
        {
            get
            {
                return _currentVersion;
            }
            set
            {
                _currentVersion = value;
                OnPropertyChanged("CurrentVersion");
            }
        }

        /// <summary>
        /// Either the version reported by the update check or, when no update is reported, the
        /// installed version.
        /// </summary>
        public string LastVersion
        {
            get
            {
                return _lastVersion;
            }
            set
            {
                _lastVersion = value;
                OnPropertyChanged("LastVersion");
            }
        }

        /// <summary>
        /// Today's date when an update is reported, otherwise a copy of CurrentVersionDate; it is
        /// not taken from the update file.
        /// </summary>
        public DateTime LastVersionDate
        {
            get
            {
                return _lastVersionDate;
            }
            set
            {
                _lastVersionDate = value;
                OnPropertyChanged("LastVersionDate");
            }
        }

        /// <summary>
        /// Derived like CurrentVersionDateText and likewise not notified by the LastVersionDate
        /// setter.
        /// </summary>
        public string LastVersionDateText
        {
            get
            {
                return LastVersionDate.ToShortDateString();
            }
        }

        public MainWindowViewModel MainModel
        {
            get { return _mainWindowViewModel; }
            set
            {
                _mainWindowViewModel = value;
                OnPropertyChanged("MainModel");
            }
        }
        #endregion Properties

        #region Constructor
        /// <summary>
        /// Order matters here: the service must exist before CheckForUpdate, the ChangeLanguage
        /// handler is attached before SelectedLanguage is assigned, and CurrentVersionDate is set
        /// before the update check copies it.
        /// </summary>
        public UserAccountViewModel(MainWindowViewModel mainWindow)
        {
            // Both language collections are written straight into their fields, so no change
            // notification or language request fires for them during construction.
            _languageOptions = LanguageSelection.LanguageOptions();
            _languageMapping = LanguageSelection.LanguageMapping();
            // Pulled from the static provider rather than passed in, so the provider must already
            // be built before this view model is created.
            _dataService = Common.Dependency.DependencyInjection.ServiceProvider.GetRequiredService<IDataService>();

            // Assigned before any command can run, because the log-out and update handlers
            // dereference MainModel.
            MainModel = mainWindow;

            // Links are built from ConstantsProperties.SelectedLanguage directly, so they do not
            // depend on the SelectedLanguage assignment further down.
            InitHyperLinks();

            LogoutButtonCommand = new RelayCommand(o => { LogoutButtonClick(); }, null);
            UpdateCommand = new RelayCommand(u => { UpdateClick(); }, null);

            // Each lambda fixes one PDF file name; the command parameter is ignored.
            OpenTermsAndConditionsOfflineEnglishCommand = new RelayCommand(o => { OpenTermsAndConditionsOfflineEnglish(); }, null);
            OpenTermsAndConditionsOfflineFrenchCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_FR.pdf"); }, null);
            OpenTermsAndConditionsOfflineSwitzerlandFrenchCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_CH_FR.pdf"); }, null);
            OpenTermsAndConditionsOfflineSwitzerlandGermanCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_CH_DE.pdf"); }, null);
            OpenTermsAndConditionsOfflineGermanCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_DE.pdf"); }, null);
            OpenTermsAndConditionsOfflinePolishCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_PL.pdf"); }, null);
            OpenTermsAndConditionsOfflineGreatBritainCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_UK.pdf"); }, null);
            OpenTermsAndConditionsOfflineNetherlandsCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_NL.pdf"); }, null);
            OpenTermsAndConditionsOfflineSwedenCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_SE.pdf"); }, null);
            OpenTermsAndConditionsOfflinePortugalCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_PT.pdf"); }, null);
            OpenTermsAndConditionsOfflineSpainCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_SP.pdf"); }, null);
            OpenTermsAndConditionsOfflineItalyCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_IT.pdf"); }, null);
            OpenTermsAndConditionsOfflineBelgiumCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_BE.pdf"); }, null);
            OpenTermsAndConditionsOfflineCzechRepublicCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_CZ.pdf"); }, null);
            OpenTermsAndConditionsOfflineRomaniaCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_RO.pdf"); }, null);
            OpenTermsAndConditionsOfflineHungaryCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_HU.pdf"); }, null);
            OpenTermsAndConditionsOfflineSloveniaCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_SI.pdf"); }, null);
            OpenTermsAndConditionsOfflineBosniaCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_BA.pdf"); }, null);
            OpenTermsAndConditionsOfflineCroatiaCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_HR.pdf"); }, null);
            OpenTermsAndConditionsOfflineAfricaCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_AFF.pdf"); }, null);
            OpenTermsAndConditionsOfflineIrelandCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_IE.pdf"); }, null);
            OpenTermsAndConditionsOfflineChinaCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_CN.pdf"); }, null);
            OpenTermsAndConditionsOfflineIndiaCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_IN.pdf"); }, null);
            OpenTermsAndConditionsOfflineSingaporeCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_SG.pdf"); }, null);
            OpenTermsAndConditionsOfflineMiddleEastCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_MDE.pdf"); }, null);
            OpenTermsAndConditionsOfflineIsraelCommand = new RelayCommand(o => { OpenTermsAndConditionsOffline("Braroren_Power_Setup_EULA_IL.pdf"); }, null);
            // Any ChangeLanguage event raised from here on, including during the SelectedLanguage
            // assignment below, reaches ChangeLanguageEvent.
            ChangeLanguage += new EventHandler((s, e) => { ChangeLanguageEvent(e); });

            // Runs only when a language code is stored; with null or empty it is skipped,
            // SelectedLanguage stays unset and no language request is made from the constructor.
            if (ConstantsProperties.SelectedLanguage != null && ConstantsProperties.SelectedLanguage != "")
            {
                // Applies the stored code first, then translates it back to the display key the
                // language selector shows.
                LanguageSelection.SetLanguage(ConstantsProperties.SelectedLanguage);
                // Picks the first mapping entry whose value equals the stored code and assigns its
                // key, which goes through the SelectedLanguage setter and so also calls
                // ChangeLanguageRequest.
                SelectedLanguage = _languageMapping.Where(x => x.Value == ConstantsProperties.SelectedLanguage) != null ? _languageMapping.FirstOrDefault(x => x.Value == ConstantsProperties.SelectedLanguage).Key : "";
            }

            // Both helpers read ConstantsProperties.CurrentUserProfile; with no profile, name and
            // company fields keep their defaults.
            GetUserName();
            GetCompanyData();

            ApplicationVersion applicationVersion = ConstantsProperties.SoftwareVersion;
            CurrentVersion = applicationVersion.Version;
            // The date string must be two-digit day, two-digit month and four-digit year separated
            // by dots; any other form makes ParseExact throw FormatException, and construction
            // does not complete.
            DateTime date = DateTime.ParseExact(applicationVersion.Date, "dd.MM.yyyy", Thread.CurrentThread.CurrentCulture).Date;
            CurrentVersionDate = date;

            // Runs last, because its no-update branch copies CurrentVersionDate set just above.
            CheckForUpdate();
        }

        /// <summary>
        /// Opens the English PDF from the process's current working directory with shell execution,
        /// so the system's associated viewer handles it. Any failure, such as a missing file or no
        /// associated program, is logged and swallowed.
        /// </summary>
        private void OpenTermsAndConditionsOfflineEnglish()
        {
            try
            {
                // FullName normalises the joined path; the file name is fixed, so only the working
                // directory varies.
                Process.Start(new ProcessStartInfo(new System.IO.FileInfo(Environment.CurrentDirectory + "\\Braroren_Power_Setup_EULA_EN.pdf").FullName) { UseShellExecute = true });
            }
            catch (Exception exception)
            {
                LogManager.GetCurrentClassLogger().Error(exception);
            }
        }

        /// <summary>
        /// Opens the named PDF from the current working directory and, on any exception, opens the
        /// English PDF instead. The failure of the regional file itself is not logged; only a
        /// failure of the English fallback reaches the log.
        /// </summary>
        private void OpenTermsAndConditionsOffline(string pdfName)
        {
            try
            {
                Process.Start(new ProcessStartInfo(new System.IO.FileInfo(Environment.CurrentDirectory + "\\" + pdfName).FullName) { UseShellExecute = true });
            }
            catch (Exception)
            {
                OpenTermsAndConditionsOfflineEnglish();
            }
        }

        /// <summary>
        /// Joins first and last name with one space; null parts become empty, so a profile with
        /// neither name gives a single space rather than null.
        /// </summary>
        private void GetUserName()
        {
            if (ConstantsProperties.CurrentUserProfile != null)
            {
                Username = ConstantsProperties.CurrentUserProfile.FirstName + " " + ConstantsProperties.CurrentUserProfile.LastName;
            }
        }

        /// <summary>
        /// Copies company fields from the current profile and sets IsCompanyDataAvailable. For
        /// example, with every field null, the concatenation is "" + "" + " " + "" = " ", which is
        /// whitespace, so availability is false. A city alone makes it true.
        /// </summary>
        private void GetCompanyData()
        {
            if (ConstantsProperties.CurrentUserProfile != null)
            {
                CompanyName = ConstantsProperties.CurrentUserProfile.CompanyName;
                CompanyAddressLine1 = ConstantsProperties.CurrentUserProfile.Address ?? "";
                CompanyAddressLine2 = ConstantsProperties.CurrentUserProfile.Postcode + " " + ConstantsProperties.CurrentUserProfile.City;
                CompanyAddressLine3 = ConstantsProperties.CurrentUserProfile.Country ?? "";

                // Whitespace is tested on the joined text, because CompanyAddressLine2 always
                // contains at least the separating space.
                IsCompanyDataAvailable = !string.IsNullOrWhiteSpace(CompanyName + CompanyAddressLine1 + CompanyAddressLine2 + CompanyAddressLine3);
            }
        }

        /// <summary>
        /// Handler for ChangeLanguage: the arguments are cast to ChangeLanguageEventArgs and their
        /// language is applied. A null argument casts to null and is skipped; arguments of another
        /// type make the cast throw.
        /// </summary>
        private void ChangeLanguageEvent(EventArgs e)
        {
            var myArgs = (ChangeLanguageEventArgs)e;

            if (myArgs != null)
                LanguageSelection.SetLanguage(myArgs.SelectedLanguage);
        }

        /// <summary>
        /// Name and Title both return the same fixed identifier.
        /// </summary>
        public override string Name
        {
            get { return "UserAccountViewModel"; }
        }

        public override string Title
        {
            get { return "UserAccountViewModel"; }
        }

        /// <summary>
        /// Intentionally empty: all set-up happens in the constructor, and refresh happens in
        /// Awake.
        /// </summary>
        public override void Initialize()
        {
        }

        /// <summary>
        /// Only raises the log-out pop-up flag on the parent; any exception, including one from a
        /// null MainModel, is logged rather than thrown.
        /// </summary>
        private void LogoutButtonClick()
        {
            try
            {
                MainModel.LogOutPopUpVisibility = true;
            }
            catch (Exception exception)
            {
                LogManager.GetCurrentClassLogger().Error(exception);
            }
        }

        /// <summary>
        /// Each call refreshes the account link for the current stored language and repeats the
        /// update check, so both follow changes made since construction.
        /// </summary>
        public override void Awake()
        {
            InitHyperLinks();
            CheckForUpdate();
        }

        /// <summary>
        /// Clears the account link and then rebuilds it with the current language suffix;
        /// GetLanguageForHyperLink must run first because the URL reads the suffix it writes.
        /// </summary>
        private void InitHyperLinks()
        {
            _myAccountLink = null;
            MyAccountLink = null;

            GetLanguageForHyperLink();

            _myAccountLink = "https://www.vendor-portal.example/" + _languageForHyperLink + "/myaccount/207.htm";
            MyAccountLink = "https://www.vendor-portal.example/" + _languageForHyperLink + "/myaccount/207.htm";
            DataPrivacyLink = "https://vendor-portal.example/privacy";
            TermAndConditionsLink = "https://vendor-portal.example/terms";
        }

        /// <summary>
        /// Maps the stored language code to a link suffix: FR gives "_fr", DE gives "_de" and IT
        /// gives "_it". Every other value, including ES, PR, PL, ZH, an unknown code or null, gives
        /// "_en", because a null switch value falls to default.
        /// </summary>
        private void GetLanguageForHyperLink()
        {
            switch (ConstantsProperties.SelectedLanguage)
            {
                case "FR":
                    _languageForHyperLink = "_fr";
                    break;

                case "DE":
                    _languageForHyperLink = "_de";
                    break;

                case "ES":
                    _languageForHyperLink = "_en";
                    break;

                case "PR":
                    _languageForHyperLink = "_en";
                    break;

                case "PL":
                    _languageForHyperLink = "_en";
                    break;

                case "ZH":
                    _languageForHyperLink = "_en";
                    break;

                case "IT":
                    _languageForHyperLink = "_it";
                    break;

                default:
                    _languageForHyperLink = "_en";
                    break;
            }
        }

        /// <summary>
        /// Asks the data service for update information and fills the version fields from it. For
        /// example, a non-null result with a non-empty Message enables the update action and shows
        /// its Version dated today. A null result or an empty message shows the installed version
        /// and its date and disables the action.
        /// </summary>
        private void CheckForUpdate()
        {
            UpdateFileSerializable updFile = _dataService.SoftwareUpdateProcess();
            if (updFile != null && !String.IsNullOrEmpty(updFile.Message))
            {
                IsUpdateButtonEnable = true;
                LastVersion = updFile.Version;
                // The date shown is the day of the check, not a date carried by the update file.
                LastVersionDate = DateTime.Today;
            }
            else
            {
                // Reads the version straight from ConstantsProperties rather than CurrentVersion,
                // so both sources should agree.
                LastVersion = ConstantsProperties.SoftwareVersion.Version;
                LastVersionDate = CurrentVersionDate;
                IsUpdateButtonEnable = false;
            }
        }

        /// <summary>
        /// Hands a new update pop-up to the parent and then makes pop-ups visible; unlike the
        /// log-out handler, this has no exception handling, so a null MainModel throws to the
        /// command.
        /// </summary>
        private void UpdateClick()
        {
            MainModel.ChangePopUp(new UpdateSoftwarePopUp(), true, true);
            MainModel.ChangePopUpVisibility(true);
        }

        /// <summary>
        /// Removes the update file on exit so it does not persist into the next run; exceptions
        /// from File.Delete, such as a locked file, are not caught and reach the caller of OnExit.
        /// </summary>
        public override void OnExit()
        {
            if (File.Exists(DataService.UpdateFile))
            {
                File.Delete(DataService.UpdateFile);
            }
        }

        #endregion Constructor
    }
}
