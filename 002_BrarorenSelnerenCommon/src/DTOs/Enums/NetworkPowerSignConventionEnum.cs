/*
 * Power sign convention: Positive is 0, so it is the default value.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum NetworkPowerSignConventionEnum
	{
		Positive,
		Negative
	}
}
