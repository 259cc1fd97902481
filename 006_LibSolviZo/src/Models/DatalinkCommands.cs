namespace LibSolviZo.Models;

/// <summary>
/// Data-link commands, the top three bits (0xE0) of the frame header byte.
/// </summary>
internal enum DatalinkCommands
{
    Data = 0x20,
    Ack = 0x80
}
