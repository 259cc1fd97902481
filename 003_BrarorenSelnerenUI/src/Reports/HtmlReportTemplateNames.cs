/*
 * Template IDs passed to IReportEngine.LoadReport; each must name a template in the template
 * folder.
 */
namespace Braroren.Selneren.UI.Reports
{
    public static class HtmlReportTemplateNames
    {
        public const string CommissioningReportTemplate = "CommissioningReportTemplate";
        public const string TestingReportTemplate = "TestingReport";
    }
}
