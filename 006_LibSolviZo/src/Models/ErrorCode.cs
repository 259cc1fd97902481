namespace LibSolviZo.Models;

/// <summary>
/// Available codes for communication stack actions
/// </summary>
public enum ErrorCode
{
/// <summary>
/// Values leave gaps between groups; the 30s hold technical faults, with sub-codes numbered upward
/// from 31.
/// </summary>
USE_ERROR = 10,
TECH_ERROR = 30,
TECH_BPIP_FRAMER_ERROR = 31,
TECH_BPIP_PARSER_ERROR = 32,
TECH_NWK_ERROR = 33,
TECH_DLK_ERROR = 34,
CRITIC_ERROR = 50
}
