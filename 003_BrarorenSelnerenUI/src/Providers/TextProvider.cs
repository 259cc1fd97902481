/*
 * Looks up translated text by key in the running WPF application's resources and returns it as a
 * string, or an empty string when the lookup fails.
 */
using System;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.UI.Interfaces.Providers;
using NLog;

namespace Braroren.Selneren.UI.Providers
{
    public class TextProvider : ITextProvider
    {
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public string GetText(string key)
        {
            // An empty key also throws ArgumentNullException, not only a null one.
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException(nameof(key));

            try
            {
                // FindResource throws when the key is absent. The catch logs a warning naming the
                // current language and falls through to the empty result.
                var textResource = System.Windows.Application.Current.FindResource(key);
                if (textResource != null)
                    return textResource.ToString();
            }
            catch (Exception)
            {
                this._logger.Warn("Missing translation entry for key " + key + " for " +
                                 ConstantsProperties.SelectedLanguage + ".");
            }

            return string.Empty;
        }
    }
}
