/*
 * Drives the login window. The constructor loads the application's data files and starts a
 * five-second timer that saves commissioning data, and Login runs the sign-in flow. Login creates
 * a new auth service, awaits its result and stores the returned user data as the current profile.
 * On the UI dispatcher it then opens the next window, chosen by the kind of authentication, and
 * asks the login window to close. OnExit closes and Dispose disposes the auth service when one has
 * been created.
 */
using Braroren.Selneren.Bll.Implementations.Updater;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.UI.Auth;
using Braroren.Selneren.UI.Helpers;
using Braroren.Selneren.UI.Interfaces.Providers.ProfileInfo;
using Braroren.Selneren.UI.Views;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braroren.Selneren.UI.ViewModels
{
    public class LoginViewModel : BaseViewModel, ICloseable, IDisposable
    {
        private readonly IDataService _dataService;

        /// <summary>
        /// Null until Login runs, hence the null-conditional calls in Dispose and OnExit.
        /// </summary>
        private BrarorenJanRainAuthService _brarorenJanRainAuthService;

        private bool _isExecuting;

        private readonly IMyBrarorenProfileProvider _profileProvider;
        private string _result;
        private Uri _webViewSource;
        private bool _errorInformationPopUpVisibility;
        private bool _signinTextVisibility;

        public override string Name => nameof(LoginViewModel);
        public ICommand ErrorInformationButtonCommand { get; private set; }

        /// <summary>
        /// Reads the dictionary, energy, MCCB, commissioning and user-information data in that
        /// order before the timer is created, so the first save comes five seconds after these
        /// reads.
        /// </summary>
        public LoginViewModel(IDataService dataService, IMyBrarorenProfileProvider profileProvider)
        {
            _brarorenJanRainAuthService = null;
            _dataService = dataService;
            // Only the profile provider is checked; a null dataService fails with
            // NullReferenceException at the first Read call below.
            _profileProvider = profileProvider ?? throw new ArgumentNullException(nameof(profileProvider));
            ErrorInformationButtonCommand = new RelayCommand(
                o =>
                {
                    ErrorInformationClick();
                }, null);
            ErrorInformationPopUpVisibility = false;
            LanguageSelection.SetLanguageCorrespondingToCurrentUi();
            _dataService.ReadDataFromDictionary();
            _dataService.ReadDataForEnergy();
            _dataService.ReadDataForMccb();
            _dataService.ReadCommissioningFile();
            _dataService.ReadUserInformationFile();

            SignInTextVisibility = false;
            InitDispatcher();
        }

        public void Dispose()
        {
            _brarorenJanRainAuthService?.Dispose();
        }

        private void InitDispatcher()
        {
            // Saves commissioning data every five seconds from the moment this view model is
            // built.
            var dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 5);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Leaves _dataService null and starts no timer; the reset method still works because its
        /// calls are null-conditional.
        /// </summary>
        public LoginViewModel()
        {
        }

        public void SetWebViewSource(Uri uri)
        {
            WebViewSource = uri;
        }
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            _dataService.SaveCommissioningDataToFile();
        }
        public bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                _isExecuting = value;
                OnPropertyChanged("IsExecuting");
            }
        }
        private void ErrorInformationClick()
        {
            ErrorInformationPopUpVisibility = false;
        }
        public string Result
        {
            get => _result;
            set
            {
                _result = value;
                OnPropertyChanged("Result");
            }
        }

        public Uri WebViewSource
        {
            get => _webViewSource;
            set
            {
                _webViewSource = value;
                OnPropertyChanged("WebViewSource");
            }
        }

        public override string Title => "Login";

        public bool SignInTextVisibility
        {
            get => _signinTextVisibility;
            set
            {
                _signinTextVisibility = value;
                OnPropertyChanged("SignInTextVisibility");
            }
        }

        public override void Initialize() { }

        public override void Awake() { }

        public override void OnExit()
        {
            _brarorenJanRainAuthService?.Close();
        }

        public bool ErrorInformationPopUpVisibility
        {
            get => _errorInformationPopUpVisibility;
            set
            {
                _errorInformationPopUpVisibility = value;
                OnPropertyChanged("ErrorInformationPopUpVisibility");
            }
        }

        public async void Login(object sender, RoutedEventArgs e)
        {
            // Each call builds a fresh auth service and stores it in the field used by OnExit and
            // Dispose.
            _brarorenJanRainAuthService = new BrarorenJanRainAuthService(_dataService, _profileProvider);
            var authenticationResult = await _brarorenJanRainAuthService.Login();
            // A remember-me login shows its text result for three seconds before continuing; a
            // sign-in continues at once.
            switch (authenticationResult.AuthResult)
            {
                case EBrarorenJanRainAuthResult.eAuthenticateByRememberMe:
                    Result = authenticationResult.TextResult;
                    SignInTextVisibility = true;
                    await Task.Delay(3000);
                    break;
                case EBrarorenJanRainAuthResult.eAuthenticateBySignIn:
                    break;
                default:
                    LogManager.GetCurrentClassLogger().Info($"This case should never happen (LoginViewModel - Login)");
                    break;
            }

            // Without user data no profile is set, no window opens, and the login window stays
            // open.
            if (authenticationResult.UserData != null)
            {
                // Copies the UserData fields into the profile held by ConstantsProperties; the
                // first four are passed through ToString.
                ConstantsProperties.CurrentUserProfile = new UserProfile(authenticationResult.UserData.Sub.ToString(), authenticationResult.UserData.GivenName.ToString(), authenticationResult.UserData.FamilyName.ToString(), authenticationResult.UserData.Email.ToString(), 
                    authenticationResult.UserData.CompanyName,authenticationResult.UserData.Address,authenticationResult.UserData.Postcode,authenticationResult.UserData.City,authenticationResult.UserData.Country, authenticationResult.UserData.MaintenanceRight);

                // Window creation and the close request run on the application dispatcher, which
                // owns the WPF windows.
                await Application.Current.Dispatcher.InvokeAsync(
                    () =>
                    {
                        switch (authenticationResult.AuthResult)
                        {
                            case EBrarorenJanRainAuthResult.eAuthenticateByRememberMe:
                                UpdateFileSerializable updateInfo = DependencyInjection.ServiceProvider.GetRequiredService<IDataService>().SoftwareUpdateProcess();
                                // The update window appears only when an update was returned and
                                // the user's update option is off. Otherwise the main window is
                                // built with a new home page as its current page, shown, and then
                                // awakened.
                                if (!ConstantsProperties.UserSoftwareUpdateOption && updateInfo != null)
                                {
                                    var updateWindow = new UpdateSoftwareWindow(new UpdateSoftwareWindowViewModel(updateInfo));
                                    updateWindow.Show();
                                }
                                else
                                {
                                    var mainWindowViewModel = DependencyInjection.ServiceProvider.GetRequiredService<MainWindowViewModel>();
                                    MainWindow mainWindow = new MainWindow(mainWindowViewModel);
                                    var homePageViewModel = new HomePageViewModel(mainWindowViewModel, true);
                                    mainWindowViewModel.PageViewModels.Add(homePageViewModel);
                                    mainWindowViewModel.CurrentPageViewModel = homePageViewModel;
                                    mainWindow.Show();
                                    mainWindowViewModel.Awake();
                                }
                                break;
                            case EBrarorenJanRainAuthResult.eAuthenticateBySignIn:
                                // A sign-in leads to the safety instructions window instead.
                                SafetyInstructionsView safetyInstructionsView2 = new SafetyInstructionsView(new SafetyInstructionsViewModel());
                                safetyInstructionsView2.Show();

                                break;
                            default:
                                LogManager.GetCurrentClassLogger().Info($"This case should never happen (LoginViewModel - Login)");
                                break;
                        }

                        // Closes the login window whichever branch ran, including the logged
                        // default case.
                        RaiseCloseRequest();
                    });
            }
        }

        /// <summary>
        /// Clears the user data in memory and then removes it from file; with a null data service
        /// both calls are skipped.
        /// </summary>
        public void ResetBrarorenUserData()
        {
            _dataService?.ResetBrarorenUserData();
            _dataService?.RemoveBrarorenUserDataFromFile();
        }
    }
}
