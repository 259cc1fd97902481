/*
 * Measurement configuration options, running from phase sequence to the external neutral voltage
 * and current sensor enables, numbered 0 to 7.
 */
namespace Braroren.Selneren.UI.ViewModels.Settings.Configuration.Measurements
{
    public enum MeasurementOptionEnum
    {
        PhaseSequence,
        CalculationConvention,
        DemandIntervalMode,
        DemandInterval,
        PowerFactorSign,
        Tariff,
        ExternalNeutralVoltageSensorEnable,
        ExternalNeutralCurrentSensorEnable
    }
}
