/*
 * Adds an integer AlarmBit to the inherited multiplier and format settings.
 */
namespace Braroren.Selneren.Common.DTOs.Data
{
    public class ActiveAlarmDataCalculation : DataCalculation
    {
        public int AlarmBit { get; set; }
    }
}
