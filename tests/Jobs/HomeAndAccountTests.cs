using System.Reflection;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Product;
using Braroren.Selneren.Tests.Helpers;
using Braroren.Selneren.UI.Helpers;
using Braroren.Selneren.UI.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Braroren.Selneren.Tests.Jobs
{
    /// <summary>
    /// Job 1 (home page, device information, config-id edit, connect/disconnect check) through
    /// ProductService as DeviceHandler calls it, on the simulated MCCB trip unit; job 8 (user
    /// account page and language choice) through the view models that run without WPF, with
    /// DataService's update check served by a loopback proxy and its files in a temporary
    /// LocalApplicationData (XDG_DATA_HOME).
    /// </summary>
    public sealed class HomeAndAccountTests : DeviceTestBase
    {
        private readonly string _dataHome = Directory.CreateTempSubdirectory().FullName;
        private readonly string _savedDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly (UserProfile, ApplicationVersion, string) _savedConstants =
            (ConstantsProperties.CurrentUserProfile, ConstantsProperties.SoftwareVersion, ConstantsProperties.SelectedLanguage);

        public HomeAndAccountTests() : base(s => s.AddSingleton<IDataService, DataService>())
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
            Directory.CreateDirectory(DataService.RessourcesLocalApplicationDataFolder);
        }

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _savedDataHome);
            Directory.Delete(_dataHome, true);
            (ConstantsProperties.CurrentUserProfile, ConstantsProperties.SoftwareVersion, ConstantsProperties.SelectedLanguage) = _savedConstants;
            base.Dispose();
        }

        /// <summary>
        /// An MCCB LSI: the connection check and the identity it reads, the type and range that pick
        /// the dashboard, the information page's edits read back with the production year and
        /// software version, a refused edit, and a lost device.
        /// </summary>
        [Fact]
        public void HomePage_ConnectionCheckPicksTheMccbDashboard_InformationEditsReachTheDevice_AndALostDeviceReadsAsDisconnected()
        {
            Given(("Trip unit type", 7), ("Product Range", 1), ("Serial number", 4711), ("Production Year", 2024),
                ("Sw Version Major", 2), ("Sw Version Minor", 5), ("Sw Version Micro", 7));
            _device.SetText("Identification Field", "CFG-1", 0);

            // DeviceHandler's two-second check connects; MainWindowViewModel then reads the identity.
            Assert.True(_service.IsConnected());
            _service.ReadSerialNumber();
            _service.ReadProductCodeId();
            Assert.Equal(("4711", "CFG-1"), (Product.SerialNumber, Product.ProductCodeId));

            // HomePageViewModel.ReloadData: the device type picks the MCCB dashboard.
            _service.ReadDeviceType();
            _service.ReadProductRange();
            Assert.Equal(("MCCB LSI", "HW+"), (Product.DeviceType, Product.ProductRange));
            Assert.True(ProductService.IsProductMCCBElectronics(Product.DeviceType));
            Assert.False(ProductService.IsProductACBEnergy(Product.DeviceType) || ProductService.IsProductMCCBSmart(Product.DeviceType));

            // EditConfigIdViewModel.SaveConfigId for its three options, then
            // InformationAboutOcrViewModel.Awake reads them back as it does for an MCCB LSI.
            _service.SetConfigId("CFG-2");
            _service.SetCustomField1("Feeder 7");
            _service.SetLastCommissiong("13/12/2026");
            _service.ReadAllIdentificationInformationsForMccb();
            _service.ReadCustomFieldsForMccb();
            Assert.Equal(("CFG-2", "Feeder 7", "13/12/2026"), (Product.ProductCodeId, Product.CustomField1, Product.LastCommissioning));
            Assert.Equal(("2024", "2", "5", "7"), (Product.ProductionYear, Product.MajorVersion, Product.MinorVersion, Product.MacroVersion));

            // A write the device refuses leaves the information page on the device's value.
            _device.Refuse(0x1E, 0x02, 3);
            _service.SetConfigId("CFG-3");
            _service.ReadProductCodeId();
            Assert.Equal("CFG-2", Product.ProductCodeId);

            // The device goes away: the next check reads disconnected, which shows the disconnect pop-up.
            _device.Dispose();
            Assert.False(_service.IsConnected());
        }

        /// <summary>
        /// An ACB Sentinel LSI (the Basic refinement stands in for the cable's): HomePageBasicViewModel
        /// reads the dashboard, the trip counters summed and the LEDs; InformationAboutOcrViewModel
        /// reads the identity, the identification field's slots without their padding.
        /// </summary>
        [Fact]
        public void HomePage_BasicDashboardSumsTheTripCounters_AndTheInformationPageShowsTheUnpaddedIdentity()
        {
            File.Copy(Utils.RefinmentBasicFile, Utils.RefinmentMCCBFile, overwrite: true);
            foreach (var (name, value) in new[] { ("Trip unit type", 1L), ("Long trip counter", 2L), ("Ground trip counter", 3L), ("Low battery status", 1L), ("ICU", 50L), ("Body Production Year", 24L) })
                _device.Set(name, value);
            _device.Set("Led status common LEDs", 1, 0);
            _device.SetText("Identification Field", "CFG-9", 0);
            _device.SetText("Identification Field", "SN-2", 2);

            _service.ReadAllDataForHomePage();
            _service.ReadTripsCounters();
            _service.ReadLedStatus();
            Assert.Equal(("ACB Sentinel LSI", "5", "ON", "On"), (Product.DeviceType, Product.TotalTrips, Product.LedStatus, Product.Battery));
            Assert.False(ProductService.IsProductACBEnergy(Product.DeviceType) || ProductService.IsProductMCCBElectronics(Product.DeviceType));

            _service.ReadAllIdentificationInformations();
            Assert.Equal(("50", "24", "CFG-9", "SN-2"), (Product.BreakingCapacity, Product.ProductionYear, Product.ProductCodeId, Product.IdentificationFieldSerialNumber));
        }

        [Fact]
        public void AccountPage_ShowsTheCompanyAndTheNewerVersion_LinksFollowTheChosenLanguage_AndAnEmptyCompanyIsHidden()
        {
            DependencyInjection.ServiceProvider = _provider;
            ConstantsProperties.SoftwareVersion = new ApplicationVersion { Version = "1.2.0", Date = "01.06.2025" };
            // A stored language makes the page apply it through WPF's resources; none is stored here.
            ConstantsProperties.SelectedLanguage = null;
            ConstantsProperties.CurrentUserProfile = new UserProfile("1", "Ada", "Lind", "ada@example.org", "Lind Electric", "1 Rue Haute", "75001", "Paris", "France", "active");
            string update = "<UpdateFileContent><Version>1.3.0</Version><Title>New release</Title><Message>A new version</Message>"
                + "<MessageMultiLanguages><DE>Eine neue Version</DE></MessageMultiLanguages></UpdateFileContent>";
            using var server = new LoopbackUpdateServer(update, update, null);

            var account = new UserAccountViewModel(null);

            Assert.Equal(("Ada Lind", "Lind Electric", "1 Rue Haute", "75001 Paris", "France"),
                (account.Username, account.CompanyName, account.CompanyAddressLine1, account.CompanyAddressLine2, account.CompanyAddressLine3));
            Assert.True(account.IsCompanyDataAvailable);
            Assert.Equal((true, "1.3.0", "1.2.0", new DateTime(2025, 6, 1)), (account.IsUpdateButtonEnable, account.LastVersion, account.CurrentVersion, account.CurrentVersionDate));
            Assert.Contains("/_en/", account.MyAccountLink);

            // The language page maps the chosen name to its code and hands it on to be applied;
            // the account page's links follow it when the page is shown again.
            var language = new ChangeLanguageViewModel();
            string applied = null;
            language.ChangeLanguage += (s, e) => applied = ((ChangeLanguageEventArgs)e).SelectedLanguage;
            language.SelectedLanguage = "Deutsch";
            Assert.Equal(("DE", "DE"), (applied, ConstantsProperties.SelectedLanguage));
            account.Awake();
            Assert.Contains("/_de/", account.MyAccountLink);
            Assert.Equal(LanguageSelection.LanguageOptions().Order(), LanguageSelection.LanguageMapping().Keys.Order());

            // A profile without company data hides the block; with no update published the
            // installed version shows as the latest and the update button stays off.
            ConstantsProperties.SelectedLanguage = null;
            ConstantsProperties.CurrentUserProfile = new UserProfile("2", "Bo", "Berg", "bo@example.org", null, null, null, null, null, null);
            var bare = new UserAccountViewModel(null);
            Assert.False(bare.IsCompanyDataAvailable);
            Assert.Equal((false, "1.2.0"), (bare.IsUpdateButtonEnable, bare.LastVersion));
        }
    }
}
