/*
 * Declares validation of a serial number string, returning a SerialNumberValidationResult from the
 * DTOs namespace.
 */
using Braroren.Selneren.Common.DTOs;

namespace Braroren.Selneren.Common.Interfaces.Helpers
{
    public interface ISerialNumberValidatorHelper
    {
        SerialNumberValidationResult ValidateSerialNumberForMCCB(string serialNumber);
    }
}
