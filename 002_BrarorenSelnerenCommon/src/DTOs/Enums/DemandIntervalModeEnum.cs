/*
 * Demand interval mode: FixWindow is 0 and so the default, followed by SlidingWindow and
 * BusSynchronisation.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum DemandIntervalModeEnum
	{
		FixWindow,
		SlidingWindow,
		BusSynchronisation
	}
}
