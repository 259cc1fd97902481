/*
 * Plain holder for one event's name, tag, log id, log data and display text.
 */
namespace Braroren.Selneren.Common.DTOs.Data
{
    public class EventData
    {
        private string _eventName;
        private string _tag;
        private string _logId;
        private string _logData;
        private string _toDisplayInData;

        public string EventName
        {
            get { return _eventName; }
            set { _eventName = value; }
        }

        public string Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        /// <summary>
        /// ToString on a string returns the same string, so assigning null throws
        /// NullReferenceException instead of clearing the id. The other properties accept null.
        /// </summary>
        public string LogId
        {
            get { return _logId; }
            set { _logId = value.ToString(); }
        }

        public string LogData
        {
            get { return _logData; }
            set { _logData = value; }
        }

        public string ToDisplayInData
        {
            get { return _toDisplayInData; }
            set { _toDisplayInData = value; }
        }
    }
}
