/*
 * Defines sixteen device names as const strings, the ACB Sentinel variants first and the MCCB
 * variants after. Several names are prefixes of others, e.g. "MCCB LSI" of "MCCB LSI Neutral" and
 * "MCCB LSI Plus AB", so a StartsWith or Contains test matches more names than an equality test.
 * "MCCB LSnI" keeps a lowercase n, which ordinal equality respects.
 */
namespace Braroren.Selneren.Common.DTOs
{
    /// <summary>
    /// Device names
    /// </summary>
    public static class ConstantDeviceNames
    {
        public const string ConstantDeviceNameAcbSentinelLi = "ACB Sentinel LI";
        public const string ConstantDeviceNameAcbSentinelLsi = "ACB Sentinel LSI";
        public const string ConstantDeviceNameAcbSentinelLsig = "ACB Sentinel LSIG";
        public const string ConstantDeviceNameAcbSentinelEnergyLsi = "ACB Sentinel Energy LSI";
        public const string ConstantDeviceNameAcbSentinelEnergyLsig = "ACB Sentinel Energy LSIG";
        public const string ConstantDeviceNameMccbLsi = "MCCB LSI";
        public const string ConstantDeviceNameMccbLsiNeutral = "MCCB LSI Neutral";
        public const string ConstantDeviceNameMccbLsiPlus = "MCCB LSI Plus";
        public const string ConstantDeviceNameMccbLsiPlusAb = "MCCB LSI Plus AB";
        public const string ConstantDeviceNameMccbLsni = "MCCB LSnI";
        public const string ConstantDeviceNameMccbLsig = "MCCB LSIG";
        public const string ConstantDeviceNameMccbEnergy = "MCCB Energy";
        public const string ConstantDeviceNameMccbEnergyAb = "MCCB Energy AB";
        public const string ConstantDeviceNameMccbTm = "MCCB TM";
        public const string ConstantDeviceNameMccbTmNeutral = "MCCB TM Neutral";
        public const string ConstantDeviceNameMccbIcb = "MCCB ICB";
    }
}
