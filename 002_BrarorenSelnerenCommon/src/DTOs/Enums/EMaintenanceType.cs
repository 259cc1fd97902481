/*
 * Maintenance kinds: kInvalid is -1, and Preventive, Corrective and Other alias the k-prefixed
 * values 1, 2 and 0.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
    public enum EMaintenanceType
    {
        kInvalid = -1,
        kNoMaintenance = 0,
        kPreventive = 1,
        kCorrective = 2,
        Preventive = kPreventive,
        Corrective = kCorrective,
        Other = kNoMaintenance
    }
}
