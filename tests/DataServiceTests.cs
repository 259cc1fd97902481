/*
 * Runs DataService against the reference spreadsheets shipped beside the test assembly and against
 * user files written under a throwaway data home. Each test gets a new temporary folder as
 * XDG_DATA_HOME, from which .NET resolves LocalApplicationData on Unix. Dispose restores the old
 * value and deletes the folder, so every test starts with no saved user files. One test reads the
 * reference tables into the static ConstantsProperties lists. The other saves commissioning
 * history and the report user, clears both statics, then reads them back from disk.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Data;
using Xunit;

namespace Braroren.Selneren.Tests
{
    /// <summary>
    /// DataService's jobs on the shipped Excel reference data (Resources beside the test
    /// assembly) and on the user files, which land in a temporary LocalApplicationData
    /// (XDG_DATA_HOME) for the test's duration.
    /// </summary>
    public sealed class DataServiceTests : IDisposable
    {
        private const string DataHomeVariable = "XDG_DATA_HOME";
        /// <summary>
        /// Field initializers run before the constructor body, so the folder already exists when
        /// the variable is pointed at it.
        /// </summary>
        private readonly string _dataHome = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// This may be null when the variable was unset; setting it back to null in Dispose removes
        /// it again.
        /// </summary>
        private readonly string _savedDataHome = Environment.GetEnvironmentVariable(DataHomeVariable);
        private readonly DataService _service = new();

        public DataServiceTests()
        {
            // This must come before the folder below is created, so that the folder is made under
            // the temporary home.
            Environment.SetEnvironmentVariable(DataHomeVariable, _dataHome);
            // App creates this folder at first start, when it copies its settings there.
            Directory.CreateDirectory(DataService.RessourcesLocalApplicationDataFolder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(DataHomeVariable, _savedDataHome);
            // The recursive delete also removes the commissioning and user files the tests saved.
            Directory.Delete(_dataHome, recursive: true);
        }

        [Fact]
        public void ReferenceData_ReadsEventCategoriesAlarmDetailsAndTablesA()
        {
            // These reads fill static ConstantsProperties tables, which stay set for later tests
            // in the same process.
            _service.ReadDataFromDictionary();
            _service.ReadDataForEnergy();
            _service.ReadDataForMccb();

            // The order is checked too, so the tab order read from the sheet matters.
            Assert.Equal(["ALARM", "ERROR", "INTERNAL FAULT", "OPERATION", "PRODUCT TEST", "SETTINGS PROTECTION", "TRIP", "DEV", "DIAGNOSTIC", "SETTINGS MEASURE", "CUSTOM ALARM"],
                ConstantsProperties.EventCategoryList.Select(c => c.TabName));
            var alarm = ConstantsProperties.EventCategoryList[0].EventList[0];
            Assert.Equal(("EV_ALM_001", "Long time pre-alarm", "1", "Current"), (alarm.Tag, alarm.EventName, alarm.LogId, alarm.LogData));
            Assert.Equal("Current [Data1] A above the pre-alarm threshold", alarm.ToDisplayInData);
            // Header rows are left out.
            Assert.Equal("The circuit breaker tripped", ConstantsProperties.ActiveAlarmDetails["0"]);
            Assert.False(ConstantsProperties.ActiveAlarmDetails.ContainsKey("Alarm bit"));
            Assert.Equal("Active power total (kW)", ConstantsProperties.ActiveAlarmTableA["83"]);
            // One tuple checks both an entry and the total of six MCCB rows.
            Assert.Equal(("Active power total (kW)", 6), (ConstantsProperties.ActiveAlarmTableAMccb["10"], ConstantsProperties.ActiveAlarmTableAMccb.Count));
        }

        [Fact]
        public void CommissioningHistoryAndReportUser_AreSavedAndReadBack()
        {
            _service.ReadCommissioningFile();
            // The data home is new, so there is no saved history yet.
            Assert.Empty(ConstantsProperties.CommissioningProjectList());
            var project = new BrarorenCadProject { ProjectName = "Plant A", CurrentDateAndTime = "10:00", Notes = "Feeder 2 commissioned" };
            ConstantsProperties.SetCommissioningProjectList(new() { [project.GetHash()] = project });
            ConstantsProperties.SetUserInfoForReport(new UserProfile("7", "Ada", "Lovelace", "ada@example.org", "Works", "1 Road", "75001", "Paris", "FR", "active"));

            _service.SaveCommissioningDataToFile();
            _service.SaveUserInformationFile();
            // Clearing both statics proves that the values asserted below came from the saved
            // files and are not left over in memory.
            ConstantsProperties.SetCommissioningProjectList(null);
            ConstantsProperties.SetUserInfoForReport(null);
            _service.ReadCommissioningFile();
            _service.ReadUserInformationFile();

            Assert.Equal("Feeder 2 commissioned", ConstantsProperties.CommissioningProjectList()["Plant A~10:00"].Notes);
            var user = ConstantsProperties.UserInformationForReport;
            Assert.Equal(("Ada", "Lovelace", "Works", "Paris", "active"), (user.FirstName, user.LastName, user.CompanyName, user.City, user.MaintenanceRight));
        }
    }
}
