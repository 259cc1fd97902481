namespace Braroren.Selneren.Common.DTOs.Enums
{
	/// <summary>
	/// The DO1 to DO5 groups each hold three entries in the same order. Code that steps through
	/// them by offset relies on that order.
	/// </summary>
	public enum ConfigurationDeviceSettingEnum
	{
		BluetoothStatus,
		BluetoothEnable,
		BLETimeoutEnable,
		BLETimeoutDelay,
		ExternalWritingAuthorization,
		DO1SignalSource,
		DO1ContactBehaviour,
		DO1PulseDuration,
		DO2SignalSource,
		DO2ContactBehaviour,
		DO2PulseDuration,
		DO3SignalSource,
		DO3ContactBehaviour,
		DO3PulseDuration,
		DO4SignalSource,
		DO4ContactBehaviour,
		DO4PulseDuration,
		DO5SignalSource,
		DO5ContactBehaviour,
		DO5PulseDuration,
		Topology,
		PhaseSequence,
		CalculationConvention,
		DemandInterval,
		DemandIntervalMode,
		PowerFactorSign,
		OACSignalSource,
		OACContactBehavior,
		OACPulseDuration
	}
}
