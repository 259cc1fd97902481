/*
 * Exposes two read-only switches: a development workaround flag and an HTML reports flag.
 */
namespace Braroren.Selneren.Common.Interfaces.Helpers
{
    public interface IDeveloperHelper
    {
        bool DevelopmentWorkaroundEnabled { get; }

        bool HtmlReportsEnabled { get; }
    }
}
