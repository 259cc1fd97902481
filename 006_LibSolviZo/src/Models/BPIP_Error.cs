/*
 * Names five integer error codes, with OK as zero.
 */
namespace LibSolviZo.Models
{
    enum BPIP_Error : int
    {
        OK = 0,
        INVALID = 1,
        UNAVAILABLE = 2,
        PARAMETER = 3,
        UNSUPPORTED = 4
    }

    
}
