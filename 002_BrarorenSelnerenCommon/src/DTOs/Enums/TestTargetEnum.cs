namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum TestTargetEnum
	{
		/// <summary>
		/// Names carry the offset in percent: IsdPlus15 is Isd plus 15 %. A trailing N marks the
		/// neutral variant.
		/// </summary>
		Ir,
		IsdPlus15,
		IsdMinus15,
		IiPlus20,
		IiMinus20,
		IrN,
		IsdPlus15N,
		IsdMinus15N,
		IgPlus15,
		IgMinus15,
		IiPlus20N,
		IiMinus20N
	}
}
