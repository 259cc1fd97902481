/*
 * Flags enum of reasons a serial number fails validation; None (0) means no reason.
 */
using System;

namespace Braroren.Selneren.Common.DTOs.Enums
{
    [Flags]
    public enum SerialNumberValidationReasonEmum
    {
        None = 0x0,

        InvalidMinLength = 0x1,

        InvalidMaxLength = 0x2,

        InvalidRegex = 0x3

    }
}
