/*
 * Backs the network settings page. Initialize loads each property from the current product and
 * rescales Pn to the unit edited on the page. Save sends the changed properties to the breaker in
 * a single call, converting enums to text and scaling Pn back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs.Converters;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.UI.Interfaces.Providers;
using NLog;

namespace Braroren.Selneren.UI.ViewModels.Settings.Configuration.Network
{
    public class SettingsConfigurationNetworkControlViewModel : BaseViewModel
   {
       private readonly ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

       public SettingsConfigurationNetworkControlViewModel(Action<SettingsConfigurationTypeEnum, object, object, bool> onSettingsChange, IColorProvider colorProvider)
       {
            NetworkNominalVoltage = new PropertyViewModel<NetworkNominalVoltageEnum, SettingsConfigurationTypeEnum>(
                onSettingsChange,
                SettingsConfigurationTypeEnum.Network,
                NetworkSettingEnum.NominalVoltage, colorProvider);
            // Pn is edited from 50 to 9995 in steps of 5; each unit here stands for 1000 of the
            // stored value, as Initialize and Save show.
            PnSetting = new PropertyWithStepsViewModel<SettingsConfigurationTypeEnum>(
                onSettingsChange,
                SettingsConfigurationTypeEnum.Network, 
                NetworkSettingEnum.PnSetting,
                50, 9995, 5, colorProvider);
            NetworkNominalFrequency = new PropertyViewModel<NetworkNominalFrequencyEnum, SettingsConfigurationTypeEnum>(
                onSettingsChange,
                SettingsConfigurationTypeEnum.Network,
                NetworkSettingEnum.NominalFrequency, colorProvider);
            NetworkPowerSignConvention = new PropertyViewModel<NetworkPowerSignConventionEnum, SettingsConfigurationTypeEnum>(
                onSettingsChange,
                SettingsConfigurationTypeEnum.Network,
                NetworkSettingEnum.PowerSignConvention, colorProvider);
       }

       public override string Name => "SettingsConfigurationNetworkControlViewModel";

       public override string Title => "SettingsConfigurationNetworkControlViewModel";
       public PropertyViewModel<NetworkNominalVoltageEnum, SettingsConfigurationTypeEnum> NetworkNominalVoltage { get; }
       public PropertyWithStepsViewModel<SettingsConfigurationTypeEnum> PnSetting { get; }
       public PropertyViewModel<NetworkNominalFrequencyEnum, SettingsConfigurationTypeEnum> NetworkNominalFrequency{ get; }
       public PropertyViewModel<NetworkPowerSignConventionEnum,SettingsConfigurationTypeEnum> NetworkPowerSignConvention { get; }

       /// <summary>
       /// Awake is empty here, so values are not reloaded on a later visit unless Initialize is
       /// called again.
       /// </summary>
       public override void Initialize()
        {
            _logger.Trace(Title + " call Initialize method");

            var product = ConstantsProperties.GetProduct();
            NetworkNominalVoltage.InitialValue = product.NetworkNominalVoltage;
            // The stored Pn is converted to decimal, divided by 1000 and truncated toward zero, so
            // 250000 gives 250 and 250999 also gives 250; the conversion's success flag is
            // discarded.
            int tmpValue = (int)((Utils.TryConvertToDecimal(product.PnSetting, out _)) * 0.001M);
            PnSetting.InitialValue = tmpValue;
            NetworkNominalFrequency.InitialValue = product.NetworkNominalFrequency;
            NetworkPowerSignConvention.InitialValue = product.PowerSignConvention;
        }

       public override void Awake()
       {

       }

       public override void OnExit()
       {
       }

        public void Save(IDeviceHandler deviceHandler)
        {
            // Keys are the device's parameter names, collected so that all changes go out in one
            // call.
            IList<KeyValuePair<string, object>> listModification = new List<KeyValuePair<string, object>>();
            if (NetworkNominalVoltage.IsValueChanged)
            {
                // Enum settings are sent in the text form their converters produce.
                listModification.Add(new KeyValuePair<string, object>("Grid nominal phase to phase voltage", NetworkNominalVoltageConverter.ConvertToString(NetworkNominalVoltage.Value)));
            }
            if (PnSetting.IsValueChanged)
            {
                // Scales back by 1000, so 250 on the page is sent as 250000; any fraction dropped
                // in Initialize is not restored.
                listModification.Add(new KeyValuePair<string, object>("Pn setting", PnSetting.Value * 1000));
            }
            if (NetworkNominalFrequency.IsValueChanged)
            {
                listModification.Add(new KeyValuePair<string, object>("Grid nominal frequency", NetworkNominalFrequencyConverter.ConvertToString(NetworkNominalFrequency.Value)));
            }

            if (NetworkPowerSignConvention.IsValueChanged)
            {
                listModification.Add(new KeyValuePair<string, object>("Power sign", PowerSignConventionConverter.ConvertToString(NetworkPowerSignConvention.Value)));
            }

            // Nothing is sent when no setting changed.
            if (listModification.Any())
            {
                deviceHandler.SendDataToBreaker(listModification);
            }

        }
    }
}
