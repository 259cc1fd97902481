/*
 * Individual alarm setting values: fourteen implicit members take 0–13, and explicit values 14 to
 * 30 follow without gaps or shared values.
 */
namespace Braroren.Selneren.Common.DTOs.Enums
{
	public enum AlarmSettingValueEnum
	{
		PreTripAlarmPickupThreshold,
		PreTripAlarmPickupTimedelay,
		PreTripAlarm2PickupThreshold,
		PreTripAlarm2PickupTimedelay,
		CustomAlarmType,
		CustomAlarmOption1,
		CustomAlarmOption2,
		CustomAlarmPickupValue,
		CustomAlarmPickupDelay,
		CustomAlarmDropoutDelay,
		CustomAlarmDropoutValue,
		DipFactor,
		SwellFactor,
		HardwareMode,
		PickUpThreshold = 14,
		PickUpTimeDelay = 15,
		CustomAlarmTypeOfMeasure = 16,
		CustomAlarmPickUpThreshold = 17,
		CustomAlarmDropOutThreshold = 18,
		CustomAlarmPickUpTimeDelay = 19,
		CustomAlarmDropOutTimeDelay = 20,
		PreTrip1PickupIrThreshold = 21,
		PreTrip1PickupTrThreshold = 22,
		PreTrip2PickupIrThreshold = 23,
		PreTrip2PickupTrThreshold = 24,
		SwellFactorSetting = 25,
		DipFactorSetting = 26,
		AutotestProtection = 27,
		/// <summary>
		/// CustomAlarmPickupThreshold (28) differs from CustomAlarmPickUpThreshold (17) only in
		/// letter case, yet they are separate values and are not interchangeable.
		/// </summary>
		CustomAlarmPickupThreshold = 28,
		CustomAlarmDropoutThreshold = 29,
		CustAlarmNumber = 30
	}
}
