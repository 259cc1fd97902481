using System;
using System.Globalization;
using System.IO;
using Braroren.Selneren.Common.Constants;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace Braroren.Selneren.UI.Helpers
{
    /// <summary>
    /// Stores the user's "don't show me again" choice for software updates in the local settings
    /// JSON, with the UTC time it was set. The choice lapses after ReminderPeriodInMonths.
    /// </summary>
    public static class UpdateSoftwareOption
    {
        private const string UpdateOption = "UpdateOption";
        private const string DontShowMeAgainSection = "dontShowMeAgain";
        private const string DontShowMeAgainUtcDateTimeSection = "dontShowMeAgainUtcDateTime";
        private const int ReminderPeriodInMonths = 6;

        public static void SetUpdateSoftwareOption(bool updateOption)
        {
            // Update Option
            ConstantsProperties.UserSoftwareUpdateOption = updateOption;
            
            // Save Option into Json setting file
            SaveUserUpdateSoftwareOption(updateOption);
        }
        
        /// <summary>
        /// Returns true only when the stored value equals the text "True". Missing or other values
        /// mean the update reminder is shown.
        /// </summary>
        public static bool GetUpdateSoftwareOption(IConfiguration configuration)
        {
            // Get Update Option
            bool dontShowMeAgain = configuration.GetSection(UpdateOption)[DontShowMeAgainSection] == true.ToString() ? true : false;

            // If false option is in the past for the current reminder period, it is re-enabled
            if (dontShowMeAgain)
            {
                // If the stored time is missing or cannot be parsed, the choice never lapses and
                // stays set.
                if (DateTime.TryParse(configuration.GetSection(UpdateOption)[DontShowMeAgainUtcDateTimeSection], CultureInfo.InvariantCulture, DateTimeStyles.None, out var dontShowMeAgainUtcDateTime))
                {
                    // The saved text has no time zone. It is marked as UTC so that it compares
                    // correctly with UtcNow.
                    dontShowMeAgainUtcDateTime = DateTime.SpecifyKind(dontShowMeAgainUtcDateTime, DateTimeKind.Utc);

                    // UtcNow is recommended for calculating duration
                    if (dontShowMeAgainUtcDateTime.AddMonths(ReminderPeriodInMonths) <= DateTime.UtcNow)
                    {
                        // Save Option into Json setting file
                        SaveUserUpdateSoftwareOption(false);
                        // Once the period has passed, the file is reset and the reminder is shown
                        // again from this call on.
                        dontShowMeAgain = false;
                    }
                }
            }

            // Update Option
            return dontShowMeAgain;
        }

        /// <summary>
        /// Rewrites the whole settings file, so the file must exist and already contain an
        /// UpdateOption object, or this throws. The time is saved only when the choice is set, and
        /// cleared otherwise.
        /// </summary>
        private static void SaveUserUpdateSoftwareOption(bool updateOption)
        {
            var json = File.ReadAllText(ConstantsProperties.AppSettingsLocalApplicationDataFolderFile);
            dynamic jsonObj = JsonConvert.DeserializeObject(json);

            jsonObj[UpdateOption][DontShowMeAgainSection] = updateOption.ToString();
            // The time is written and read back in the invariant culture: it is written after the
            // UI language has set the thread culture and read at start-up under the system culture.
            jsonObj[UpdateOption][DontShowMeAgainUtcDateTimeSection] = updateOption ? DateTime.UtcNow.ToString(CultureInfo.InvariantCulture) : string.Empty;

            string output = JsonConvert.SerializeObject(jsonObj, Formatting.Indented);
            File.WriteAllText(ConstantsProperties.AppSettingsLocalApplicationDataFolderFile, output);
        }
    }
}
