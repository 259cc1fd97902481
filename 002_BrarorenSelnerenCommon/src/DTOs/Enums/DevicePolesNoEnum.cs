namespace Braroren.Selneren.Common.DTOs.Enums
{
   /// <summary>
   /// The values equal the pole count, so (int)ThreePoles is 3. Unknown is 0 and is the default.
   /// </summary>
   public enum DevicePolesNoEnum
    {
        Unknown,
        ThreePoles = 3,
        FourPoles = 4
    }
}
