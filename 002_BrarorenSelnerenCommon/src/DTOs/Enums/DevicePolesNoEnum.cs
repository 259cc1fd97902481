namespace Braroren.Selneren.Common.DTOs.Enums
{
   /// <summary>
   /// The values equal the pole count, so (int)ThreePoles is 3. Unknown is 0 and is the default.
   /// </summary>
   public enum DevicePolesNoEnum
    {
        Unknown,
        ZEROPOLE = 0,
        ThreePoles = 3,
        FourPoles = 4,
        Four = 4,
        P1 = 0,
        NotInitialized = 0,
        None = 0,
        Three = 3,
        FourThree = 5,
        N = 0,
        P2P4_4P = 6,
        P3 = 3,
        _4 = 4,
        none = 0,
        Poles4 = 4
    }
}
