/*
 * Result of a serial number check: a pass/fail flag, a reason enum and a description.
 */
using Braroren.Selneren.Common.DTOs.Enums;

namespace Braroren.Selneren.Common.DTOs
{
    public class SerialNumberValidationResult
    {
        public bool Result { get; set; }

        public SerialNumberValidationReasonEmum Reason { get; set; }

        public string Description { get; set; }
    }
}
