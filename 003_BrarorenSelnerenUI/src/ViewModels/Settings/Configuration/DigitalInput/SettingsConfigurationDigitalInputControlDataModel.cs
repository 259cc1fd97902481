/*
 * Edits which function the device's digital input is assigned to. Initialize reads the current
 * product, hides the options whose feature is off, then loads the current assignment. Save writes
 * the assignment back through the device handler only when the user changed it. The
 * settings-change callback and color provider given to the constructor go straight to the single
 * Assignment property.
 */
using System;
using System.Collections.Generic;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs.Converters;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.Interfaces.Providers;

namespace Braroren.Selneren.UI.ViewModels.Settings.Configuration.DigitalInput
{
    public class SettingsConfigurationDigitalInputControlDataModel : BaseViewModel
    {
        public override string Name => "SettingsConfigurationDigitalInputControlDataModel";

        public override string Title => "SettingsConfigurationDigitalInputControlDataModel";

        public PropertyViewModel<DigitalInputEnum, SettingsConfigurationTypeEnum> Assignment { get;  }

        public SettingsConfigurationDigitalInputControlDataModel(Action<SettingsConfigurationTypeEnum, object, object, bool> onSettingsChange, IColorProvider colorProvider)
        {
            // Tags the property with the DigitalInput category and the Assignment option key, and
            // passes these to PropertyViewModel together with the callback.
            Assignment = new PropertyViewModel<DigitalInputEnum, SettingsConfigurationTypeEnum>(
                onSettingsChange,
                SettingsConfigurationTypeEnum.DigitalInput,
                DigitalInputOptionsEnum.Assignment, colorProvider);
        }

        public override void Initialize()
        {
            var product = ConstantsProperties.GetProduct();
            // None is never offered. Tariff, DualSettings and Inhibit are hidden when their
            // feature is off, unless the device is already assigned to that option, so the current
            // value always stays selectable.
            var hiddenOptions = new HashSet<DigitalInputEnum> {DigitalInputEnum.None};
            if (!product.TariffEnabled && product.DigitalInput != DigitalInputEnum.Tariff)
            {
                hiddenOptions.Add(DigitalInputEnum.Tariff);
            }

            if (!product.DualSettingsEnable && product.DigitalInput != DigitalInputEnum.DualSettings)
            {
                hiddenOptions.Add(DigitalInputEnum.DualSettings);
            }


            if (!product.InhibitStatus && product.DigitalInput != DigitalInputEnum.Inhibit)
            {
                hiddenOptions.Add(DigitalInputEnum.Inhibit);
            }

            // Options are refreshed before InitialValue is set, so the loaded value is picked from
            // the already filtered list.
            Assignment.RefreshOptions(hiddenOptions);

            Assignment.InitialValue = product.DigitalInput;
        }

        public override void Awake()
        {
        }

        public override void OnExit()
        {
        }

        public void Save(IDeviceHandler deviceHandler)
        {
            // Unchanged values are not written, so leaving the page without edits sends nothing to
            // the device.
            if (Assignment.IsValueChanged)
            {
                deviceHandler.SetDataForConfigurationSettingsDigitalInput(Assignment.Value);
            }
        }
    }
}
