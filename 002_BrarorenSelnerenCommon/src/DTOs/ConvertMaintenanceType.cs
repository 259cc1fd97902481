/*
 * Maps maintenance types between three forms: the EMaintenanceType enum, an integer code and the
 * three display strings held in the constants. Each lookup starts from a fallback (kInvalid for
 * the enum, an empty string for text) and replaces it only on a match, so unknown input returns
 * the fallback rather than throwing. Both directions use the same constants, so text produced by
 * GetMaintenanceTypeFromEnum parses back to the same enum value.
 */
using System.Globalization;
using Braroren.Selneren.Common.DTOs.Enums;


namespace Braroren.Selneren.Common.DTOs
{
    public static class ConvertMaintenanceType
    {
        public const string TypeNoMaintenance = "Other";
        public const string TypePreventiveMaintenance = "Preventive maintenance";
        public const string TypeCorrectiveMaintenance = "Corrective maintenance";

        /// <summary>
        /// Any code other than 0, 1 or 2, such as 3 or -1, returns kInvalid.
        /// </summary>
        public static EMaintenanceType GetEMaintenanceTypeFromInt(int type)
        {
            EMaintenanceType eType = EMaintenanceType.kInvalid;
            switch (type)
            {
                case 0:
                    eType = EMaintenanceType.kNoMaintenance;
                    break;
                case 1:
                    eType = EMaintenanceType.kPreventive;
                    break;
                case 2:
                    eType = EMaintenanceType.kCorrective;
                    break;
            }

            return eType;
        }

        public static EMaintenanceType GetEMaintenanceTypeFromString(string stype)
        {
            EMaintenanceType eType = EMaintenanceType.kInvalid;
            // Matching ignores case under the current culture, so "preventive MAINTENANCE" gives
            // kPreventive; null or unmatched text keeps kInvalid.
            if (string.Compare(stype, TypeNoMaintenance, true, CultureInfo.CurrentCulture) == 0)
            {
                eType = EMaintenanceType.kNoMaintenance;
            }
            else if (string.Compare(stype, TypePreventiveMaintenance, true, CultureInfo.CurrentCulture) == 0)
            {
                eType = EMaintenanceType.kPreventive;
            }
            else if (string.Compare(stype, TypeCorrectiveMaintenance, true, CultureInfo.CurrentCulture) == 0)
            {
                eType = EMaintenanceType.kCorrective;
            }

            return eType;
        }

        public static string GetMaintenanceTypeFromEnum(EMaintenanceType type)
        {
            // kInvalid and any value outside the three cases return the empty string.
            string eType = "";
            switch (type)
            {
                case EMaintenanceType.kNoMaintenance:
                    eType = TypeNoMaintenance;
                    break;
                case EMaintenanceType.kPreventive:
                    eType = TypePreventiveMaintenance;
                    break;
                case EMaintenanceType.kCorrective:
                    eType = TypeCorrectiveMaintenance;
                    break;
            }

            return eType;
        }
    }
}
