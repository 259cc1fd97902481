namespace Braroren.Selneren.UI.Reports.Commissioning
{
    /// <summary>
    /// Who performed the commissioning or test, as printed on the report; the company address is
    /// cut into lines of 35 characters.
    /// </summary>
    public class ReportPerson
    {
        public string FirstName { get; set; }

        public string CompanyName { get; set; }

        public string CompanyAddressL1 { get; set; }

        public string CompanyAddressL2 { get; set; }

        public string CompanyAddressL3 { get; set; }
    }

    /// <summary>
    /// Company block of the report data; no report fills it yet.
    /// </summary>
    public class CommissioningReportCompanyData
    {
    }
}
