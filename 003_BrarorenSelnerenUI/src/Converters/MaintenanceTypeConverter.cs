/*
 * Looks up the localized display text for an EMaintenanceType through Application.Current
 * resources.
 */
namespace Braroren.Selneren.UI.Converters
{
    using System.Windows;
    using Braroren.Selneren.Common.DTOs.Enums;

    public static class MaintenanceTypeConverter
    {
        /// <summary>
        /// Get the EMaintenanceType as string.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The event maintenance type.</returns>
        public static string GetEMaintenanceTypeAsString(EMaintenanceType type)
        {
            var eMaintenanceTypeText = string.Empty;
            // Only Other, Preventive and Corrective have a case. Any other value matches none and
            // returns an empty string, while a listed value whose resource key is missing makes
            // FindResource throw instead of returning empty.
            switch (type)
            {
                case EMaintenanceType.Other:
                    {
                        eMaintenanceTypeText = Application.Current.FindResource("MaintenanceTypeOther").ToString();
                        break;
                    }

                case EMaintenanceType.Preventive:
                    {
                        eMaintenanceTypeText = Application.Current.FindResource("MaintenanceTypePreventive").ToString();
                        break;
                    }

                case EMaintenanceType.Corrective:
                    {
                        eMaintenanceTypeText = Application.Current.FindResource("MaintenanceTypeCorrective").ToString();
                        break;
                    }
            }

            return eMaintenanceTypeText;
        }
    }
}
