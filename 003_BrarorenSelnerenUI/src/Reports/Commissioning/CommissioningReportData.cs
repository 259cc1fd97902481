/*
 * Data model for commissioning and testing reports. CommissioningReportData covers an array of
 * devices, and TestingReportData covers a single device. Both inherit six note lines plus an
 * overflow line from ReportNotesData, which carries CommissioningReportTranslationEntries through
 * the generic ReportData base. A ReportDevice bundles identification, commissioning status,
 * per-phase test results and setting sections, plus flags for which tests ran and what was
 * selected. Translation entries start with English default texts.
 */
using System.Collections.Generic;
using System.Linq;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs.Data;
using Braroren.Selneren.UI.Helpers;

namespace Braroren.Selneren.UI.Reports.Commissioning
{
    /// <summary>
    /// Multi-device counterpart of TestingReportData: the same project, company, person and notes
    /// fields, but an array of devices.
    /// </summary>
    public class CommissioningReportData : ReportNotesData
    {
        public string ProjectName { get; set; }

        public string LimitedNotes { get;set; }

        public string AplicationPath { get; set; }

        public CommissioningReportCompanyData Company { get; set; }

        public ReportDevice[] Devices { get; set; }

        public ReportPerson Person { get; set; }

        public int UncommissonedDevice { get; set; }

    }

    /// <summary>
    /// Each label starts with an English default, so a report still shows readable text if no
    /// translation is assigned. Every default ends with an asterisk except DeviceText,
    /// CommissionedText, Summary, Page and DevicesText.
    /// </summary>
    public class CommissioningReportTranslationEntries
    {
        public string Company { get; set; } = "Company:*";
        public string CompanyStamp { get; set; } = "Company stamp*";
        public string Address { get; set; } = "Address :*";
        public string FullName { get; set; } = "FullName :*";
        public string Signature { get; set; } = "Signature*";
        public string CommissioningReportPerformedBy { get; set; } = "Commissioning performed with care by*";
        public string CommissioningReport { get; set; } = "Commissioning report*";
        public string Notes { get; set; } = "Notes*";
        public string DeviceSerialN { get; set; } = "Serial No:*";
        public string DeviceType { get; set; } = "Type :*";
        public string Device { get; set; } = "Circuit breaker*";
        public string ProtectionSettings { get; set; } = "Protection settings :*";
        public string TripCommand { get; set; } = "Tripping command*";
        public string CommissioningSteps { get; set; } = "Steps*";
        public string TestPoints { get; set; } = "Test points*";
        public string DeviceValue { get; set; } = "Device value*";
        public string CommissioningResult { get; set; } = "Commissioning result*";
        public string DeviceText { get; set; } = "Device";
        public string CommissionedText { get; set; } = "commissioned";
        public string Summary { get; set; } = "Summary";
        public string Page { get; set; } = "Page";
        public string DevicesText { get; set; } = "Devices";
        public string TestsPerformed { get; set; } = "Tests performed*";
        public string TestingIntegrity { get; set; } = "Testing integrity*";
        public string ReadyToProtect2 { get; set; } = "Ready to protect*";
        public string PowerFunction { get; set; } = "Power function*";

        public string ElectricalHardware { get; set; } = "Electrical hardware*";
        public string Suite { get; set; } = "Suite ...*";
        public string Type { get; set; } = "Type*";
        public string ConfigID { get; set; } = "Config ID*";
        public string TestingReport { get; set; } = "Testing report*";
        public string TestingPerformed { get; set; } = "Testing performed with care by*";
        public string TestInhibitDevice { get; set; } = "Device*";
        public string TestTrippingCurve { get; set; } = "Tripping curve test*";
        public string Poles { get; set; } = "Poles*";
        public string TripTypes2 { get; set; } = "Trip types*";
        /// <summary>
        /// TripCommand2 is a separate label from TripCommand: its default reads "Trip command*"
        /// rather than "Tripping command*".
        /// </summary>
        public string TripCommand2 { get; set; } = "Trip command*";
        public string ZSITest { get; set; } = "ZSI test*";
        public string OACContactsTest { get; set; } = "OAC contacts test*";
        public string PTAContactsTest { get; set; } = "PTA contacts test*";
        public string Annex { get; set; } = "Annex*";
    }

    public class TestItemReport
    {
        public bool Status { get; set; }
        public string Phase { get; set; }
        public string TargetName { get; set; }
    }

    public class ReportCommissionedStatus
    {

        /// <summary>
        /// Nullable, so the status can carry no commissioning date.
        /// </summary>
        public System.DateTime? LastCommissioningDate { get; set; }
        public string Status { get; set; }
    }

    public class ReportDeviceSetting
    {
        public string SectionType { get; set; }
        public string Icon { get; set; }
        public string SectionName { get; set; }
        public List<ReportDeviceParameter> Parameters { get; set; }
        /// <summary>
        /// This property and ParametersWithoutFirstOne split Parameters so the first entry can be
        /// handled apart from the rest; [A,B,C] gives A and [B,C]. First() throws
        /// InvalidOperationException on an empty list and ArgumentNullException when Parameters is
        /// null.
        /// </summary>
        public ReportDeviceParameter FirstParameter { get
        {
            return Parameters.First();
        } }
        public List<ReportDeviceParameter> ParametersWithoutFirstOne { get
        {
            // Builds a new list on every read. A one-item or empty list gives an empty result.
            return Parameters.Skip(1).ToList();
        } }
    }

