/*
 * Profile_A and Profile_B alias ProfileA (0) and ProfileB (1).
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum ProfileTypeEnum
	{
		ProfileA,
		ProfileB,
		Profile_B = ProfileB,
		Profile_A = ProfileA
	}
}
