/*
 * Selects the calculation convention; Arithmetic is 0 and therefore the default value.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum CalculationConventionEnum
	{
		Arithmetic,
		Vector
	}
}
