/*
 * Pole counts with many aliases: only five distinct values exist (0, 3, 4, 5, 6), and seven names
 * share 0.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
   public enum DevicePolesNoEnum
    {
        /// <summary>
        /// Unknown is 0, the default; ToString on a 0 value may return any of its seven names.
        /// </summary>
        Unknown,
        ZEROPOLE = 0,
        ThreePoles = 3,
        FourPoles = 4,
        Four = FourPoles,
        P1 = Unknown,
        NotInitialized = Unknown,
        None = Unknown,
        Three = ThreePoles,
        FourThree = 5,
        N = Unknown,
        P2P4_4P = 6,
        P3 = ThreePoles,
        _4 = FourPoles,
        none = Unknown,
        Poles4 = FourPoles
    }
}
