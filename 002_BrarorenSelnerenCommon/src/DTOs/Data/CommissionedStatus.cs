/*
 * Holds a commissioning status together with its last date and error messages; ResetStatus returns
 * it to NOTSTARTED.
 */
using Braroren.Selneren.Common.DTOs.Enums;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Braroren.Selneren.Common.DTOs.Data
{
    public class CommissionedStatus
    {
        /// <summary>
        /// Counted from ErrorMessages rather than stored, and not serialized. It throws if
        /// ErrorMessages has been set to null.
        /// </summary>
        [JsonIgnore]
        public int ErrorNumber => ErrorMessages.Count;

        public CommissioningStatusEnum Status { get; set; }

        public DateTime? LastCommissioningDate { get; set; }

        public List<string> ErrorMessages { get; set; } = new List<string>();

        public CommissionedStatus(CommissioningStatusEnum status)
        {
            Status = status;
        }

        public void ResetStatus()
        {
            Status = CommissioningStatusEnum.NOTSTARTED;
            // A new list replaces the old one, so callers still holding the previous list keep its
            // messages.
            ErrorMessages = new List<string>();
            LastCommissioningDate = null;
        }
    }
}
