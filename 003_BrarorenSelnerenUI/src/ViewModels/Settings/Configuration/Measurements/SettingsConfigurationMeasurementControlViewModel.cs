/*
 * Backs the measurement settings page. Initialize copies each value from the current product into
 * its property. It also ties the voltage-sensor flag to whether the current-sensor flag can be
 * edited. Awake reruns Initialize each time the page is shown. Save collects only the changed
 * properties into one list of named pairs and sends that list to the breaker in a single call. It
 * sends nothing when no property changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Converters;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.Interfaces.Providers;
using NLog;

namespace Braroren.Selneren.UI.ViewModels.Settings.Configuration.Measurements
{

    public class SettingsConfigurationMeasurementControlViewModel : BaseViewModel
    {
        public PropertyViewModel<PhaseSequenceEnum, SettingsConfigurationTypeEnum> PhaseSequence { get; }
        public PropertyViewModel<bool,SettingsConfigurationTypeEnum> Tariff { get; }
        public PropertyViewModel<bool, SettingsConfigurationTypeEnum> NominalVoltage { get; }
        public PropertyViewModel<bool, SettingsConfigurationTypeEnum> NominalCurrent { get; }
        public PropertyViewModel<DemandIntervalModeEnum, SettingsConfigurationTypeEnum> DemandIntervalMode{ get; }
        public PropertyWithStepsViewModel<SettingsConfigurationTypeEnum> DemandIntervalDuration { get; set; }
        public PropertyViewModel<CalculationConventionEnum, SettingsConfigurationTypeEnum> CalculationConvention { get; }
        public PropertyViewModel<PowerFactorSignEnum, SettingsConfigurationTypeEnum> PowerFactorSign { get; }

        /// <summary>
        /// The product is read on every get, so the value reflects the product at the time of
        /// binding and not at Initialize; the counter section is collapsed when the feature is off.
        /// </summary>
        public Visibility IsMultiTariffCounterEnabled
        {
            get
            {
                var product = ConstantsProperties.GetProduct();
                return product.IsMultitariffCounterEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Pole count cached by Initialize; OnVoltageChanged reads it, so it must be set before the
        /// voltage flag is loaded.
        /// </summary>
        private DevicePolesNoEnum _poles;

        private readonly ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

        public SettingsConfigurationMeasurementControlViewModel(Action<SettingsConfigurationTypeEnum, object, object, bool> onSettingsChange, IColorProvider colorProvider)
        {
            PhaseSequence = new PropertyViewModel<PhaseSequenceEnum, SettingsConfigurationTypeEnum>(
                onSettingsChange,
                SettingsConfigurationTypeEnum.Measurement,
                MeasurementOptionEnum.PhaseSequence, colorProvider);
            Tariff = new PropertyViewModel<bool, SettingsConfigurationTypeEnum>(
                onSettingsChange,
                SettingsConfigurationTypeEnum.Measurement,
                MeasurementOptionEnum.Tariff, colorProvider);
            NominalVoltage = new PropertyViewModel<bool, SettingsConfigurationTypeEnum>(
                onSettingsChange,
                SettingsConfigurationTypeEnum.Measurement,
                MeasurementOptionEnum.ExternalNeutralVoltageSensorEnable, colorProvider);
            NominalCurrent = new PropertyViewModel<bool, SettingsConfigurationTypeEnum>(
                onSettingsChange,
                SettingsConfigurationTypeEnum.Measurement,
                MeasurementOptionEnum.ExternalNeutralCurrentSensorEnable, colorProvider);
            CalculationConvention = new PropertyViewModel<CalculationConventionEnum, SettingsConfigurationTypeEnum>(
                onSettingsChange,
                SettingsConfigurationTypeEnum.Measurement,
                MeasurementOptionEnum.CalculationConvention, colorProvider);
            DemandIntervalMode = new PropertyViewModel<DemandIntervalModeEnum, SettingsConfigurationTypeEnum>(
                onSettingsChange,
                SettingsConfigurationTypeEnum.Measurement,
                MeasurementOptionEnum.DemandIntervalMode, colorProvider);
            PowerFactorSign = new PropertyViewModel<PowerFactorSignEnum,SettingsConfigurationTypeEnum>(
                onSettingsChange,
                SettingsConfigurationTypeEnum.Measurement,
                MeasurementOptionEnum.PowerFactorSign, colorProvider);
            // Demand interval duration runs from 1 to 60 in steps of 1.
            DemandIntervalDuration =new PropertyWithStepsViewModel<SettingsConfigurationTypeEnum>(
                onSettingsChange, SettingsConfigurationTypeEnum.Network, MeasurementOptionEnum.DemandInterval,
                1, 60, 1,
                colorProvider);
        }

        public override string Name => "SettingsConfigurationMeasurementControlViewModel";

        public override string Title => "SettingsConfigurationMeasurementControlViewModel";

        public override void Initialize()
        {
            _logger.Trace(Title + " call Initialize method");

            var product = ConstantsProperties.GetProduct();
            // The pole count is stored before the handler is attached below, so the handler sees
            // this product's pole count.
            _poles = product.Poles;
            DemandIntervalDuration.InitialValue = product.DemandIntervalDuration;
            PhaseSequence.InitialValue = product.PhaseSequence;
            Tariff.InitialValue = product.TariffEnabled;
            // The handler is attached before InitialValue is assigned, so if the assignment raises
            // OnValueChanged, the current-sensor enable state follows the loaded voltage flag.
            NominalVoltage.OnValueChanged += OnVoltageChanged;
            NominalVoltage.InitialValue = product.ExternalNeutralVoltageSensorEnable;
            // A four-pole device disables the voltage sensor flag; every other pole count leaves
            // it enabled.
            NominalVoltage.IsEnabled = (_poles != DevicePolesNoEnum.Poles4);
            NominalCurrent.InitialValue = product.ExternalNeutralCurrentSensorEnable;
            DemandIntervalMode.InitialValue = product.DemandIntervalMode;
            CalculationConvention.InitialValue = product.CalculationConvention;
            PowerFactorSign.InitialValue = product.PowerFactorSign;
        }

        /// <summary>
        /// The current sensor flag is enabled only when the device is not four-pole and the voltage
        /// sensor flag is true. For example, a device with any other pole count and e false gives
        /// false, and a four-pole device gives false whatever e is.
        /// </summary>
        private void OnVoltageChanged(object sender, bool e)
        {
            NominalCurrent.IsEnabled = (_poles != DevicePolesNoEnum.Poles4 && e);

        }

        public override void Awake()
        {
            // Each visit reloads every property's initial value from the product.
            Initialize();
        }

        public override void OnExit()
        {
        }

        public void Save(IDeviceHandler deviceHandler)
        {
            // Keys are the device's parameter names; each value is a number, string or bool,
            // depending on the parameter.
            IList<KeyValuePair<string, object>> listModification = new List<KeyValuePair<string, object>>();
            if (NominalVoltage.IsValueChanged)
            {
                // The sensor flags are sent as 1 or 0, while Tariff below is sent as a bool.
                listModification.Add(new KeyValuePair<string, object>(
                    "External Neutral Voltage Sensor Enable",
                    NominalVoltage.Value ? 1 : 0));
            }

            if (NominalCurrent.IsValueChanged)
            {
                listModification.Add(new KeyValuePair<string, object>(
                    "External Neutral Current Sensor Enable",
                    NominalCurrent.Value ? 1 : 0));
            }

            if (PhaseSequence.IsValueChanged)
            {
                // Enum values are turned into the device's text form by their converters before
                // sending.
                listModification.Add(new KeyValuePair<string, object>("Phase sequence", PhaseSequenceConverter.ConvertToString(PhaseSequence.Value)));
            }

            if (Tariff.IsValueChanged)
            {
                listModification.Add(new KeyValuePair<string, object>("Tariff Enable", Tariff.Value));
            }

            // Mode and duration are sent as a pair whenever either one changed, so the device
            // always receives both together; for example, changing only the duration to 15 also
            // resends the current mode.
            if (DemandIntervalMode.IsValueChanged || DemandIntervalDuration.IsValueChanged)
            {
                listModification.Add(new KeyValuePair<string, object>("OnDemand mode", DemandIntervalModeConverter.ConvertToString(DemandIntervalMode.Value)));
                listModification.Add(new KeyValuePair<string, object>("OnDemand duration", DemandIntervalDuration.Value));
            }

            if (CalculationConvention.IsValueChanged)
            {
                listModification.Add(new KeyValuePair<string, object>("Calculation convention", CalculationConventionConverter.ConvertToString(CalculationConvention.Value)));
            }

            if (PowerFactorSign.IsValueChanged)
            {
                listModification.Add(new KeyValuePair<string, object>("PF sign convention", PowerFactorSignConverter.ConvertToString(PowerFactorSign.Value)));
            }

            // An empty list skips the call to the breaker.
            if (listModification.Any())
            {
                deviceHandler.SendDataToBreaker(listModification);
            }
        }
    }
}
