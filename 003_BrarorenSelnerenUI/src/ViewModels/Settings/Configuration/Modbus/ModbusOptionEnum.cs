/*
 * Modbus option keys, RTU fields first and then TCP fields; in ModbusTypeEnum, None is 0, the
 * default.
 */
namespace Braroren.Selneren.UI.ViewModels.Settings.Configuration.Modbus
{
    public enum ModbusOptionEnum
    {
        RtuAddress,

        Baud,
        Parity,

        AddressMode,
        StaticIpAddress,
        StaticNetworkMask,
        StaticGatewayAddress,
        TcpPort
    }

    public enum ModbusTypeEnum
    {
        None,
        RTU,
        TCP
    }
}
