/*
 * Represents one device log entry with bindable type, subtype, description, data and timestamps.
 * Each Is…StatusOn property answers only for its own EventType and returns null for every other
 * type, so a column stays blank where it does not apply. Activation is read from LogStatus, which
 * counts as on only when it is exactly "1".
 */
using Braroren.Selneren.Common.DTOs.Enums;
using System;

namespace Braroren.Selneren.UI.DTOs
{
    public class Event : Helpers.NotifyPropertyChanged
    {
        private bool? _isActive;
        public bool? IsActive
        {
            get { return _isActive; }
            set { _isActive = value; OnPropertyChanged(nameof(IsActive)); }
        }

        private string _logStatus;
        public string LogStatus
        {
            get { return _logStatus; }
            set
            {
                _logStatus = value;
            }
        }

        private bool? _isStart;
        public bool? IsStart
        {
            // IsStart applies to alarms only; every other type reports null, whatever value was
            // stored.
            get { return Type == EventType.Alarm ? _isStart : default(bool?); }
            set { _isStart = value; OnPropertyChanged(nameof(IsStart)); }
        }

        private EventSubTypeEnum? _subtype;
        public EventSubTypeEnum? SubType
        {
            get { return _subtype; }
            set { _subtype = value; OnPropertyChanged(nameof(SubType)); }
        }


        private EventType _type;
        public EventType Type
        {
            get { return _type; }
            set { _type = value; OnPropertyChanged(nameof(Type)); }
        }


        private string _description;
        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged(nameof(Description)); }
        }


        private string _data;
        public string Data
        {
            get { return _data; }
            set { _data = value; OnPropertyChanged(nameof(Data)); }
        }


        private DateTime _timestamp;
        public DateTime Timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; OnPropertyChanged(nameof(Timestamp)); }
        }

        private DateTime _userDate;
        public DateTime UserDate
        {
            get { return _userDate; }
            set { _userDate = value; OnPropertyChanged(nameof(UserDate)); }
        }


        private int _id;
        public int Id
        {
            get { return _id; }
            set { _id = value; OnPropertyChanged(nameof(Id)); }
        }

        private DateTime _fineTimestamp;
        public DateTime FineTimestamp
        {
            get { return _fineTimestamp; }
            set { _fineTimestamp = value; OnPropertyChanged(nameof(FineTimestamp)); }
        }
        /// <summary>
        /// The only LogStatus value read as on. Any other text, null included, gives false for the
        /// matching type.
        /// </summary>
        private const string IsLogStatusActivated = "1";

        public bool? IsTripStatusOn
        {
            get
            {

                // For example, an event with Type Trip and LogStatus "1" gives true here, while
                // the other status properties of that event give null.
                if (Type == EventType.Trip)
                {
                    return LogStatus == IsLogStatusActivated;
                }

                return default(bool?);


            }
        }
        public bool? IsProductTestStatusOn
        {
            get
            {

                if (Type == EventType.ProductTest)
                {
                    return LogStatus == IsLogStatusActivated;
                }

                return default(bool?);


            }
        }
        public bool? IsOperationStatusOn
        {
            get
            {

                if (Type == EventType.Operation)
                {
                    return LogStatus == IsLogStatusActivated;
                }

                return default(bool?);


            }
        }
        public bool? IsErrorStatusOn
        {
            get
            {

                if (Type == EventType.Error)
                {
                    return LogStatus == IsLogStatusActivated;
                }

                return default(bool?);


            }
        }
        public bool? IsDiagnosticStatusOn
        {
            get
            {

                if (Type == EventType.Diagnostic)
                {
                    return LogStatus == IsLogStatusActivated;
                }

                return default(bool?);


            }
        }
        public bool? IsSettingStatusOn
        {
            get
            {

                if (Type == EventType.Setting)
                {
                    return LogStatus == IsLogStatusActivated;
                }

                return default(bool?);


            }
        }
        public Event()
        {
        }
    }
}
