/*
 * The WPF application object sets the app up before any window opens and shuts it down at the end.
 * The constructor copies a default settings file from the install folder into the per-user
 * location the first time, builds the configuration from that copy, and makes French the WPF
 * display language. OnStartup stops if another process with the same name is running. Otherwise it
 * registers views, view models and services in the shared DependencyInjection collection, copies
 * version, language and update settings into ConstantsProperties, builds the provider, and shows
 * the login view. OnExit lets the login view model clean up.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.Helpers;
using Braroren.Selneren.Common.Interfaces.Helpers;
using Braroren.Selneren.Common.Interfaces.Wrappers.IO;
using Braroren.Selneren.Common.Wrappers.IO;
using Braroren.Selneren.Product;
using Braroren.Selneren.UI;
using Braroren.Selneren.UI.Auth;
using Braroren.Selneren.UI.Helpers;
using Braroren.Selneren.UI.Helpers.Factories;
using Braroren.Selneren.UI.Interfaces.Providers;
using Braroren.Selneren.UI.Interfaces.Providers.ProfileInfo;
using Braroren.Selneren.UI.Interfaces.Reports;
using Braroren.Selneren.UI.Interfaces.Reports.Factories;
using Braroren.Selneren.UI.Providers;
using Braroren.Selneren.UI.Reports.Factories;
using Braroren.Selneren.UI.ViewModels;
using Braroren.Selneren.UI.ViewModels.Commands;
using Braroren.Selneren.UI.ViewModels.Maintenance;
using Braroren.Selneren.UI.Views;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace Braroren.Selneren.App
{
    public partial class App : Application
    {

        #region Fields

        /// <summary>
        /// One static logger named after this class, used by both startup and exit.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set in the constructor to the install folder. OnStartup uses it later to find report
        /// templates, so the constructor must run first.
        /// </summary>
        private static string _applicationPath;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// WPF runs the constructor before OnStartup, so Configuration is ready when OnStartup
        /// reads the version, language and update sections.
        /// </summary>
        public App()
        {
            #region App Settings

            // App Settings initiale File copy if not exist in the right place
            if (!File.Exists(ConstantsProperties.AppSettingsLocalApplicationDataFolderFile))
            {
                // Creates the resources folder and any missing parent folders. It does nothing if
                // the folder already exists.
                Directory.CreateDirectory(ConstantsProperties.RessourcesLocalApplicationDataFolder);
                // File.Create returns an open stream that locks the file. Disposing it at once
                // releases the handle, so the WriteAllText below can open the file without an
                // IOException.
                File.Create(ConstantsProperties.AppSettingsLocalApplicationDataFolderFile).Dispose();

                // The default settings are read from the copy shipped in the install folder. If
                // that copy is missing, the exception leaves the constructor and the app does not
                // start.
                string initialAppSetting = File.ReadAllText(Path.Join(AppContext.BaseDirectory, "ApplicationSettings.json"));

                // Overwrites the empty file just created with the default content. Later starts
                // find the file and keep the user's copy.
                File.WriteAllText(ConstantsProperties.AppSettingsLocalApplicationDataFolderFile, initialAppSetting);
            }

            // After this base path
            _applicationPath = AppContext.BaseDirectory;
            // optional: false makes Build throw if the settings file is absent. reloadOnChange:
            // true lets Configuration pick up edits to the file while the app runs. The base path
            // is the working directory, unlike the install folder kept in _applicationPath.
            IConfigurationBuilder builder = new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile(ConstantsProperties.AppSettingsLocalApplicationDataFolderFile, optional: false, reloadOnChange: true);

            // Assigned only here, because the property has a getter and no setter.
            Configuration = builder.Build();

            #endregion App Settings

            #region Culture

            // Saves the machine's culture before the WPF language is changed, so other code can
            // still format with it. The thread culture itself is not changed here.
            ConstantsProperties.SystemsCulture = Thread.CurrentThread.CurrentCulture;
            // CreateSpecificCulture turns the neutral "fr" into a specific culture such as fr-FR,
            // which gives a full IETF tag for the next line.
            CultureInfo culture = CultureInfo.CreateSpecificCulture("fr");
            // Overriding the default of FrameworkElement.Language makes every element use French
            // formatting in bindings, for example a comma as the decimal mark. WPF allows this
            // override only once per type, and App is created once.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(culture.IetfLanguageTag)));
            #endregion Culture
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Built from the per-user settings file and read by OnStartup.
        /// </summary>
        public IConfiguration Configuration { get; }

        #endregion Properties

        #region Overrides

        /// <summary>
        /// Does nothing but log and shut down when another instance exists. Otherwise it wires
        /// dependencies and opens the login window.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            Logger.Debug("HPS Starting...");

            #region Multiple Instance

            // The count includes this process, so a value above 1 means another instance with the
            // same process name is already running.
            Int32 processesNumber = System.Diagnostics.Process.GetProcessesByName(System.Diagnostics.Process.GetCurrentProcess().ProcessName).Length;

            if (processesNumber > 1)
            {
                Logger.Debug($@"Application {System.Diagnostics.Process.GetCurrentProcess().ProcessName} already running. Only one instance of this application is allowed");

                // Shutdown does not stop this method. The return skips base.OnStartup, dependency
                // registration and the login window.
                Current.Shutdown();

                return;
            }

            #endregion Multiple Instance

            // Called only after the single-instance check has passed.
            base.OnStartup(e);

            #region Dependency Injection

            // This instance is registered as a singleton. The provider built below is used without
            // creating scopes in this file, so scoped services resolved from it behave as one
            // shared instance each.
            IDeveloperHelper developerHelper = new DeveloperHelper(false, true);

            // Adding Windows and/or user control
            DependencyInjection.ServiceCollection()
                .AddSingleton(developerHelper)

                .AddScoped<LoginView>()
                .AddScoped<LoginViewModel>()
                .AddScoped<MainWindow>()

                .AddSingleton<MainWindowViewModel>()
                .AddScoped<UserAccountView>()
                .AddScoped<CommissioningViewModel>()
                .AddScoped<DiagnoseViewModel>()
                .AddScoped<DiagnoseAcbCountersViewModel>()
                .AddScoped<DiagnoseEnergyViewModel>()
                .AddScoped<DiagnoseEnergyActiveAlarmViewModel>()
                .AddScoped<DiagnoseEnergyHistoryViewModel>()
                .AddScoped<DiagnoseMccbViewModel>()
                .AddScoped<DiagnoseMccbActiveAlarmViewModel>()
                .AddScoped<DiagnoseMccbCountersViewModel>()
                .AddScoped<DiagnoseMccbHistoryViewModel>()
                .AddScoped<DiagnoseBasicViewModel>()
                .AddScoped<UserAccountViewModel>()

                .AddScoped<CommissioningMainPageViewModel>()
                .AddScoped<HomePageBasicViewModel>()
                .AddScoped<HomePageEnergyViewModel>()
                .AddScoped<HomePageMccbViewModel>()
                .AddScoped<InformationAboutOcrViewModel>()
                .AddScoped<CommisioningProjectViewModel>()
                .AddScoped<CommissioningEnclosureViewModel>()
                .AddScoped<CommissioningDeviceSettingsViewModel>()
                .AddScoped<CommissioningDeviceSettingsEnergyViewModel>()
                .AddScoped<CommissioningNoConnectionDeviceSettingsViewModel>()
                .AddScoped<CommissioningNoConnectionEnergyDeviceSettingsViewModel>()
                .AddScoped<CommissioningNoConnectionMccbTmDeviceSettingsViewModel>()

                .AddScoped<CommissioningTestViewModel>()
                .AddScoped<CommissioningTestSecondScreenViewModel>()
                .AddScoped<CommissioningTripViewModel>()
                .AddScoped<CommissioningTripSecondScreenViewModel>()
                .AddScoped<CommissioningTripCmdAbortedViewModel>()
                .AddScoped<CommissioningTripCircuitBreakerOnViewModel>()
                .AddScoped<CommissioningCompletedViewModel>()
                .AddScoped<CommissioningTripCountdownViewModel>()
                .AddScoped<TripCloseOcrAcknowledgePopupViewModel>()
                .AddScoped<TripResetOcrCircuitBreakerViewModel>()
                .AddScoped<CommissioningTripCmdFailedViewModel>()
                .AddScoped<CommissioningTripCmdSuccessViewModel>()
                .AddScoped<CommissioningTestIntegrityViewModel>()

                .AddScoped<TestingMainPageViewModel>()
                .AddScoped<TestingIntegrityViewModel>()
                .AddScoped<TestingStartingPageViewModel>()
                .AddScoped<TripSwitchBreakerViewModel>()
                .AddScoped<TripMiddlePositionMccbViewModel>()
                .AddScoped<TripSwitchOffMccbViewModel>()
                .AddScoped<TripResetMccbViewModel>()
                .AddScoped<TestingCurveChoicesViewModel>()
                .AddScoped<OacTestViewModel>()
                .AddScoped<ZsiTestViewModel>()
                .AddScoped<PtaTestViewModel>()
                .AddScoped<TestingInhibitCommandViewModel>()

                .AddScoped<GeneralSettingsViewModel>()
                .AddScoped<SettingsProtectionViewModel>()
                .AddScoped<SettingsProtectionBasicViewModel>()
                .AddScoped<SettingsProtectionEnergyViewModel>()
                .AddScoped<SettingsProtectionMccbSmartViewModel>()
                .AddScoped<SettingsProtectionMccbElectronicsViewModel>()
                .AddScoped<SettingsAlarmsViewModel>()
                .AddScoped<SettingsAlarmsBasicViewModel>()
                .AddScoped<SettingsAlarmsEnergyViewModel>()
                .AddScoped<SettingsAlarmsMccbViewModel>()
                .AddScoped<SettingsConfigurationViewModel>()
                .AddScoped<SettingsConfigurationBasicViewModel>()
                .AddScoped<SettingsConfigurationEnergyViewModel>()
                .AddScoped<SettingsConfigurationMccbSmartViewModel>()
                .AddScoped<SettingsConfigurationMccbElectronicsViewModel>()
                .AddScoped<SettingsMaintenanceViewModel>()
                .AddScoped<SettingsMaintenanceBasicViewModel>()
                .AddScoped<SettingsMaintenanceEnergyViewModel>()
                .AddScoped<AdvancedProtectionSettingsViewModel>()
                .AddScoped<PasswordSettingsViewModel>()
                .AddScoped<GroupAlarmViewModel>()

                .AddScoped<GeneralCommandsViewModel>()
                .AddScoped<CommandsFirstPage>()
                .AddScoped<CommandsSwitchProfileViewModel>()
                .AddScoped<CommandsOpenCloseViewModel>()
                .AddScoped<CommandOpenCloseStartCountdownViewModel>()
                .AddScoped<CommandsOpenCloseCountdownViewModel>()
                .AddScoped<CommandsOpenCloseSuccessfulViewModel>()
                .AddScoped<CommandsOpenCloseFailedViewModel>()

                .AddScoped<IMasterHashGeneratorHelper, MasterHashGeneratorHelper>()
                .AddScoped<ISerialNumberValidatorHelper, SerialNumberValidatorHelper>()

                // Hardware com related
                .AddSingleton<IDeviceManager, DeviceManager>()
                .AddSingleton<IBusinessService, BusinessService>()
                .AddSingleton<IProductService, ProductService>()
                .AddSingleton<IDataService, DataService>()
                .AddSingleton<IDeviceHandler, DeviceHandler>()

                // Dependency: My Braroren Auth
                .AddSingleton<IMyBrarorenProfileProvider, MyBrarorenProfileProvider>();

            // Dependency: Language
            ITextProvider textProvider = new TextProvider();
            // The same instance is later passed to HtmlReportEngineFactory, so the UI and the
            // reports share one text provider.
            DependencyInjection.ServiceCollection().AddSingleton(textProvider);

            // Dependency: file io
            IFileWrapper fileWrapper = new FileWrapper();
            // The same instance also goes to the report engine factory below.
            DependencyInjection.ServiceCollection().AddSingleton(fileWrapper);

            // Dependency: Process
            DependencyInjection.ServiceCollection().AddSingleton<IProcessWrapper, ProcessWrapper>();

            // Dependency: Report
            DependencyInjection.ServiceCollection().AddSingleton<IReportDataFactory, ReportDataFactory>(); ;
            // Registered by type, so the provider creates these factories only when they are first
            // requested.
            DependencyInjection.ServiceCollection().AddSingleton<IGeneratePdfReportFactory, GeneratePdfReportFactory>();
            // Built by hand rather than by the container, so it receives the text provider and
            // file wrapper instances created above.
            IReportEngineFactory reportEngineFactory = new HtmlReportEngineFactory(textProvider, fileWrapper);
            // Templates are found relative to the install folder captured in the constructor,
            // not the working directory. Starting from another folder does not change which
            // templates are used.
            IReportEngine reportEngine = reportEngineFactory.Create(Path.Combine(_applicationPath, "Reports", "Templates"));
            // The engine is created once at startup and registered as a ready-made instance.
            DependencyInjection.ServiceCollection().AddSingleton(reportEngine);

            // ApplicationVersion
            ConstantsProperties.SoftwareVersion = new ApplicationVersion()
            {
                Version = Configuration.GetSection("SoftwareVersion")["version"],
                Date = Configuration.GetSection("SoftwareVersion")["date"]
            };

            // Language
            ConstantsProperties.SoftwareLanguage = new ApplicationLanguage()
            {
                UiCulture = Configuration.GetSection("SoftwareLanguage")["ui"],
            };

            // Update
            ConstantsProperties.UserSoftwareUpdateOption = UpdateSoftwareOption.GetUpdateSoftwareOption(Configuration);

            // Colors
            IColorProvider colorProvider = new ColorProvider(FindResource("LightYellowBrush") as Brush, FindResource("OffWhiteBrush") as Brush);
            // FindResource throws if either key is missing from the resources. If a resource is
            // not a Brush, the as cast passes null to ColorProvider instead.
            DependencyInjection.ServiceCollection().AddSingleton(colorProvider);


            // Takes a snapshot of the registrations. Anything added to the collection after this
            // line is not available from this provider.
            DependencyInjection.ServiceProvider = DependencyInjection.ServiceCollection().BuildServiceProvider();
            #endregion Dependency Injection

            // GetRequiredService throws if LoginView was never registered.
            LoginView login = DependencyInjection.ServiceProvider.GetRequiredService<LoginView>();

            LoginViewModel? loginViewModel = DependencyInjection.ServiceProvider.GetRequiredService<LoginViewModel>();
            // Awake is called before the window is shown, so the view model is prepared when the
            // login view first appears.
            loginViewModel?.Awake();

            // Show is not modal, so OnStartup returns and the WPF message loop keeps the app
            // running.
            login.Show();
        }






        /// <summary>
        /// OnExit also runs after the early shutdown of a second instance. In that case the
        /// provider may never have been built, so the lookup is wrapped in try/catch.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                // Because the provider is used without scopes, this resolves the same
                // LoginViewModel that OnStartup woke up.
                LoginViewModel? loginViewModel = DependencyInjection.ServiceProvider.GetRequiredService<LoginViewModel>();
                loginViewModel?.OnExit();
            }
            catch (Exception exception)
            {
                // Errors are logged and not rethrown, so a failure in the view model's exit
                // handling does not stop base.OnExit.
                Logger.Error(exception);
            }

            // Runs last, after the login view model's exit handling, whether or not that handling
            // failed.
            base.OnExit(e);
        }

        #endregion Overrides
    }
}
