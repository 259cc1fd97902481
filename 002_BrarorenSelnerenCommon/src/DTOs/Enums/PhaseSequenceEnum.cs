/*
 * Phase rotation order: L1L2L3 is 0 and so the default, and L1L3L2 is 1.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum PhaseSequenceEnum
	{
		L1L2L3,
		L1L3L2
	}
}
