/*
 * Command byte codes: network commands run 0xC0 to 0xC5, and link acknowledgements use 0xD0 and
 * 0xDF.
 */
namespace LibSolviZo.Models;

internal enum PtpCommand
{
    CMD_TIMEOUT = 0x00, //Internal network command
    CMD_CONNECT = 0xC0,
    CMD_ANSWER_TO_CONNECT = 0xC1,
    CMD_ECHO = 0xC2,
    CMD_ANSWER_TO_ECHO = 0xC3,
    CMD_DATA = 0xC4,
    CMD_DISCONNECT = 0xC5,
    // DLK
    CMD_ACK = 0xD0,
    CMD_NACK = 0xDF
}
