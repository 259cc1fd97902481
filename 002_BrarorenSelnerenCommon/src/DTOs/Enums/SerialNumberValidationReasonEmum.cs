using System;

namespace Braroren.Selneren.Common.DTOs.Enums
{
    [Flags]
    public enum SerialNumberValidationReasonEmum
    {
        /// <summary>
        /// None is zero and means that no reason was recorded.
        /// </summary>
        None = 0x0,

        ToShort = 0x1,

        ToLong = 0x2,

        ForbiddenCharacters = 0x3

    }
}
