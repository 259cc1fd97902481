namespace Braroren.Selneren.Common.DTOs.Enums
{
	/// <summary>
	/// Tripevent is 0 and AlarmHwtrip is 1, so 0 is a named member here.
	/// </summary>
	public enum AlarmEnum
	{
		Tripevent,
		AlarmHwtrip,
		/// <summary>
		/// From here on the numbers are explicit and only known codes have members. Values 2 to 4
		/// have no member.
		/// </summary>
		ReversePower = 5,
		OverFrequency = 6,
		UnderFrequency = 7,
		OverVoltage = 8,
		UnderVoltage = 9,
		Currentunbalance = 10,
		Voltageunbalance = 11,
		Overheating = 12,
		/// <summary>
		/// The codes jump and leave gaps, for example 40, 46 and 50. An integer outside the list
		/// casts without error but matches no member.
		/// </summary>
		ErrorcommunicationfailurewithprotectionµC = 39,
		Errorovertemperature = 41,
		Errorpushbuttondamage = 42,
		Errordigitalinputinvalid = 43,
		Errorexternalinconductordisconnect = 44,
		Errormediuminternalfaulterror = 45,
		ErroranalogfrontendVreftoolow = 47,
		Erroronoffswitchfailure = 48,
		Errorneutralcurrentsensornotcalibrated = 49,
		ErrorOHmeasureerror = 51,
		Erroractuatordiagnosticcorruption = 52,
		Errorexternalpowersupplymissing = 53,
		ErrorRatingplugdamaged = 54,
		ErrorBodyconfigurationdamaged = 55,
		Bluetootherror = 56,
		ErrorZSIinputactivated = 60,
		Errorbrandnameinconsistency = 62,
		ErrorbodyNVMmappingversioninconsistency = 120,
		ErrorbodyNVMconfigurationmappingversioninconsistency = 121,
		ErrorbodyNVMcalibrationmappingversioninconsistency = 122,
		ErrorratingplugNVMconfigurationmappingversioninconsistency = 123,
		ErrorprotectionNVMmappingversioninconsistency = 124,
		ErrorbatteryNVMmappingversioninconsistency = 125,
		ErrorprotectionAFEnotcalibrated = 126,
		ErrorratingplugNVMmappingversioninconsistency = 127,
		Errorprotectionflashconfigurationmappingversioninconsistency = 128,
		Errorprotectionflashcalibrationmappingversioninconsistency = 129,
		ErrorSARnotcalibrated = 130,
		ErrorAFEcalibrationerror = 131,
		Errorversiontype = 132,
		ErrormeasureNVMmappingversioninconsistency = 133,
		Errormeasurecalibrationversioninconsistency = 134,
		ErrormeasureAFEnotcalibrated = 135,
		ErrorbatteryHMIconfigurationmappingversioninconsistency = 136,
		/// <summary>
		/// Custom alarms 1 to 12 run on from 161 to 172, so Customalarm1 plus 11 gives 172.
		/// </summary>
		DIPAlarm = 151,
		SWELLAlarm = 152,
		Customalarm1 = 161,
		Customalarm2 = 162,
		Customalarm3 = 163,
		Customalarm4 = 164,
		Customalarm5 = 165,
		Customalarm6 = 166,
		Customalarm7 = 167,
		Customalarm8 = 168,
		Customalarm9 = 169,
		Customalarm10 = 170,
		Customalarm11 = 171,
		Customalarm12 = 172,
		Pretripalarm1 = 180,
		Maintenanceprealarm = 190,
		Tripalarm = 191,
		Lowbatteryalarm = 192
	}
}