    public class ReportDeviceParameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Value2 { get; set; }
        public int SeparationLine { get; set; }
    }

    /// <summary>
    /// Groups results by phase: each target parameter under a phase holds its own list of
    /// ReportTestResult entries.
    /// </summary>
    public class ReportPhaseTestResult
    {

        /// <summary>
        /// A string that is stored as given and not derived from Parameters.
        /// </summary>
        public string NrTests { get; set; }
        public string Phase { get; set; }
        public List<ReportParameterTestResult> Parameters { get; set; }
    }

    public class ReportTestResult
    {
        public int Count { get; set; }
        public int MaxCount { get; set; }
        public bool Status { get; set; }
        /// <summary>
        /// The targets are doubles, while MinValue, MaxValue, its unit and NoTrip are strings that
        /// arrive as text.
        /// </summary>
        public double TargetValue { get; set; }
        public double TargetDelayInSeconds { get; set; }


        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public string MaxValueUnit { get; set; }
        public string NoTrip { get; set; }
    }

    public class ReportParameterTestResult
    {
        public string TargetName { get; set; }
        public List<ReportTestResult> Tests { get; set; }
    }


    /// <summary>
    /// ProtectionSettings, TripCurveTest and TripCommand each have a status string and a Done flag.
    /// ZSI, OAC and PTA have only a status string and an Is...Tested flag.
    /// </summary>
    public class ReportDevice
    {
        public string ProductName { get; set; }
        public string ProductLabel { get; set; }
        public string Reference { get; set; }
        public string ProductType { get; set; }
        public string ProductFamily { get; set; }
        public int NumberOfPoles { get; set; }
        public int IdentifierLocationOfProduct { get; set; }
        public string ProductDisplayDescription { get; set; }
        public ReportCommissionedStatus CommissionedStatus { get; set; }
        public List<ReportPhaseTestResult> TestResult { get; set; }
        public System.Collections.Generic.List<ReportDeviceSetting> DeviceSettings { get; set; }
        public string SerialNo { get; set; }
        public string ConfigId { get; set; }
        public string ProtectionSettingsStatus { get; set; }
        public bool ProtectionSettingsDone { get; set; }
        public string TripCurveTestStatus { get; set; }
        public bool TripCurveTestDone { get; set; }
        public string TripCommandStatus { get; set; }
        public string ZsiStatus { get; set; }
        public string OacStatus { get; set; }
        public string PtaStatus { get; set; }
        public bool TripCommandDone { get; set; }
        public bool IsGfTested { get; set; }
        public bool IsIiTested { get; set; }
        /// <summary>
        /// Selection flags: GfSelected, one flag each for L1, L2, L3 and N, and StdSelected,
        /// LtdSelected and InstSelected.
        /// </summary>
        public bool GfSelected { get; set; }
        public bool L1IsSelected { get; set; }
        public bool L2IsSelected { get; set; }
        public bool L3IsSelected { get; set; }
        public bool NIsSelected { get; set; }
        public bool StdSelected { get; set; }
        public bool LtdSelected { get; set; }
        public bool InstSelected { get; set; }
        public bool ReadyToProtectSelected { get; set; }
        public bool ProtectionFunctionSelected { get; set; }
        public bool ElectronicHardwareSelected { get; set; }
        public string DeviceInfo { get; set; }
        public bool IsTrippingCurveTested { get; set; }
        public bool IsIntegrityTested { get; set; }
        public bool IsTrippingCommandTested { get; set; }
        public bool IsZsiTested { get; set; }
        public bool IsOacTested { get; set; }
        public bool IsPtaTested { get; set; }
    }

    /// <summary>
    /// Notes are split into six fixed lines plus NotesLineAdditional. NotesAreToLong is a plain
    /// settable flag and is not computed from the lines.
    /// </summary>
    public class ReportNotesData : ReportData<CommissioningReportTranslationEntries>
    {
        public string NotesLine1 { get; set; }
        public string NotesLine2 { get; set; }
        public string NotesLine3 { get; set; }
        public string NotesLine4 { get; set; }
        public string NotesLine5 { get; set; }
        public string NotesLine6 { get; set; }
        public string NotesLineAdditional { get; set; }
        public bool NotesAreToLong { get; set; }
    }

    /// <summary>
    /// Single-device version of CommissioningReportData with the same members, except that Device
    /// replaces the Devices array.
    /// </summary>
    public class TestingReportData : ReportNotesData
    {
        public string ProjectName { get; set; }

        public string AplicationPath { get; set; }

        public string LimitedNotes { get; set; }

        public CommissioningReportCompanyData Company { get; set; }

        public ReportDevice Device { get; set; }

        public ReportPerson Person { get; set; }

        public int UncommissonedDevice { get; set; }

    }
}
