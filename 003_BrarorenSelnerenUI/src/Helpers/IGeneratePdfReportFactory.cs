/*
 * Abstracts how a GeneratePdfReport instance is obtained, through Create.
 */
namespace Braroren.Selneren.UI.Helpers
{
    public interface IGeneratePdfReportFactory
    {
        GeneratePdfReport Create();
    }
}
