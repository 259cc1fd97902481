using System.Globalization;
using Braroren.Selneren.Bll;
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Tests.Helpers;
using Braroren.Selneren.UI.Helpers;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Braroren.Selneren.Tests.Start
{
    /// <summary>
    /// The start-up rules that run without WPF, on the settings file as App sets it up: the
    /// shipped ApplicationSettings.json copied into LocalApplicationData. On Linux that folder is
    /// $XDG_DATA_HOME, pointed here at a temporary folder; on Windows the user's own file is put
    /// back afterwards.
    /// </summary>
    public sealed class StartTests : IDisposable
    {
        private readonly string _dataHome = Directory.CreateTempSubdirectory().FullName;
        private readonly string _previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly CultureInfo _previousCulture = CultureInfo.CurrentCulture;
        private readonly ApplicationVersion _previousVersion = ConstantsProperties.SoftwareVersion;
        private readonly string _previousLanguage = ConstantsProperties.SelectedLanguage;
        private readonly string _previousSettings;

        public StartTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
            _previousSettings = File.Exists(SettingsFile) ? File.ReadAllText(SettingsFile) : null;
            Directory.CreateDirectory(ConstantsProperties.RessourcesLocalApplicationDataFolder);
            File.Copy(Path.Join(AppContext.BaseDirectory, "ApplicationSettings.json"), SettingsFile, true);
        }

        public void Dispose()
        {
            if (_previousSettings != null)
            {
                File.WriteAllText(SettingsFile, _previousSettings);
            }
            else
            {
                File.Delete(SettingsFile);
            }
            File.Delete(DataService.UpdateFile);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previousDataHome);
            Directory.Delete(_dataHome, true);
            CultureInfo.CurrentCulture = _previousCulture;
            ConstantsProperties.SoftwareVersion = _previousVersion;
            ConstantsProperties.SelectedLanguage = _previousLanguage;
        }

        private static string SettingsFile => ConstantsProperties.AppSettingsLocalApplicationDataFolderFile;

        /// <summary>
        /// Read the way App reads the settings at start-up.
        /// </summary>
        private static IConfiguration Settings() => new ConfigurationBuilder().AddJsonFile(SettingsFile).Build();

        [Fact]
        public void UpdateOption_SavedChoiceIsReadBackAtTheNextStart_AndAnUnsetChoiceShowsTheReminder()
        {
            Assert.False(UpdateSoftwareOption.GetUpdateSoftwareOption(Settings()));

            UpdateSoftwareOption.SetUpdateSoftwareOption(true);

            Assert.True(ConstantsProperties.UserSoftwareUpdateOption);
            Assert.True(UpdateSoftwareOption.GetUpdateSoftwareOption(Settings()));
            Assert.NotEmpty(Settings()["UpdateOption:dontShowMeAgainUtcDateTime"]);

            UpdateSoftwareOption.SetUpdateSoftwareOption(false);

            Assert.False(UpdateSoftwareOption.GetUpdateSoftwareOption(Settings()));
            Assert.Equal(("False", ""), (Settings()["UpdateOption:dontShowMeAgain"], Settings()["UpdateOption:dontShowMeAgainUtcDateTime"]));
        }

        [Fact]
        public void UpdateOption_DontShowMeAgainHoldsForSixMonths_ThenLapsesAndIsCleared_WhateverTheCulture()
        {
            UpdateSoftwareOption.SetUpdateSoftwareOption(true);
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");

            SetChoiceTime(DateTime.UtcNow.AddMonths(-6).AddMinutes(5));
            Assert.True(UpdateSoftwareOption.GetUpdateSoftwareOption(Settings()));

            SetChoiceTime(DateTime.UtcNow.AddMonths(-6).AddMinutes(-5));
            Assert.False(UpdateSoftwareOption.GetUpdateSoftwareOption(Settings()));
            Assert.Equal(("False", ""), (Settings()["UpdateOption:dontShowMeAgain"], Settings()["UpdateOption:dontShowMeAgainUtcDateTime"]));
        }

        /// <summary>
        /// DataService uses the remembered user data only when it is complete and at most thirty
        /// days old (isValid, then isTimeout). It keeps that data DPAPI-protected, which only
        /// Windows provides, so its file round trip is not run here.
        /// </summary>
        [Theory]
        [InlineData(29, true, true)]
        [InlineData(1, false, false)]
        [InlineData(31, true, false)]
        public void RememberedUserData_IsUsedOnlyWhenCompleteAndAtMostThirtyDaysOld(int daysOld, bool complete, bool used)
        {
            var user = new BrarorenUserData
            {
                FamilyName = "Lind", GivenName = "Ada", Email = complete ? "ada@example.org" : null, MyBrarorenDataTypeOfUser = "installer",
                UpdatedAt = DateTimeOffset.UtcNow.AddDays(-daysOld).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture),
            };

            Assert.Equal(used, user.isValid() && !user.isTimeout());
        }

        /// <summary>
        /// The update file is served from this test through a loopback proxy, so the request for
        /// the update server's address, made over HTTPS, never leaves the machine. No file (404)
        /// means no update; an update offered carries its title and the message in the selected
        /// language.
        /// </summary>
        [Theory]
        [InlineData("1.2.4", true)]
        [InlineData("1.10.0", true)]
        [InlineData("2.0.0", true)]
        [InlineData("1.2.3", false)]
        [InlineData("1.1.9", false)]
        [InlineData(null, false)]
        public void SoftwareUpdate_IsOfferedOnlyWhenTheUpdateFileHasAHigherVersion(string serverVersion, bool offered)
        {
            ConstantsProperties.SoftwareVersion = new ApplicationVersion { Version = "1.2.3", Date = "01.02.2026" };
            ConstantsProperties.SelectedLanguage = "FR";
            var updateFile = serverVersion == null ? null
                : $"<UpdateFileContent><Version>{serverVersion}</Version><Title>New</Title><Message>New version</Message>"
                    + "<MessageMultiLanguages><EN>New version</EN><FR>Une nouvelle version</FR></MessageMultiLanguages></UpdateFileContent>";

            using var server = new LoopbackUpdateServer(updateFile);
            var update = new DataService().SoftwareUpdateProcess();

            Assert.True(server.Requests.TryTake(out string request, 5000));
            Assert.Equal("CONNECT updates.example:443 HTTP/1.1 | GET /PowerSetup/UpdateFileHPS.xml HTTP/1.1", request);
            Assert.Equal(offered ? (serverVersion, "New", "Une nouvelle version") : (null, null, null), (update?.Version, update?.Title, update?.Message));
        }

        private static void SetChoiceTime(DateTime utcTime)
        {
            var json = JObject.Parse(File.ReadAllText(SettingsFile));
            json["UpdateOption"]["dontShowMeAgainUtcDateTime"] = utcTime.ToString(CultureInfo.InvariantCulture);
            File.WriteAllText(SettingsFile, json.ToString());
        }
    }
}
