using System.Net;
using System.Net.Sockets;
using System.Text;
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
        private readonly string _dataHome = Directory.CreateTempSubdirectory().FullName;
        private readonly string _savedDataHome = Environment.GetEnvironmentVariable(DataHomeVariable);
        private readonly DataService _service = new();

        public DataServiceTests()
        {
            Environment.SetEnvironmentVariable(DataHomeVariable, _dataHome);
            // App creates this folder at first start, when it copies its settings there.
            Directory.CreateDirectory(DataService.RessourcesLocalApplicationDataFolder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(DataHomeVariable, _savedDataHome);
            Directory.Delete(_dataHome, recursive: true);
        }

        [Fact]
        public void ReferenceData_ReadsEventCategoriesAlarmDetailsAndTablesA()
        {
            _service.ReadDataFromDictionary();
            _service.ReadDataForEnergy();
            _service.ReadDataForMccb();

            Assert.Equal(["ALARM", "ERROR", "INTERNAL FAULT", "OPERATION", "PRODUCT TEST", "SETTINGS PROTECTION", "TRIP", "DEV", "DIAGNOSTIC", "SETTINGS MEASURE", "CUSTOM ALARM"],
                ConstantsProperties.EventCategoryList.Select(c => c.TabName));
            var alarm = ConstantsProperties.EventCategoryList[0].EventList[0];
            Assert.Equal(("EV_ALM_001", "Long time pre-alarm", "1", "Current"), (alarm.Tag, alarm.EventName, alarm.LogId, alarm.LogData));
            Assert.Equal("Current [Data1] A above the pre-alarm threshold", alarm.ToDisplayInData);
            // Header rows are left out.
            Assert.Equal("The circuit breaker tripped", ConstantsProperties.ActiveAlarmDetails["0"]);
            Assert.False(ConstantsProperties.ActiveAlarmDetails.ContainsKey("Alarm bit"));
            Assert.Equal("Active power total (kW)", ConstantsProperties.ActiveAlarmTableA["83"]);
            Assert.Equal(("Active power total (kW)", 6), (ConstantsProperties.ActiveAlarmTableAMccb["10"], ConstantsProperties.ActiveAlarmTableAMccb.Count));
        }

        [Fact]
        public void CommissioningHistoryAndReportUser_AreSavedAndReadBack()
        {
            _service.ReadCommissioningFile();
            Assert.Empty(ConstantsProperties.CommissioningProjectList());
            var project = new BrarorenCadProject { ProjectName = "Plant A", CurrentDateAndTime = "10:00", Notes = "Feeder 2 commissioned" };
            ConstantsProperties.SetCommissioningProjectList(new() { [project.GetHash()] = project });
            ConstantsProperties.SetUserInfoForReport(new UserProfile("7", "Ada", "Lovelace", "ada@example.org", "Works", "1 Road", "75001", "Paris", "FR", "active"));

            _service.SaveCommissioningDataToFile();
            _service.SaveUserInformationFile();
            ConstantsProperties.SetCommissioningProjectList(null);
            ConstantsProperties.SetUserInfoForReport(null);
            _service.ReadCommissioningFile();
            _service.ReadUserInformationFile();

            Assert.Equal("Feeder 2 commissioned", ConstantsProperties.CommissioningProjectList()["Plant A~10:00"].Notes);
            var user = ConstantsProperties.UserInformationForReport;
            Assert.Equal(("Ada", "Lovelace", "Works", "Paris", "active"), (user.FirstName, user.LastName, user.CompanyName, user.City, user.MaintenanceRight));
        }

        /// <summary>
        /// The update check downloads its file through the default web proxy, here a loopback
        /// listener that serves a local update file, so no request leaves the machine.
        /// </summary>
        private UpdateResult CheckForUpdate(string serverVersion)
        {
            string file = Path.Join(_dataHome, "served.xml");
            File.WriteAllText(file, $"<UpdateFileContent><Version>{serverVersion}</Version><Title>New release</Title><Message>A new version</Message>"
                + "<Link>https://updates.example/setup.exe</Link><MessageMultiLanguages><EN>A new version</EN><FR>Une nouvelle version</FR></MessageMultiLanguages></UpdateFileContent>");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var served = Task.Run(() =>
            {
                using Socket client = listener.AcceptSocket();
                var request = new StringBuilder();
                var buffer = new byte[1024];
                while (!request.ToString().Contains("\r\n\r\n"))
                    request.Append(Encoding.ASCII.GetString(buffer, 0, client.Receive(buffer)));
                byte[] body = File.ReadAllBytes(file);
                client.Send([.. Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n"), .. body]);
                return request.ToString().Split(' ')[1];
            });
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}");
            ConstantsProperties.SoftwareVersion = new ApplicationVersion { Version = "1.2.0", Date = "01.06.2025" };
            ConstantsProperties.SelectedLanguage = "FR";
            try
            {
                var update = _service.SoftwareUpdateProcess();
                return new(update, served.Wait(5000) ? served.Result : null);
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                ConstantsProperties.SelectedLanguage = "EN";
                listener.Stop();
            }
        }

        private record UpdateResult(Bll.Implementations.Updater.UpdateFileSerializable Update, string RequestedUrl);

        [Fact]
        public void SoftwareUpdate_GivesTheMessageInTheSelectedLanguage()
        {
            var newer = CheckForUpdate("1.3.0");

            Assert.Equal("http://updates.example/PowerSetup/UpdateFileHPS.xml", newer.RequestedUrl);
            Assert.Equal(("1.3.0", "New release", "Une nouvelle version"), (newer.Update.Version, newer.Update.Title, newer.Update.Message));
        }
    }
}
