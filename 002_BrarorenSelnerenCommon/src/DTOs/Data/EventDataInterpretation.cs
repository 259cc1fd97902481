/*
 * Pairs a log id with a map from raw data values to their display text.
 */
using System.Collections.Generic;

namespace Braroren.Selneren.Common.DTOs.Data
{
    public class EventDataInterpretation
    {
        private string _logId;
        /// <summary>
        /// The map is not initialised, so RealDataAndWhatToDisplay is null until assigned. LogId
        /// rejects null with NullReferenceException.
        /// </summary>
        private Dictionary<string, string> _realDataAndWhatToDisplay;

        public string LogId
        {
            get { return _logId; }
            set { _logId = value.ToString(); }
        }

        public Dictionary<string, string> RealDataAndWhatToDisplay
        {
            get { return _realDataAndWhatToDisplay; }
            set { _realDataAndWhatToDisplay = value; }
        }

    }
}
