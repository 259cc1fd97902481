/*
 * Renders the shipped commissioning and testing templates through the HTML report engine and
 * checks the generated markup. Each test builds report data in memory and loads a template by
 * name. PreprocessReport must succeed before GetGeneratedHtmlReport is read. A stub text provider
 * returns "text:" plus the key, so translated strings can be matched exactly. A file wrapper turns
 * backslash paths into the local separator. The template folder is found by walking up from the
 * test binaries, and the factory is disposed after each test.
 */
using Braroren.Selneren.Common.Interfaces.Wrappers.IO;
using Braroren.Selneren.UI.Interfaces.Providers;
using Braroren.Selneren.UI.Interfaces.Reports;
using Braroren.Selneren.UI.Reports;
using Braroren.Selneren.UI.Reports.Commissioning;
using Braroren.Selneren.UI.Reports.Factories;
using Xunit;

namespace Braroren.Selneren.Tests.Reports
{
    /// <summary>
    /// Fills the shipped templates as GeneratePdfReport does, with the engine App wires
    /// (HtmlReportEngineFactory over the template folder): LoadReport, PreprocessReport, then the
    /// generated HTML that the PDF is made from. The data is laid out as ReportDataFactory lays it;
    /// that factory's methods name WPF types, so they cannot run here.
    /// </summary>
    public sealed class ReportTests : IDisposable
    {
        /// <summary>
        /// The factory is built with both stubs, and the engine it creates reads every template
        /// through them.
        /// </summary>
        private readonly HtmlReportEngineFactory _engineFactory = new(new KeyTextProvider(), new BackslashFileWrapper());
        private readonly IReportEngine _engine;

        public ReportTests()
        {
            // xUnit makes a new instance for each test, so each test gets its own engine over the
            // template folder.
            _engine = _engineFactory.Create(TemplateFolder());
        }

        public void Dispose()
        {
            _engineFactory.Dispose();
        }

        [Fact]
        public void CommissioningReportForTwoDevicesShowsProjectPersonDevicesAndTestResult()
        {
            var data = new CommissioningReportData
            {
                Translations = new CommissioningReportTranslationEntries(),
                ProjectName = "Harbour substation",
                NotesLine1 = "Checked on site",
                UncommissonedDevice = 2,
                Person = Person(),
                Devices = new[] { Device("SN-0001"), Device("SN-0002") }
            };
            var report = _engine.LoadReport(HtmlReportTemplateNames.CommissioningReportTemplate);

            // PreprocessReport has to return true before the generated HTML is read.
            Assert.True(report.PreprocessReport(data));
            var html = report.GetGeneratedHtmlReport();

            Assert.Contains("<h1>text:CommissioningReport</h1>", html);
            Assert.Contains("<h2>Harbour substation</h2>", html);
            Assert.Contains("<td>Anna Berg</td>", html);
            Assert.Contains("Checked on site", html);
            Assert.Contains("<td>SN-0001</td>", html);
            Assert.Contains("<td>SN-0002</td>", html);
            // The settings section renders its name, the parameter name and then the value; the
            // template adds a trailing space after the value.
            Assert.Contains(">text:LongTime</td><td width=\"30%\">Ir</td><td>800A </td>", html);
            Assert.Contains(TestResultRow, html);
            // Any "ifCond:" left in the output would mean a conditional block of the template was
            // not resolved.
            Assert.DoesNotContain("ifCond:", html);
        }

        [Fact]
        public void TestingReportShowsDeviceAndTestResults()
        {
            var device = Device("SN-0003");
            // IsZsiTested is set, so the ZSI row with its translated status is expected in the
            // output.
            device.IsZsiTested = true;
            device.ZsiStatus = "text:Done";
            var data = new TestingReportData { Translations = new CommissioningReportTranslationEntries(), Person = Person(), Device = device };
            var report = _engine.LoadReport(HtmlReportTemplateNames.TestingReportTemplate);

            Assert.True(report.PreprocessReport(data));
            var html = report.GetGeneratedHtmlReport();

            Assert.Contains("<h1>text:TestingReport</h1>", html);
            Assert.Contains("<td>Anna Berg</td>", html);
            Assert.Contains("<td>SN-0003</td>", html);
            Assert.Contains("<td>text:ZSITest</td><td>text:Done</td>", html);
            Assert.Contains(TestResultRow, html);
            Assert.DoesNotContain("ifCond:", html);
        }

        /// <summary>
        /// Both reports use Device, so both must contain this row. TargetValue 1600, the delay, the
        /// min–max range with its unit and Status true (rendered "OK") all appear in it.
        /// </summary>
        private const string TestResultRow = "<td>L1</td><td>Ir</td><td>1600</td><td>40 ms</td><td>30 - 60 s </td><td>OK</td>";

        private static ReportPerson Person()
        {
            // The first name alone carries the full name that both reports show in a table cell.
            return new ReportPerson { FirstName = "Anna Berg", CompanyName = "Berg Elektro", CompanyAddressL1 = "Main street 1 , 12345 , Oslo" };
        }

        /// <summary>
        /// A device as ReportDataFactory lays it out: sections of settings, results by phase and
        /// target.
        /// </summary>
        private static ReportDevice Device(string serial)
        {
            return new ReportDevice
            {
                ProductName = "Feeder",
                ProductDisplayDescription = "ACB Sentinel LSI, In : 1000A",
                SerialNo = serial,
                CommissionedStatus = new ReportCommissionedStatus { Status = "text:Success" },
                ProtectionSettingsStatus = "text:Done",
                TripCurveTestStatus = "text:Done",
                IsTrippingCurveTested = true,
                L1IsSelected = true,
                DeviceSettings = new List<ReportDeviceSetting>
                {
                    new() { SectionName = "text:LongTime", Parameters = new List<ReportDeviceParameter> { new() { Name = "Ir", Value = "800A" }, new() { Name = "Tr", Value = "10s" } } }
                },
                TestResult = new List<ReportPhaseTestResult>
                {
                    new()
                    {
                        // L1IsSelected is set on the device, which matches this phase label in the
                        // rendered result row.
                        Phase = "L1",
                        Parameters = new List<ReportParameterTestResult>
                        {
                            new() { TargetName = "Ir", Tests = new List<ReportTestResult> { new() { TargetValue = 1600, TargetDelayInSeconds = 40, MinValue = "30", MaxValue = "60", MaxValueUnit = "s", Status = true } } }
                        }
                    }
                }
            };
        }

        private static string TemplateFolder()
        {
            // The search starts at the test binary folder and climbs one parent at a time until a
            // folder holds the UI project.
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(folder.FullName, "003_BrarorenSelnerenUI")))
            {
                folder = folder.Parent;
            }

            // The templates sit under src/Reports/Templates inside that UI project folder.
            return Path.Combine(folder.FullName, "003_BrarorenSelnerenUI", "src", "Reports", "Templates");
        }

        private sealed class KeyTextProvider : ITextProvider
        {
            /// <summary>
            /// The key is returned with a "text:" prefix instead of a translation, so a key such as
            /// CommissioningReport shows up as "text:CommissioningReport".
            /// </summary>
            public string GetText(string key) => "text:" + key;
        }

        /// <summary>
        /// The engine joins the template folder and file with Windows separators.
        /// </summary>
        private sealed class BackslashFileWrapper : IFileWrapper
        {
            /// <summary>
            /// Backslashes are swapped for the platform separator, so the Windows-style paths the
            /// engine builds still open on other systems.
            /// </summary>
            public string ReadAllText(string path) => File.ReadAllText(path.Replace('\\', Path.DirectorySeparatorChar));
        }
    }
}
