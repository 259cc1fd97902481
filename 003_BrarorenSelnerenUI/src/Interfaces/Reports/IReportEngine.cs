namespace Braroren.Selneren.UI.Interfaces.Reports
{
    /// <summary>
    /// Loads HTML report templates by id and turns a prepared report into PDF bytes.
    /// </summary>
    public interface IReportEngine
    {
        /// <summary>
        /// load a report according to the report id
        /// </summary>
        /// <param name="reportId">the template name need to exist in template folder</param>
        IHtmlReport LoadReport(string reportId);
        /// <summary>
        /// Expects a report that has already been preprocessed.
        /// </summary>
        byte[] RenderPdf(IHtmlReport report);
    }
}
