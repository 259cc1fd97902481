/*
 * Frec_50 is 0 and Frec_60 is 1; the values are indexes, not hertz.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum NetworkNominalFrequencyEnum
	{
		Frec_50,
		Frec_60
	}
}
