/*
 * Exposes two development switches, a workaround flag and an HTML-report flag. Both are fixed at
 * construction as read-only properties behind IDeveloperHelper.
 */
using Braroren.Selneren.Common.Interfaces.Helpers;

namespace Braroren.Selneren.Common.Helpers
{
    public class DeveloperHelper : IDeveloperHelper
    {
        public DeveloperHelper(bool developmentWorkaroundEnabled, bool htmlReportsEnabled)
        {
            DevelopmentWorkaroundEnabled = developmentWorkaroundEnabled;
            HtmlReportsEnabled = htmlReportsEnabled;
        }
        public bool DevelopmentWorkaroundEnabled { get; }
        public bool HtmlReportsEnabled { get; }
    }
}
