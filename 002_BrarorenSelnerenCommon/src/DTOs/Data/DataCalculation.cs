/*
 * Base settings for calculated data: a double multiplier and a format string.
 */
namespace Braroren.Selneren.Common.DTOs.Data
{
    public class DataCalculation
    {
        public double MultiplierToApplyToData { get; set; }

        public string StringFormat { get; set; }
    }
}
