using System;

namespace Braroren.Selneren.UI.Interfaces.Reports
{
    /// <summary>
    /// Call PreprocessReport first; GetGeneratedHtmlReport renders with the data prepared there.
    /// </summary>
    public interface IHtmlReport
    {
        /// <summary>
        /// Prepare the data passed in parameter for the report.
        /// </summary>
        /// <param name="reportData">Data for the report, match the report type</param>
        /// <returns>the preparation was succesful</returns>
        bool PreprocessReport(Object reportData);
        /// <summary>
        /// Render the report according to the loaded template.
        /// </summary>
        /// <returns>the report in HTML</returns>
        string GetGeneratedHtmlReport();
    }
}
