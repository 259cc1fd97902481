/*
 * Backs the Modbus settings page, which shows either an RTU or a TCP parameter group depending on
 * which link the product reports. Two plain holder classes own the RTU and TCP properties and load
 * them from a ProductDto. The page view model creates both holders, picks ConnectedModbus in
 * Initialize, and exposes the bool and Visibility flags the view binds to. Save sends only the
 * changed properties of the connected group to the breaker in one call, and sends nothing when no
 * link is connected.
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

namespace Braroren.Selneren.UI.ViewModels.Settings.Configuration.Modbus
{
    /// <summary>
    /// Holds the RTU properties; it raises no change notifications itself and is loaded only
    /// through Initialize.
    /// </summary>
    public class ModbusRtuViewModel
    {
        public PropertyWithStepsViewModel<SettingsConfigurationTypeEnum> Address { get; set; }
        public PropertyViewModel<ModbusBaudEnum, SettingsConfigurationTypeEnum> Baud { get; set; }

        public PropertyViewModel<ModbusParityEnum, SettingsConfigurationTypeEnum> Parity { get; set; }
        

        public ModbusRtuViewModel(Action<SettingsConfigurationTypeEnum, object, object, bool> onSettingsChange, IColorProvider colorProvider)
        {
            // Address is limited to 1 to 247 in steps of 1.
            Address = new PropertyWithStepsViewModel<SettingsConfigurationTypeEnum>(
                onSettingsChange, SettingsConfigurationTypeEnum.Modbus,
                ModbusOptionEnum.RtuAddress, 
                1,  247, 1, colorProvider);
            Baud =new PropertyViewModel<ModbusBaudEnum, SettingsConfigurationTypeEnum>(
                onSettingsChange, SettingsConfigurationTypeEnum.Modbus, ModbusOptionEnum.Baud, colorProvider);
            Parity =new PropertyViewModel<ModbusParityEnum, SettingsConfigurationTypeEnum>(
                onSettingsChange, SettingsConfigurationTypeEnum.Modbus, ModbusOptionEnum.Parity, colorProvider);

        }

        /// <summary>
        /// Copies the RTU values from the product into each property's initial value.
        /// </summary>
        public void Initialize(ProductDto product)
        {
            Address.InitialValue = product.ModbusRTUAddress;
            Baud.InitialValue = product.ModbusBaud;
            Parity.InitialValue = product.ModbusParity;
        }
    }

    /// <summary>
    /// Holds the TCP properties, including the static IP address, netmask and gateway, which are
    /// entered as text.
    /// </summary>
    public class ModbusTcpViewModel
    {
        public PropertyWithStepsViewModel<SettingsConfigurationTypeEnum> TcpPort { get; set; }

        public PropertyViewModel<ModbusAddressModeEnum,SettingsConfigurationTypeEnum> AddressMode { get; }
        public SimplePropertyViewModel<string, SettingsConfigurationTypeEnum> StaticIpAddress { get; }
        public SimplePropertyViewModel<string, SettingsConfigurationTypeEnum> StaticNetworkMask { get; }
        public SimplePropertyViewModel<string,SettingsConfigurationTypeEnum> StaticGatewayAddress { get; }
        public ModbusTcpViewModel(Action<SettingsConfigurationTypeEnum, object, object, bool> onSettingsChange, IColorProvider colorProvider)
        {
            // Port ranges over 0 to 65535, the full 16-bit port range, in steps of 1.
            TcpPort = new PropertyWithStepsViewModel<SettingsConfigurationTypeEnum>(
                onSettingsChange, 
                SettingsConfigurationTypeEnum.Modbus,
                ModbusOptionEnum.TcpPort,
                0,
                65535,
                1, 
                colorProvider);

            AddressMode = new PropertyViewModel<ModbusAddressModeEnum, SettingsConfigurationTypeEnum>(
                onSettingsChange, SettingsConfigurationTypeEnum.Modbus, ModbusOptionEnum.AddressMode, colorProvider);

            // Static addresses are kept as strings here and are converted to a numeric form only
            // in Save.
            StaticIpAddress = new SimplePropertyViewModel<string,SettingsConfigurationTypeEnum>(
                onSettingsChange, SettingsConfigurationTypeEnum.Modbus, ModbusOptionEnum.StaticIpAddress, colorProvider);
            StaticNetworkMask = new SimplePropertyViewModel<string, SettingsConfigurationTypeEnum>(
                onSettingsChange, SettingsConfigurationTypeEnum.Modbus, ModbusOptionEnum.StaticNetworkMask, colorProvider);
            StaticGatewayAddress = new SimplePropertyViewModel<string,SettingsConfigurationTypeEnum>(
                onSettingsChange, SettingsConfigurationTypeEnum.Modbus, ModbusOptionEnum.StaticGatewayAddress, colorProvider);
        }

        /// <summary>
        /// Copies the address mode, static addresses and port from the product; the static fields
        /// are loaded even when the mode is Allocation.
        /// </summary>
        public void Initialize(ProductDto product)
        {
            AddressMode.InitialValue = product.ModbusAllocationMode;
            StaticIpAddress.InitialValue = product.ModbusIpAddress;
            StaticGatewayAddress.InitialValue = product.ModbusGatewayAddress;
            StaticNetworkMask.InitialValue = product.ModbusIpNetmask;
            TcpPort.InitialValue = product.ModbusTcpPort;
        }
    }
    public class SettingsConfigurationModbusControlViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for ConnectedModbus; it is set only in Initialize.
        /// </summary>
        private ModbusTypeEnum _connectedModbus;

        public override string Name => "SettingsConfigurationModbusControlViewModel";

        public override string Title => "SettingsConfigurationModbusControlViewModel";  


        /// <summary>
        /// The setter raises change notifications for the three derived bools, because they have no
        /// backing fields of their own and the view would not refresh them otherwise.
        /// </summary>
        public ModbusTypeEnum ConnectedModbus
        {
            get => _connectedModbus;
            private set 
            { 
                _connectedModbus = value;
                OnPropertyChanged(nameof(IsRTUConnected));
                OnPropertyChanged(nameof(IsTCPConnected));
                OnPropertyChanged(nameof(IsNoneConnected));
            }
        }

        public ModbusRtuViewModel ModbusRTU { get; }

        public ModbusTcpViewModel ModbusTCP { get; }
        

        /// <summary>
        /// Exactly one of these three flags is true for RTU, TCP or None, and all three are false
        /// for any other ModbusTypeEnum value.
        /// </summary>
        public bool IsRTUConnected => ConnectedModbus == ModbusTypeEnum.RTU;

        public bool IsTCPConnected=> ConnectedModbus == ModbusTypeEnum.TCP;

        public bool IsNoneConnected => ConnectedModbus == ModbusTypeEnum.None;


        private ModbusAddressModeEnum _addressType;
        /// <summary>
        /// Setting the mode also recomputes both panel visibilities: Static shows the static panel,
        /// Allocation shows the DHCP panel, and any other value collapses both.
        /// </summary>
        public ModbusAddressModeEnum AddressType
        {
            get => _addressType;
            set
            {
                _addressType = value;
                OnPropertyChanged(nameof(AddressType));
                IsStaticAddress = value == ModbusAddressModeEnum.Static ? Visibility.Visible : Visibility.Collapsed;
                IsDhcpAddress = value == ModbusAddressModeEnum.Allocation ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        
        /// <summary>
        /// Visibility of the static-address fields; it is written by the AddressType setter.
        /// </summary>
        private Visibility _isStaticAddress;
        public Visibility IsStaticAddress
        {
            get => _isStaticAddress;
            set
            {
                _isStaticAddress = value;
                OnPropertyChanged(nameof(IsStaticAddress));
            }
        }

        /// <summary>
        /// Visibility of the DHCP-related fields; it is written by the AddressType setter.
        /// </summary>
        private Visibility _isDhcpAddress;
        public Visibility IsDhcpAddress
        {
            get => _isDhcpAddress;
            set
            {
                _isDhcpAddress = value;
                OnPropertyChanged(nameof(IsDhcpAddress));
            }
        }


        /// <summary>
        /// Both groups are created up front, so the view can bind to either one before Initialize
        /// picks the connected link.
        /// </summary>
        public SettingsConfigurationModbusControlViewModel(Action<SettingsConfigurationTypeEnum, object, object, bool> onSettingsChange, IColorProvider colorProvider)
        {
            ModbusRTU = new ModbusRtuViewModel(onSettingsChange, colorProvider);
            ModbusTCP = new ModbusTcpViewModel(onSettingsChange, colorProvider);
        }

        public override void Initialize()
        {
            var product = ConstantsProperties.GetProduct();
            // RTU status is checked first, so a product that reports both links is treated as RTU.
            if (product.ModbusRTUStatus)
            {
                ConnectedModbus = ModbusTypeEnum.RTU;
                ModbusRTU.Initialize(product);
            }
            else if (product.ModbusTCPStatus)
            {
                ConnectedModbus = ModbusTypeEnum.TCP;
                ModbusTCP.Initialize(product);
                // AddressType is set only when TCP is the connected link, taken from
                // AddressMode.Value after loading; in any other case it keeps its previous value.
                AddressType = ModbusTCP.AddressMode.Value;
            }
            else
            {
                ConnectedModbus = ModbusTypeEnum.None;
            }
            // Both groups are loaded from the product, whichever link is connected.
            ModbusTCP.Initialize(product);
            ModbusRTU.Initialize(product);
        }

       public override void Awake()
       {

       }

       public override void OnExit()
       {
       }

       public void Save(IDeviceHandler deviceHandler)
       {
           IList<KeyValuePair<string, object>> listModification = new List<KeyValuePair<string, object>>();
           // Only the group of the connected link is inspected; edits to the other group are not
           // sent.
           switch ( ConnectedModbus)
           {
               case ModbusTypeEnum.RTU:
                   if (ModbusRTU.Baud.IsValueChanged)
                   {
                        listModification.Add(new KeyValuePair<string, object>("Modbus Baudrate", GenericEnumConverter<ModbusBaudEnum>.ConvertToString(ModbusRTU.Baud.Value)));
                   }
                   if (ModbusRTU.Address.IsValueChanged)
                   {
                        // The step value is converted to int before it is sent.
                        listModification.Add(new KeyValuePair<string, object>("Modbus Slave Adress", Convert.ToInt32(ModbusRTU.Address.Value)));
                   }
                   if (ModbusRTU.Parity.IsValueChanged)
                   {
                        listModification.Add(new KeyValuePair<string, object>("Modbus Parity", GenericEnumConverter<ModbusParityEnum>.ConvertToString(ModbusRTU.Parity.Value)));
                   }
                   break;
               case ModbusTypeEnum.TCP:
                   if (ModbusTCP.AddressMode.IsValueChanged)
                   {
                       // The address mode enum is sent as text through the generic enum converter,
                       // in the same way as Baud and Parity for RTU.
                       listModification.Add(new KeyValuePair<string, object>("Modbus IP Allocation Mode", GenericEnumConverter<ModbusAddressModeEnum>.ConvertToString(ModbusTCP.AddressMode.Value)));
                   }

                   if (ModbusTCP.StaticIpAddress.IsValueChanged)
                   {
                        // The dotted address text is sent in the number form produced by
                        // IPAddressConverter.
                        listModification.Add(new KeyValuePair<string, object>("Modbus IP Address", IPAddressConverter.ConvertToNumberRepresentation(ModbusTCP.StaticIpAddress.Value)));
                   }

                   if (ModbusTCP.StaticNetworkMask.IsValueChanged)
                   {
                       listModification.Add(new KeyValuePair<string, object>("Modbus IP Netmask", IPAddressConverter.ConvertToNumberRepresentation(ModbusTCP.StaticNetworkMask.Value)));
                   }

                   if (ModbusTCP.StaticGatewayAddress.IsValueChanged)
                   {
                        listModification.Add(new KeyValuePair<string, object>("Modbus IP Gateway Address", IPAddressConverter.ConvertToNumberRepresentation(ModbusTCP.StaticGatewayAddress.Value)));
                   }

                   if (ModbusTCP.TcpPort.IsValueChanged)
                   {
                        // The port value is sent without conversion.
                        listModification.Add(new KeyValuePair<string, object>("Modbus IP TCP Security Port", ModbusTCP.TcpPort.Value));
                   }
                   break;
               // Any value other than RTU, TCP or None throws ArgumentOutOfRangeException; None
               // falls to the empty branch below and adds nothing.
               default:
                   throw new ArgumentOutOfRangeException();
               case ModbusTypeEnum.None:
                   break;
           }

           // Nothing is sent when no property of the connected group changed.
           if (listModification.Any())
           {
               deviceHandler.SendDataToBreaker(listModification);
           }
        }
    }
}
