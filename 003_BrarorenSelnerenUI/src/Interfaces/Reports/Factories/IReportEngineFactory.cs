/*
 * Creates an IReportEngine from the given template folder path.
 */
namespace Braroren.Selneren.UI.Interfaces.Reports.Factories
{
    public interface IReportEngineFactory
    {
        IReportEngine Create(string templateFolder);
    }
}
