/*
 * Declares four tripping-time limits. Each is a double computed from the protection settings
 * passed in, with no state shared between calls.
 */
namespace Braroren.Selneren.Bll.Interfaces
{
    /// <summary>
    /// Tripping-time limits of the protection curves, used by the commissioning tests.
    /// </summary>
    public interface IBusinessService
    {
        /// <summary>
        /// The phase minimum and maximum take the same eight parameters in the same order, so one
        /// argument list can produce both bounds.
        /// </summary>
        double CalculatePhaseMinimumValue(double calculatedCurrent, double currentIr, double currentIsd, double currentIi, double longTimeTr, bool isI2tOnShort, double shortTimeTsd, double currentIn);

        double CalculatePhaseMaximumValue(double calculatedCurrent, double currentIr, double currentIsd, double currentIi, double longTimeTr, bool isI2tOnShort, double shortTimeTsd, double currentIn);

        /// <summary>
        /// The ground pair takes five parameters. isI2tOn comes first, and the Ig value is given
        /// both with and without a percentage applied.
        /// </summary>
        double CalculateGroundMinimumValue(bool isI2tOn, double currentIgWithPercentage, double currentIg, double currentIn, double groundTimeTg);

        double CalculateGroundMaximumValue(bool isI2tOn, double currentIgWithPercentage, double currentIg, double currentIn, double groundTimeTg);
    }
}
