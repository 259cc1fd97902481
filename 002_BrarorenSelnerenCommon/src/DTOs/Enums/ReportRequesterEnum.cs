/*
 * Report requesters: None is 0, the default, and the others are numbered 1–5.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum ReportRequesterEnum
	{
		None,
		IntegrityTesting,
		Commissioning = 2,
		TestingPdf = 3,
		TestingReport = 4,
		FailedCommissionigTest = 5
	}
}
