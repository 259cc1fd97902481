/*
 * L1 starts at 1, so L1–GF are 1–5; no member is 0, the default.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum PhaseEnum
	{
		L1 = 1,
		L2,
		L3,
		N,
		GF,
		G = 6,
		R = 7,
		S = 8,
		T = 9
	}
}
